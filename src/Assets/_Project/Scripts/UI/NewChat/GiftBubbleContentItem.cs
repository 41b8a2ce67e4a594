/*
 * Gift content for a chat bubble. It accepts messages of payload type 4, shows the gifted item's
 * name, icon and amount, and shows opened or unopened visuals. Only unopened gifts get a pressable
 * open button, which passes this item to the callback so the caller can later call OpenGift.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	public class GiftBubbleContentItem : BaseBubbleContentItem
	{
		[SerializeField]
		private GameObject _giftUnopenedGroup;
		[SerializeField]
		private GameObject _giftOpenedGroup;
		[SerializeField]
		private TextMeshProUGUI _giftItemNameLabel;
		[SerializeField]
		private Image _giftItemIcon;
		[SerializeField]
		private TextMeshProUGUI _giftItemAmountLabel;
		[SerializeField]
		private Button _openGiftButton;

		[SerializeField]
		private GameObject _messageGroup;

		[SerializeField]
		private string _giftItemAmountLabelFormat = "x{0}";

		public override bool Setup(ChatMessageData messageData, Action<BaseBubbleContentItem, ChatMessageData, ChatMessagePayloadData> onBubbleItemPressedCallback)
		{
			// Cleared before any early return, so a rejected message leaves no callback from
			// earlier use.
			_openGiftButton.RemoveAllActions();

			if (messageData == null
				|| messageData.PayloadType != 4
				|| _config == null)
			{
				return false;
			}

			// A payload that fails to deserialize hides this item, since the bubble treats false
			// as not visible.
			var payloadData = DeserializePayload<ChatGiftPayloadData>(messageData);
			if (payloadData == null)
			{
				return false;
			}

			// Gifts for items missing from config are hidden rather than shown half-filled.
			ItemConfigData itemConfigData = _config.GetItem(payloadData.Gift.Id);
			if (itemConfigData == null)
			{
				return false;
			}

			_giftItemNameLabel.SetText(itemConfigData.Name);
			_giftItemIcon.SetSprite(itemConfigData.IconPath);
			_giftItemAmountLabel.SetText(string.Format(_giftItemAmountLabelFormat, payloadData.Gift.Value));

			_giftOpenedGroup.SetGameObjectActive(payloadData.HasBeenOpened);
			_giftUnopenedGroup.SetGameObjectActive(!payloadData.HasBeenOpened);

			// The label is always set, but its group is hidden when the message is null or empty.
			_messageLabel.SetText(payloadData.Message);
			_messageGroup.SetGameObjectActive(!string.IsNullOrEmpty(payloadData.Message));

			// Opened gifts get no action, so pressing the button on them does nothing.
			if (!payloadData.HasBeenOpened)
			{
				_openGiftButton.AddAction(() => { onBubbleItemPressedCallback(this, messageData, payloadData); });
			}

			return true;
		}

		/// <summary>
		/// Only swaps the visuals. The payload's opened flag and any button action set in Setup are
		/// left unchanged.
		/// </summary>
		public void OpenGift()
		{
			_giftOpenedGroup.SetGameObjectActive(true);
			_giftUnopenedGroup.SetGameObjectActive(false);
		}
	}
}

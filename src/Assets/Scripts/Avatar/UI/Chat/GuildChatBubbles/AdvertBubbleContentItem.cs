/*
 * Turns a chat message whose payload is an item advert into a bubble showing the item's icon,
 * name, amount, price, sold mark and optional message. Setup checks the message type, deserializes
 * the payload through the base helper and looks up the item config. Only after all of these
 * succeed does it fill the labels and connect the details button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	public class AdvertBubbleContentItem : BaseBubbleContentItem
	{
		[SerializeField]
		private Image _itemIcon;

		[SerializeField]
		private TextMeshProUGUI _itemNameLabel;

		[SerializeField]
		private TextMeshProUGUI _itemAmountLabel;

		[SerializeField]
		private string _itemAmountLabelFormat;

		[SerializeField]
		private TextMeshProUGUI _priceLabel;

		[SerializeField]
		private GameObject _itemSoldIndicator;

		[SerializeField]
		private Button _showAdvertDetailsButton;

		[SerializeField]
		private GameObject _messageGroup;

		public override bool Setup(ChatMessageData messageData, Action<BaseBubbleContentItem, ChatMessageData, ChatMessagePayloadData> onBubbleItemPressedCallback)
		{
			// Cleared before the checks, so a bubble that fails Setup keeps no details action from
			// earlier use.
			UIUtils.RemoveAllActions(_showAdvertDetailsButton);
			// Only payload type 3 is handled here; any other type, or a missing config, returns
			// false.
			if (messageData == null || messageData.PayloadType != 3 || _config == null)
			{
				return false;
			}
			ChatAdvertPayloadData payloadData = DeserializePayload<ChatAdvertPayloadData>(messageData);
			if (payloadData == null)
			{
				return false;
			}
			ItemConfigData item = _config.GetItem(payloadData.ItemId);
			if (item == null)
			{
				return false;
			}
			UIUtils.SetText(_messageLabel, payloadData.Message);
			// The message group is hidden when the advert carries no text.
			GameObjectUtils.SetGameObjectActive(_messageGroup, !string.IsNullOrEmpty(payloadData.Message));
			UIUtils.SetText(_itemNameLabel, item.Name);
			UIUtils.SetSprite(_itemIcon, item.IconPath);
			UIUtils.SetText(_itemAmountLabel, string.Format(_itemAmountLabelFormat, payloadData.ItemAmount));
			UIUtils.SetText(_priceLabel, payloadData.Price.ToString());
			GameObjectUtils.SetGameObjectActive(_itemSoldIndicator, payloadData.AdvertStatus == ChatAdvertStatusIdentifier.SOLD);
			// The press passes this bubble, the message and the parsed payload, so the handler
			// does not have to parse the payload again.
			if (onBubbleItemPressedCallback != null)
			{
				UIUtils.AddAction(_showAdvertDetailsButton, delegate
				{
					onBubbleItemPressedCallback(this, messageData, payloadData);
				});
			}
			return true;
		}
	}
}

/*
 * A removable pending-item chip that shows an item icon and an amount. A close button hides it and
 * notifies a callback, and UpdateContent changes the amount by a delta.
 */
using System;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class PendingChatItem : AvatarMonoBehaviour
	{
		[SerializeField]
		private Button _closeButton = null;

		[SerializeField]
		private Image _itemIcon = null;
		[SerializeField]
		private TextMeshProUGUI _amountLabel = null;

		private int _currentItemAmount;

		[SerializeField]
		private string _amountTextFormat = "x{0}";

		public void Setup(int itemId, int itemAmount, Action onPendingChatItemClosedCallback)
		{
			// Cleared first, so repeated Setup calls do not stack close handlers.
			_closeButton.RemoveAllActions();

			// If config or the item is missing, the previous icon stays and the amount is still
			// shown.
			if (_config != null)
			{
				ItemConfigData itemConfigData = _config.GetItem(itemId);
				if (itemConfigData != null)
				{
					_itemIcon.SetSprite(itemConfigData.IconPath);
				}
			}

			_currentItemAmount = itemAmount;
			_amountLabel.SetText(string.Format(_amountTextFormat, _currentItemAmount));

			_closeButton.AddAction(() =>
			{
				// Hides itself before running the callback, so the callback sees the chip already
				// inactive.
				gameObject.SetGameObjectActive(false);
				if (onPendingChatItemClosedCallback != null)
				{
					onPendingChatItemClosedCallback();
				}
			});
		}

		public void UpdateContent(int amountChange)
		{
			// The delta is added with no bounds: starting at 3, an update of -1 shows "x2", and
			// further updates can go below zero.
			_currentItemAmount += amountChange;
			_amountLabel.SetText(string.Format(_amountTextFormat, _currentItemAmount));
		}
	}
}

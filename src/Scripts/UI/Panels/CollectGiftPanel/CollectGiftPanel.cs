/*
 * Shows a gift placed in the level and grants its item. ShowGiftInfo must run first: it stores the
 * gift state and fills in the message, icon and button label. CollectGift then adds the item to
 * the player, records the collect event, removes the gift from the level instance and returns to
 * the default panel. Closing while a gift is still held updates that gift with false instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
	public class CollectGiftPanel : BasePanel
	{
		[SerializeField]
		private Image _giftItemIcon;

		[SerializeField]
		private TextMeshProUGUI _giftMessageLabel;

		[SerializeField]
		private Button _collectGiftButton;

		[SerializeField]
		private TextMeshProUGUI _collectGiftButtonLabel;

		[SerializeField]
		private string _regularGiftButtonText = "Collect";

		[SerializeField]
		private string _emptyGiftButtonText = "Ok";

		private GiftStateData _giftStateData;
		private GiftItem _giftItem;

		private void Awake()
		{
			_collectGiftButton.RemoveAllActions();
			_collectGiftButton.AddAction(CollectGift);
		}

        public override void Close()
        {
            base.Close();

			// After a collect that removed the gift, _giftStateData is null, so closing then
			// leaves the gift alone.
			if (_giftStateData != null && _levelInstanceService != null)
			{
				_levelInstanceService.UpdateGift(_giftStateData.UniqueId, false);
			}
        }

		public void ShowGiftInfo(GiftStateData giftStateData, GiftItem giftItem)
		{
			_giftItem = giftItem;
			_giftStateData = giftStateData;
			if (_giftStateData == null)
			{
				return;
			}
			
			UIUtils.SetText(_giftMessageLabel, _giftStateData.Message);
			if (_config == null)
			{
				return;
			}

			var itemData = _config.GetItem(_giftStateData.ItemId);
			if (itemData != null)
			{
				_giftItemIcon.SetSprite(itemData.IconPath);
			}
			// ItemId 0 means the gift carries no item. The icon is hidden and the button shows the
			// empty-gift text.
			GameObjectUtils.SetGameObjectActive(_giftItemIcon, _giftStateData.ItemId != 0);

			UIUtils.SetText(_collectGiftButtonLabel, _giftStateData.ItemId != 0 ? _regularGiftButtonText : _emptyGiftButtonText);
		}

		private void CollectGift()
		{
			if (_giftStateData == null || _playerDataService == null)
			{
				return;
			}

			// An amount of zero or less grants a single item.
			var amount = _giftStateData.ItemAmount > 0 ? _giftStateData.ItemAmount : 1;
			_playerDataService.AddItem(_giftStateData.ItemId, amount, true);
			
			if (_events == null)
			{
				Debug.LogWarning("CollectGiftPanel -- Unable to Log Collect Gift, no access to GameEventService");
			}
			else
			{
				_events.RecordItemCollect(_giftStateData.ItemId, amount, "gift");
			}
			
			// Without a level instance service the item is still granted, but the gift remains and
			// the panel stays open.
			if (_levelInstanceService == null)
			{
				return;
			}

			_giftItem = null;
			_levelInstanceService.RemoveGift(_giftStateData.UniqueId);
			_giftStateData = null;

			if (_panelManager != null)
			{
				_panelManager.ShowDefaultPanel(false, true);
			}
		}
	}
}

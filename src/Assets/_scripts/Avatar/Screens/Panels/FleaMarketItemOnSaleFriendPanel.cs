/*
 * Shows an item on sale in another player's flea market slot and lets the visitor buy it with
 * coins. Setup continues only for slots in the ON_SALE state; it fills the icon, amount and price
 * labels and binds BuyItem. BuyItem reads the slot from _currentSaleSlot rather than from a setup
 * argument. A purchase takes the coins, grants the item, marks the slot sold with the buyer's
 * profile, switches to the item-sold panel and records two analytics events.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

/// <summary>
/// FleaMarket slot panel for friends visiting their friends town and encountering a slot with an item on sale 
/// </summary>
namespace DraroZo.Avatar
{
	public class FleaMarketItemOnSaleFriendPanel : FleaMarketPanel
	{
		[SerializeField] private Image _itemIcon;
		[SerializeField] private TextMeshProUGUI _itemAmountLabel;
		[SerializeField] private Button _buyItemButton;
		[SerializeField] private TextMeshProUGUI _buyItemButtonLabel;

		public override void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
		{
			// The buy listener is cleared before the state check, so a slot that is not on sale
			// leaves the button with no action.
			UIUtils.RemoveAllActions(_buyItemButton);

			if (fleaMarketSlot == null || fleaMarketSlot.SlotData == null ||
			    fleaMarketSlot.SlotData.SlotState != SaleSlotStateIdentifier.ON_SALE) {
				return;
			}
			base.SetupBuildingAndSlot(fleaMarketBuilding, fleaMarketSlot);

			if (_config == null) {
				return;
			}

			var itemData = _config.GetItem(fleaMarketSlot.SlotData.ItemId);
			if (itemData == null) {
				return;
			}

			UIUtils.SetSprite(_itemIcon, itemData.IconPath);
			UIUtils.SetText(_itemAmountLabel, fleaMarketSlot.SlotData.ItemAmount.ToString());
			UIUtils.SetText(_buyItemButtonLabel, fleaMarketSlot.SlotData.Price.ToString());

			UIUtils.AddAction(_buyItemButton, BuyItem);
		}

		private void BuyItem()
		{
			if (_playerDataService == null) {
				return;
			}

			// Nothing is granted, marked or recorded unless RemoveItem reports that the coin price
			// was taken.
			if (_playerDataService.RemoveItem(ItemIdentifier.COINS, _currentSaleSlot.SlotData.Price)) {
				_playerDataService.AddItem(_currentSaleSlot.SlotData.ItemId, _currentSaleSlot.SlotData.ItemAmount, true);

				// Notify town owner and show next panel
				_currentSaleSlot.MarkItemAsSold(_playerDataService.Profile);
				ShowNextFleaMarketPanel(PanelViewIdentifier.FLEA_MARKET_ITEM_SOLD_FRIEND);

				if (_events == null) {
					Debug.LogWarning("Unable to Log Fleamarket event -- No access to Game Event Service");
				}
				else {
					// soldItems holds the coins the buyer paid and purchasedItems holds the item
					// received, in the order RecordVirtualTransaction takes them: purchased first,
					// then sold.
					var soldItems = new System.Collections.Generic.List<KeyValueTuple>(){new KeyValueTuple{Key = (int)ItemIdentifier.COINS, Value = _currentSaleSlot.SlotData.Price}};
					var purchasedItems = new System.Collections.Generic.List<KeyValueTuple>(){new KeyValueTuple{Key = _currentSaleSlot.SlotData.ItemId, Value = _currentSaleSlot.SlotData.ItemAmount}};
					// NPC instances are logged under the NPC stand source; every other instance
					// type is logged as a player flea market.
					var transactionSource = _levelInstanceService.CurrentInstanceType == InstanceType.NPC
						? TransactionSource.FLEA_MARKET_SARAH
						: TransactionSource.FLEA_MARKET_PLAYER;
					_events.RecordVirtualTransaction(transactionSource, TransactionTarget.ITEM, purchasedItems, soldItems);
					string sellerType;
					// The seller label is "friend" only when the friends service, the owner
					// profile and a friend entry for the owner's LanroraTag all exist. Any missing
					// piece falls back to "player", and NPC instances get their own label before
					// these checks run.
					if (_levelInstanceService.CurrentInstanceType == InstanceType.NPC) {
						sellerType = "sarah";
					} else if (_friendsService == null ||
				               _levelInstanceService.OwnerProfile == null ||
				               _friendsService.GetFriend(_levelInstanceService.OwnerProfile.LanroraTag) == null) {
						sellerType = "player";
					} else {
						sellerType = "friend";
					}
					_events.RecordFleaMarketSale(_currentSaleSlot.SlotData, sellerType);
				}
			}
		}
	}
}

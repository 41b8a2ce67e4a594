/*
 * Shows the owner's view of a sold slot that is waiting for collection: the buyer's avatar and
 * name, the sold item's icon, and a Collect button labelled with the price. Pressing the button
 * credits the price in coins through the player data service, calls RemoveItem on the slot, and
 * moves on to the setup-sale panel with the same building and slot.
 */
using DraroZo.Avatar.Config;
using DraroZo.Avatar.Data.Config;
using DraroZo.Avatar.Data.Runtime;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class FleaMarketItemSoldOwnPanel : FleaMarketPanel
    {
        [SerializeField] private Image _purchasingPlayerAvatarIcon = null;
        [SerializeField] private TextMeshProUGUI _purchasingPlayerNameLabel = null;
        [SerializeField] private Image _soldItemIcon = null;
        [SerializeField] private Button _collectButton = null;
        [SerializeField] private TextMeshProUGUI _collectButtonLabel = null;
        public override void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
        {
            // Clearing listeners before the early returns means a slot that fails the checks
            // leaves the button with no collect handler from an earlier slot.
            UIUtils.RemoveAllActions(_collectButton);

            if (fleaMarketSlot == null || fleaMarketSlot.SlotData == null || fleaMarketSlot.SlotData.PurchasingPlayer == null || fleaMarketSlot.SlotData.SlotState != SaleSlotStateIdentifier.WAITING_FOR_COLLECTION)
            {
                return;
            }

            base.SetupBuildingAndSlot(fleaMarketBuilding, fleaMarketSlot);

            if (_config == null)
            {
                return;
            }

            var itemData = _config.GetItem(fleaMarketSlot.SlotData.ItemId);

            if(itemData == null)
            {
                return;
            }

            var playerAvatarData = _config.GetPlayerAvatarData(fleaMarketSlot.SlotData.PurchasingPlayer.AvatarId);

            // A missing avatar entry leaves the avatar image unchanged but does not stop the rest
            // of the setup.
            if(playerAvatarData != null)
            {
                UIUtils.SetSprite(_purchasingPlayerAvatarIcon, playerAvatarData.SmallAvatarIconPath);
            }

            UIUtils.SetText(_purchasingPlayerNameLabel, fleaMarketSlot.SlotData.PurchasingPlayer.Name);
            UIUtils.SetSprite(_soldItemIcon, itemData.IconPath);
            // For a price of 120 the label reads "Collect 120".
            UIUtils.SetText(_collectButtonLabel, $"Collect {fleaMarketSlot.SlotData.Price}");

            UIUtils.AddAction(_collectButton, CollectRevenue);
        }
        
        /// <summary>
        /// Works on _currentSaleSlot as stored by the base setup. The price is read for the coin
        /// credit before RemoveItem is called on the slot.
        /// </summary>
        private void CollectRevenue()
        {
            if(_playerDataService == null)
            {
                return;
            }

            _playerDataService.AddItem(ItemIdentifier.COINS, _currentSaleSlot.SlotData.Price, true);
            _currentSaleSlot.RemoveItem();

            // The setup-sale panel receives the same building and slot after RemoveItem.
            ShowNextFleaMarketPanel(PanelViewIdentifier.FLEA_MARKET_SETUP_SALE);

        }
    }
}

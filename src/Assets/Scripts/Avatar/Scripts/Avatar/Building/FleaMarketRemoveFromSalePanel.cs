/*
 * Shows the owner's confirmation view for taking an on-sale item back. It shows the icon, amount
 * and price from the item config. Its button returns the listed items to the player's inventory,
 * calls RemoveItem on the slot, and moves on to the setup-sale panel.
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
    public class FleaMarketRemoveFromSalePanel : FleaMarketPanel
    {
        [SerializeField] private Image _itemIcon = null;
        [SerializeField] private TextMeshProUGUI _itemAmountLabel = null;
        [SerializeField] private TextMeshProUGUI _salePriceLabel = null;
        [SerializeField] private Button _removeFromSaleButton = null;

        public override void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
        {
            // Listeners are cleared first, so a slot that fails the checks below leaves the button
            // without a stale handler.
            UIUtils.RemoveAllActions(_removeFromSaleButton);

            // Only ON_SALE slots qualify. Otherwise the base setup is skipped, and the stored
            // building and slot keep their earlier values.
            if(fleaMarketSlot == null || fleaMarketSlot.SlotData == null || fleaMarketSlot.SlotData.SlotState != SaleSlotStateIdentifier.ON_SALE)
            {
                return;
            }

            base.SetupBuildingAndSlot(fleaMarketBuilding, fleaMarketSlot);

            if(_config == null)
            {
                return;
            }

            var itemData = _config.GetItem(fleaMarketSlot.SlotData.ItemId);

            if (itemData == null)
            {
                return;
            }

            UIUtils.SetSprite(_itemIcon, itemData.IconPath);
            UIUtils.SetText(_itemAmountLabel, fleaMarketSlot.SlotData.ItemAmount.ToString());
            UIUtils.SetText(_salePriceLabel, fleaMarketSlot.SlotData.Price.ToString());

            UIUtils.AddAction(_removeFromSaleButton, RemoveItemFromSale);
        }

        private void RemoveItemFromSale()
        {
            if (_playerDataService == null)
            {
                return;
            }

            // Returns the full listed amount of the listed item id; a slot listing 5 gives back 5.
            // The slot data is read here, before RemoveItem is called on the slot.
            _playerDataService.AddItem(_currentSaleSlot.SlotData.ItemId, _currentSaleSlot.SlotData.ItemAmount, true);
            _currentSaleSlot.RemoveItem();

            ShowNextFleaMarketPanel(PanelViewIdentifier.FLEA_MARKET_SETUP_SALE);

        }
    }
}

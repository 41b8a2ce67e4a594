/*
 * Shows a visitor's view of a slot whose item has been bought and is waiting for its owner to
 * collect. It shows the buyer's name, the item icon and a sentence built from the serialized
 * format string.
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
    public class FleaMarketItemSoldFriendPanel : FleaMarketPanel
    {
        [SerializeField] private TextMeshProUGUI _itemSoldLabel = null;
        [SerializeField] private TextMeshProUGUI _purchasingPlayerNameLabel = null;
        [SerializeField] private Image _soldItemIcon = null;
        /// <summary>
        /// Placeholders are 0 owner name, 1 amount, 2 item name, 3 price and 4 buyer name. For
        /// amount 3, item Apple and price 50, the middle reads "sold 3 Apples for 50 gold coins".
        /// </summary>
        [SerializeField] private string _itemSoldTextFormat = "{0} sold {1} {2}s for {3} gold coins to {4}!";
        public override void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
        {
            // Both the WAITING_FOR_COLLECTION state and a purchasing player are required, because
            // the labels below read PurchasingPlayer.Name without further checks.
            if(fleaMarketSlot == null || fleaMarketSlot.SlotData == null || fleaMarketSlot.SlotData.SlotState != SaleSlotStateIdentifier.WAITING_FOR_COLLECTION || fleaMarketSlot.SlotData.PurchasingPlayer == null)
            {
                return;
            }

            base.SetupBuildingAndSlot(fleaMarketBuilding, fleaMarketSlot);

            if (_playerDataService == null || _config == null)
            {
                return;
            }

            var itemData = _config.GetItem(fleaMarketSlot.SlotData.ItemId);

            if(itemData == null)
            {
                return;
            }

            UIUtils.SetText(_purchasingPlayerNameLabel, fleaMarketSlot.SlotData.PurchasingPlayer.Name);
            UIUtils.SetSprite(_soldItemIcon, itemData.IconPath);

            // The buyer name and icon are already set at this point. Without an owner profile,
            // only the sentence label keeps its previous text.
            if(_levelInstanceService == null || _levelInstanceService.OwnerProfile == null)
            {
                return;
            }

            UIUtils.SetText(_itemSoldLabel, string.Format(_itemSoldTextFormat, _levelInstanceService.OwnerProfile.Name, fleaMarketSlot.SlotData.ItemAmount, itemData.Name, fleaMarketSlot.SlotData.Price, fleaMarketSlot.SlotData.PurchasingPlayer.Name));
        }
    }
}

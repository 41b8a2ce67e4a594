/*
 * Shows the owner's view of a flea market slot whose item is on sale. It fills in the item icon,
 * amount and price from the item config and wires two buttons. One button passes the same building
 * and slot to the remove-from-sale panel through ShowNextFleaMarketPanel. The other opens the main
 * chat panel at its advertisements view.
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
    public class FleaMarketItemOnSaleOwnPanel : FleaMarketPanel
    {
        [SerializeField] private Image _itemIcon = null;
        [SerializeField] private TextMeshProUGUI _itemAmountLabel = null;
        [SerializeField] private TextMeshProUGUI _salePriceLabel = null;
        [SerializeField] private Button _removeFromSaleButton = null;

        [SerializeField] private Button _advertiseSlotButton = null;

        public override void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
        {
            // Listeners are cleared before any early return, so a reused panel keeps no handlers
            // from a previous slot when the checks below fail.
            UIUtils.RemoveAllActions(_removeFromSaleButton);
            UIUtils.RemoveAllActions(_advertiseSlotButton);

            // Only ON_SALE slots are shown. For any other state the base setup is skipped, so the
            // stored building and slot keep their previous values.
            if (fleaMarketSlot == null || fleaMarketSlot.SlotData == null || fleaMarketSlot.SlotData.SlotState != SaleSlotStateIdentifier.ON_SALE)
            {
                return;
            }

            base.SetupBuildingAndSlot(fleaMarketBuilding, fleaMarketSlot);

            if (_config == null)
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

            // The lambda passes no slot. The next panel receives _currentFleaMarket and
            // _currentSaleSlot, which base.SetupBuildingAndSlot stored above.
            UIUtils.AddAction(_removeFromSaleButton, () => ShowNextFleaMarketPanel(PanelViewIdentifier.FLEA_MARKET_REMOVE_FROM_SALE));
            UIUtils.AddAction(_advertiseSlotButton, () => AdvertiseSlot(fleaMarketBuilding, fleaMarketSlot));

        }

        private void AdvertiseSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
        {
            if (_panelManager != null)
            {
                // If there is no panel manager, or the shown panel is not a MainChatPanel, the
                // advertisements view is not opened.
                var panel = _panelManager.ShowPanel(PanelViewIdentifier.CHAT_MAIN_PANEL, false, true, true) as MainChatPanel;
                if(panel != null)
                {
                    panel.OpenChatAdvertises();
                }
            }
        }
    }
}

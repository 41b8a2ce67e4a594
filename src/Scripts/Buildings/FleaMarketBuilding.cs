/*
 * Routes a tap on a flea market sale slot to the matching UI panel. SelectSlot picks a panel from
 * the slot's sale state and whether the player holds OWN permission, opens it through the
 * inherited panel manager, then hands the panel this building and slot.
 */
using DraroZo.Avatar.Networking;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

using ClientScene = UnityEngine.Networking.ClientScene;
using Screens = DraroZo.Avatar.UI.Screens;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Represents the Flea Market Building in which players can put items up for sale.
    /// </summary>
    public class FleaMarketBuilding : BaseBuilding
    {
        /// <summary>
        /// Adds no setup beyond what the base building already does.
        /// </summary>
        protected override void HandleAdditionalInitialization(bool isNewBuilding)
        {
        }

        /// <summary>
        /// Called when a player has selected this market
        /// </summary>
        /// <param name="saleSlot">The <see cref="FleaMarketSaleSlot"/> that this player selected</param>
        /// <param name="permissions">The permissions of the player</param>
        public void SelectSlot(FleaMarketSaleSlot saleSlot, PermissionsType permissions)
        {
            // Without a panel manager there is nowhere to show a panel, so the tap is ignored.
            if (_panelManager == null)
            {
                return;
            }

            // OWN is tested as a bit flag, so permissions combining OWN with other flags still
            // count as owner.
            bool isOwner = (permissions & PermissionsType.OWN) == PermissionsType.OWN;
            PanelViewIdentifier panelId;
            // A slot without data counts as EMPTY, so its owner gets the setup-sale panel.
            switch (saleSlot.SlotData != null ? saleSlot.SlotData.SlotState : SaleSlotStateIdentifier.EMPTY)
            {
                case SaleSlotStateIdentifier.EMPTY:
                    panelId = isOwner ? PanelViewIdentifier.FLEA_MARKET_SETUP_SALE : PanelViewIdentifier.FLEA_MARKET_EMPTY_SLOT_FRIEND;
                    break;
                case SaleSlotStateIdentifier.ON_SALE:
                    panelId = isOwner ? PanelViewIdentifier.FLEA_MARKET_ITEM_ON_SALE_OWN : PanelViewIdentifier.FLEA_MARKET_ITEM_ON_SALE_FRIEND;
                    break;
                case SaleSlotStateIdentifier.WAITING_FOR_COLLECTION:
                    panelId = isOwner ? PanelViewIdentifier.FLEA_MARKET_ITEM_SOLD_OWN : PanelViewIdentifier.FLEA_MARKET_ITEM_SOLD_FRIEND;
                    break;
                default:
                    return;
            }

            // If the shown panel is not a FleaMarketPanel, the cast gives null and setup is
            // skipped.
            var panel = _panelManager.ShowPanel(panelId, false, true, true) as FleaMarketPanel;
            if (panel != null)
            {
                panel.SetupBuildingAndSlot(this, saleSlot);
            }
        }
    }
}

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
        }
    }
}

/*
 * A building info panel that adds an inventory button. The button handler is bound once in Awake.
 * Each Setup shows the button only when the current level permissions are OWN. Pressing it opens
 * the inventory panel through the panel manager.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class InventoryBuildingInfoPanel : BuildingInfoPanel
    {
        [SerializeField]
        private Button _openInventoryButton;

        // ----------------------------------------------
        // Setup Methods
        // ----------------------------------------------

        private void Awake()
        {
            _openInventoryButton.RemoveAllActions();
            _openInventoryButton.AddAction(OpenInventory);
        }

        public override void Setup()
        {
            base.Setup();

            // Without the level service, the button keeps whatever active state it already had.
            if (_levelInstanceService == null)
                return;
            
            // Enabling Inventory Button
            _openInventoryButton.SetGameObjectActive(_levelInstanceService.CurrentPermissions == PermissionsType.OWN);
        }

        private void OpenInventory()
        {
            // With no panel manager, a press does nothing.
            if (_panelManager == null)
                return;

            _panelManager.ShowPanel(PanelViewIdentifier.INVENTORY, false, true, true);
        }
    }
}

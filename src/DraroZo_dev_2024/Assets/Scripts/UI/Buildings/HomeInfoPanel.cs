/*
 * A building info panel whose customization button, or the BUILDING_CUSTOMIZE panel control, opens
 * the character selection panel. Setup first runs the base setup and then binds the button.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class HomeInfoPanel : BuildingInfoPanel
    {
        // ----------------------------------------------
        // Serialized Fields
        // ----------------------------------------------

        [SerializeField]
        [Header("Customization")]
        private Button _customizationButton;

        // ----------------------------------------------
        // Panel Control Methods
        // ----------------------------------------------

        public override bool HandlePanelControlPressed(ClosedPanelControlIdentifier id)
        {
            // Returns false once the customize control is handled here and true for any other id.
            // This override doesn't call the base method.
            if (id == ClosedPanelControlIdentifier.BUILDING_CUSTOMIZE)
            {
                HandleCustomizationButton();
                return false;
            }
            return true;
        }

        // ----------------------------------------------
        // Setup Methods
        // ----------------------------------------------

        public override void Setup()
        {
            base.Setup();

            // Clearing the listeners before adding keeps repeated Setup calls from stacking
            // duplicate handlers on the button.
            _customizationButton.RemoveAllActions();
            _customizationButton.AddAction(() => HandleCustomizationButton());
        }

        // ----------------------------------------------
        // Button Methods
        // ----------------------------------------------

        private void HandleCustomizationButton()
        {
            // Turning on Customization Panel
            _panelManager.ShowPanel(PanelViewIdentifier.CHARACTER_SELECTION, false, true, true);
        }
    }
}

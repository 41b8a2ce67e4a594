/*
 * Floating panel for a broken building. After the shared base setup succeeds, it wires the repair
 * button to ask the building UI manager for the repair popup. The broken building is passed as the
 * single object argument.
 */
using DraroZo.Avatar.Buildings;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI {
    public class BrokenBuildingUI : BaseBuildingUI {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BrokenBuildingUI));

        [SerializeField]
        private Button _repairButton = null;
        
        protected override bool OnOpen(BaseBuilding building) {
            // Cleared before the base checks, so a failed open leaves no repair action pointing at
            // a previously shown building.
            _repairButton.RemoveAllActions();
            
            if (!base.OnOpen(building)) {
                return false;
            }
            
            var brokenBuilding = building as BrokenBuilding;
            if (brokenBuilding == null) {
                _logger.Error("Attempted to open Broken Building UI for non-Broken Building");
                return false;
            }
            
            var args = new PopupArgs();
            args.ObjectArgs.Add(brokenBuilding);
            _repairButton.AddAction(() => _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.REPAIR, args, false));
            
            return true;
        }
    }
}

/*
 * Info popup that fills a name label and a description label from the first and second string
 * arguments, in that order. BaseBuildingUI supplies exactly these two strings, and any other count
 * makes Setup fail, so the popup stays hidden.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar.UI {
    public class BuildingInfoPopup : BaseBuildingPopup {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BuildingInfoPopup));
        
        [SerializeField]
        private TextMeshProUGUI _buildingNameLabel = null;
        [SerializeField]
        private TextMeshProUGUI _buildingDescriptionLabel = null;

        protected override bool Setup(PopupArgs args) {
            if (args.StringArgs.Count != 2) {
                _logger.Error("Invalid Popup args");
                return false;
            }
            _buildingNameLabel.SetText(args.StringArgs[0]);
            _buildingDescriptionLabel.SetText(args.StringArgs[1]);
            return true;
        }
    }
}

/*
 * Fills a popup telling the player which animal must be placed in which building, looking both up
 * in the game configuration by the ids in the popup args.
 */
using TMPro;
using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class MissingAnimalsPopup : BaseBuildingPopup
    {
        #region Private Member Variables

        private static LanroraLogger _logger = new LanroraLogger(typeof(MissingAnimalsPopup));
        [SerializeField]
        private TextMeshProUGUI _infoLabel;
        [SerializeField]
        private string _infoFormat = "You need to place at least 1 {0} to the {1}";

        #endregion


        #region Private Functions

        protected override bool Setup(PopupArgs args)
        {
            // IntArgs[0] is the item id and IntArgs[1] the building id; any further entries are
            // ignored.
            if(args.IntArgs.Count < 2)
            {
                _logger.Error("Invalid Popup Args");
                return false;
            }

            if(_config == null)
            {
                _logger.Error("Unable to access Game Configuration");
                return false;
            }

            ItemConfigData animal = _config.GetItem(args.IntArgs[0]);
            if(animal == null)
            {
                return false;
            }

            BuildingConfigData building = _config.GetBuilding(args.IntArgs[1]);
            if(building == null)
            {
                return false;
            }

            // With the default format, an animal named A and a building named B give "You need to
            // place at least 1 A to the B".
            _infoLabel.SetText(string.Format(_infoFormat, animal.Name, building.Name));

            return true;
        }

        #endregion
    }
}

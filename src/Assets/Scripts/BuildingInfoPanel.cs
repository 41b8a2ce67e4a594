/*
 * Fills a building info panel from the building config found by id: name, unlock level,
 * description and icon. It records the shown building in TargetBuildingId for other code to read.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class BuildingInfoPanel : BuildingRepositionPanel, IInfoPanel, IBuildingPanel
    {
        [SerializeField]
        [Header("Building Info")]
        private TextMeshProUGUI _buildingNameLabel = null;
        [SerializeField]
        private TextMeshProUGUI _unlockLevelLabel = null;
        [SerializeField]
        private TextMeshProUGUI _buildingDescriptionLabel = null;
        [SerializeField]
        private Image _buildingIcon = null;


        public BuildingIdentifier TargetBuildingId { get; protected set; }

        public virtual void ShowInfo(int infoId)
        {
            // Returning here leaves TargetBuildingId and all labels at their previous values.
            if (_config == null || _playerDataService == null || _levelInstanceService == null)
            {
                return;
            }

            BuildingConfigData buildingData = _config.GetBuilding(infoId);

            if (buildingData == null)
            {
                // An unknown id resets the target to NONE but leaves the labels showing the
                // previous building.
                TargetBuildingId = BuildingIdentifier.NONE;
                return;
            }

            TargetBuildingId = (BuildingIdentifier)infoId;

            _buildingNameLabel.SetText(buildingData.Name);
            _unlockLevelLabel.SetText(string.Format("Unlocked at level {0}", buildingData.RequiredLevel));
            // The unlock level is shown only when it is above zero and the current instance is not
            // HOME. A level-0 building never shows it.
            _unlockLevelLabel.SetGameObjectActive(buildingData.RequiredLevel > 0 && _levelInstanceService.CurrentInstanceType != Services.Client.InstanceType.HOME);
            _buildingDescriptionLabel.SetText(buildingData.Description);
            _buildingIcon.SetSprite(buildingData.IconPath);
        }
    }
}

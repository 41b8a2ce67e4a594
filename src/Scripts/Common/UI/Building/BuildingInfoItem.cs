/*
 * Fills the name, the level and the action buttons shown in the building info panel. The
 * BaseBuilding overload wires the upgrade button to the panel manager's upgrade panel and the
 * destroy button to a destroy panel, showing each button only when allowed. The string overload
 * shows only the name and level and hides the destroy button. SetBuildingName changes only the
 * name.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace DraroZo.Avatar
{
    /// <summary>
    /// Represents information used in the BuildingInfoPanel
    /// </summary>
    public class BuildingInfoItem : AvatarMonoBehaviour
    {
        #region SerializedFields
        [SerializeField] private TextMeshProUGUI _buildingNameLabel;
        [SerializeField] private TextMeshProUGUI _buildingLevelLabel;
        [SerializeField] private GameObject _buildingLevelGroup;
        [SerializeField] private Button _upgradeBuildingButton;
        [SerializeField] private Button _destroyBuildingButton;

        #endregion

        #region Unity Methods

        private void Awake()
        {
            // Hidden until a SetBuildingInfo call decides, so the button never appears with the
            // string-only overloads.
            _upgradeBuildingButton.SetGameObjectActive(false);
        }

        #endregion

        #region Public Methods

        public void SetBuildingInfo(BaseBuilding building, bool showDestroyButton)
        {
            // Listeners are cleared before the null checks, so an invalid building leaves the
            // upgrade button with no action.
            UIUtils.RemoveAllActions(_upgradeBuildingButton);

            if (building == null || building.ConfigData == null || building.StateData == null || building.LevelData == null)
            {
                return;
            }

            if (_panelManager != null)
            {
                // Not offered while the upgrade panel is already the current panel, or when the
                // building reports it cannot be upgraded.
                _upgradeBuildingButton.SetGameObjectActive(_panelManager.CurrentPanelId != PanelViewIdentifier.UPGRADE_PRODUCTION_BUILDING && building.CanBeUpgraded());
                UIUtils.AddAction(_upgradeBuildingButton, () =>
                {
                    _panelManager.ShowBuildingUpgradePanel(building);
                });
            }
            else
            {
                _upgradeBuildingButton.SetGameObjectActive(false);
            }


            // get name
            UIUtils.SetText(_buildingNameLabel, building.ConfigData.Name);

            // Destroying is allowed only for ids not in the global non-destroyable list and not
            // under construction. Production buildings must also be providers or idle; e.g. a
            // non-provider production building that is operating cannot be destroyed.
            bool isDestroyable = IsBuildingAllowedToBeDestroyed(building.ConfigData.Id) && !building.StateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION);
            ProductionBuilding productionBuilding = building as ProductionBuilding;
            if (productionBuilding != null)
            {
                isDestroyable = isDestroyable && (productionBuilding.BuildingType == BuildingTypeIdentifier.PROVIDER || productionBuilding.StateData.IsStateActive(BuildingStateIdentifier.IDLE));
            }

            UIUtils.SetText(_buildingLevelLabel, building.LevelData.Level.ToString());

            _buildingLevelGroup.SetGameObjectActive(building.LevelData != null);

            _destroyBuildingButton.SetGameObjectActive(showDestroyButton && isDestroyable);
            // Cleared before adding, so repeated calls don't stack listeners.
            UIUtils.RemoveAllActions(_destroyBuildingButton);
            UIUtils.AddAction(_destroyBuildingButton, () =>
            {
                ShowDestroyBuildingPanel(building);
            });
        }

        public void SetBuildingInfo(string buildingName, int buildingLevel = 0)
        {
            UIUtils.SetText(_buildingNameLabel, buildingName);
            UIUtils.SetText(_buildingLevelLabel, buildingLevel.ToString());
            // Level 0, the default, hides the level group.
            _buildingLevelGroup.SetGameObjectActive(buildingLevel > 0);
            _destroyBuildingButton.SetGameObjectActive(false);
        }

        public void SetBuildingName(string buildingName)
        {
            UIUtils.SetText(_buildingNameLabel, buildingName);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Shows the destory building panel
        /// </summary>
        private void ShowDestroyBuildingPanel(BaseBuilding building)
        {
            if (building == null || _panelManager == null)
            {
                return;
            }

            // If the shown panel is not a DestroyBuildingPanel, no building is passed to it.
            DestroyBuildingPanel panel = _panelManager.ShowPanel(PanelViewIdentifier.DESTROY_BUILDING, false, true, true) as DestroyBuildingPanel;
            if (panel != null)
            {
                panel.SetBuildingInfo(building);
            }
        }

        private bool IsBuildingAllowedToBeDestroyed(int buildingId)
        {
            // Missing config data counts as not destroyable.
            if (_config == null || _config.GlobalConfig == null || _config.GlobalConfig.NonDestroyableBuildings == null)
                return false;

            return !_config.GlobalConfig.NonDestroyableBuildings.Contains(buildingId);
        }
        #endregion
    }

}

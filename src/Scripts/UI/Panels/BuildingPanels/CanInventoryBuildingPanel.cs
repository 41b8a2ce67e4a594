using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// UI Panel that is used to control can inventory buildings.
    /// </summary>
    public class CanInventoryBuildingPanel : BaseUpgradeableBuildingPanel, ITabPanel
    {
        [Header("Can Inventory Info")]
        [SerializeField] private TextMeshProUGUI _canInventoryLabel;

        [SerializeField] private string _canInventoryLabelFormat = "{0}/{1}";
        [SerializeField] private Image _inventoryBarImage;
        [SerializeField] private RectTransform _inventoryFullGroup;
        [Header("Can Inventory Upgrade")]
        [SerializeField] private TextMeshProUGUI _currentLevelCapacityLabel;

        [SerializeField] private TextMeshProUGUI _nextLevelCapacityLabel;

        private CanInventoryBuilding _canInventoryBuilding;
        private Coroutine _upgradeButtonCoroutine;

        /// <summary>
        /// Sets up the UI Elements of this building panel with regards to the given building.
        /// </summary>
        /// <param name="building"></param>
        public override void SetBuildingInfo(BaseBuilding building)
        {
            // Clears listeners from an earlier open. SetupUpgradeTab adds
            // HandleUpgradeButtonPressed on every run, so without this, repeated opens would stack
            // handlers on the button.
            UIUtils.RemoveAllActions(_upgradeButton);
            base.SetBuildingInfo(building);
            _canInventoryBuilding = building as CanInventoryBuilding;

            // Complete a building's ongoing upgrade if its state is such.
            if (_buildingActionHandler != null
                && building != null
                && building.StateData != null
                && building.StateData.IsStateActive(BuildingStateIdentifier.UPGRADE_COMPLETE))
            {
                _buildingActionHandler.CompleteBuildingUpgrade(building);
            }
        }

        #region Override Methods

        protected override void SetupUpgradeTab(BuildingConfigData buildingConfig)
        {
            base.SetupUpgradeTab(buildingConfig);

            // Should've already be calculated in Setup.
            if (_nextBuildingLevelConfigData == null || _currentBuilding == null || _currentBuilding.StateData == null)
            {
                return;
            }

            // Listen to the button
            UIUtils.AddAction(_upgradeButton, HandleUpgradeButtonPressed);
            
            // Get data for setup
            BuildingLevelConfigData currentLevelData = buildingConfig.GetLevel(_currentBuilding.StateData.Level);
            // If the level or its ITEM_CAPACITY stat is missing, both capacity labels keep their
            // previous text.
            if (currentLevelData == null || !currentLevelData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY, out float currentLevelCapacity))
            {
                return;
            }

            // Set the current item capacity.
            UIUtils.SetText(_currentLevelCapacityLabel, $"{currentLevelCapacity}");

            // Set the upgrade item capacity.
            if (!_nextBuildingLevelConfigData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY,
                out float nextLevelCapacity))
            {
                // With no capacity stat on the next level, the upgrade shows the capacity
                // unchanged.
                nextLevelCapacity = currentLevelCapacity;
            }

            // The int cast truncates, so a capacity of 12.7 shows as "12".
            UIUtils.SetText(_nextLevelCapacityLabel, $"{(int)nextLevelCapacity}");
        }

        protected override void SetupInfoTab(BuildingConfigData buildingConfig)
        {
            base.SetupInfoTab(buildingConfig);

            // Get data for setup
            if (_currentBuilding == null || _currentBuilding.StateData == null)
            {
                return;
            }

            BuildingLevelConfigData currentLevelData = buildingConfig.GetLevel(_currentBuilding.StateData.Level);
            if (currentLevelData == null || !currentLevelData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY, out float currentLevelCapacity))
            {
                return;
            }

            // Set the current item capacity.
            int inventoryCount = _playerDataService.GetItemCount(ItemIdentifier.CAN);
            // The count is an int and the capacity a float, so this divides as floats: 30 of 120
            // gives 0.25. Above capacity the ratio goes past 1, for example 150/120 = 1.25, and
            // the group above marks it full.
            UIUtils.SetText(_canInventoryLabel, string.Format(_canInventoryLabelFormat, inventoryCount, currentLevelCapacity));

            // Check for full inventory
            GameObjectUtils.SetGameObjectActive(_inventoryFullGroup, inventoryCount >= currentLevelCapacity);

            // Set the fill bar
            UIUtils.SetFill(_inventoryBarImage, inventoryCount / currentLevelCapacity);
        }

        /// <summary>
        /// Returns true if building can be upgraded.
        /// </summary>
        /// <param name="building"></param>
        /// <returns></returns>
        protected override bool IsUpgradeAllowed(BaseBuilding building)
        {
            // An upgrade is blocked both while it runs and while it waits to be completed.
            return building != null
                   && building.StateData != null
                   && !building.StateData.IsStateActive(BuildingStateIdentifier.UPGRADING, BuildingStateIdentifier.UPGRADE_COMPLETE);
        }

        #endregion

        #region Event Handlers

        private void HandleUpgradeButtonPressed()
        {
            // A press is ignored while an earlier upgrade request is still waiting, so one request
            // runs at a time.
            if (_buildingActionHandler == null || _upgradeButtonCoroutine != null)
            {
                return;
            }

            // Start the upgrade button coroutine.
            _upgradeButtonCoroutine = StartCoroutine(UpgradeButtonCoroutine());
        }

        private IEnumerator UpgradeButtonCoroutine()
        {
            bool upgradeConfirmed = false;
            // The flag is set whether or not the upgrade succeeded, so the interaction below runs
            // in both cases.
            _buildingActionHandler.UpgradeBuilding(_canInventoryBuilding, false, (successful) =>
            {
                upgradeConfirmed = true;
            });

            // Wait until the upgrade is confirmed
            while (!upgradeConfirmed)
            {
                // Checks the flag again on the next frame.
                yield return null;
            }

            _inputController.HandleInteraction(_canInventoryBuilding);

            // Frees the button for the next press. If the callback never fires, this line is never
            // reached and later presses are ignored.
            _upgradeButtonCoroutine = null;
        }

        #endregion
    }
}

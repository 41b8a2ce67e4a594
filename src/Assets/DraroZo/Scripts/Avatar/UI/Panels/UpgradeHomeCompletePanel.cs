/*
 * Shows the result of a home upgrade: the home's current level and the buildings unlocked at that
 * level, as a pooled list of unlock items. Setup reads the home state and the player level config
 * and rebuilds the list. SetBuildingInfo supplies the building that the OK button acts on.
 * Pressing OK asks the building action handler to complete the upgrade, and a coroutine blocks
 * further presses until the building leaves its upgrade-complete state.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class UpgradeHomeCompletePanel : BaseBuildingPanel
    {
        [SerializeField]
        private Transform _buildingUnlocksParent;

        [SerializeField]
        private BuildingUnlockItem _buildingUnlockPrefab;

        [SerializeField]
        private TextMeshProUGUI _currentLevelLabel;

        [SerializeField]
        private Button _okButton;

        /// <summary>
        /// Pool of unlock views reused across Setup calls; extra views are hidden and never
        /// destroyed.
        /// </summary>
        private List<BuildingUnlockItem> _cachedBuildingUnlockItems;

        private BaseBuilding _homeBuilding;

        /// <summary>
        /// Set while a completion request is pending and cleared by the coroutine once the
        /// upgrade-complete state ends, so repeated OK presses send only one request.
        /// </summary>
        private bool _completingUpgrade;

        private void Awake()
        {
            _okButton.RemoveAllActions();
            _okButton.AddAction(ShowNextPanel);
        }

        public override void Setup()
        {
            base.Setup();

            // Cleared on each Setup, so SetBuildingInfo has to be called after Setup, otherwise
            // the OK button does nothing.
            _homeBuilding = null;

            // Any early return below leaves the previously shown level and unlock items unchanged.
            if (_config == null || _levelInstanceService == null || _playerDataService == null)
            {
                return;
            }

            BuildingStateData homeState = _levelInstanceService.GetFirstBuildingOfType((int) BuildingIdentifier.HOME);
            if (homeState == null)
            {
                return;
            }

            BuildingConfigData homeBuildingConfig = _config.GetBuilding(BuildingIdentifier.HOME);
            if (homeBuildingConfig == null)
            {
                return;
            }

            _currentLevelLabel.SetText(homeState.Level.ToString());

            // Unlock data is looked up with the home's current level, so the list shows what that
            // level grants.
            PlayerLevelConfigData nextLevelData = _config.GetPlayerLevelData(homeState.Level);
            if (nextLevelData == null)
            {
                return;
            }

            if (_cachedBuildingUnlockItems == null)
            {
                _cachedBuildingUnlockItems = new List<BuildingUnlockItem>();
            }

            int activeItems = 0;

            List<UnlockTuple> buildings;
            nextLevelData.GetUnlockEntriesOfCategory(UnlockCategoryIdentifier.BUILDING, out buildings);

            int currentBuildingAmount;
            for (int i = 0; i < buildings.Count; i++)
            {
                int unlockAmount = buildings[i].UnlockAmount;
                // An entry counts as unlocked only when the lookup succeeds and the current
                // building amount equals the required amount exactly; with 2 required, a current
                // amount of 2 is unlocked, while 1 or 3 is not.
                bool unlocked = nextLevelData.GetUnlockAmount(UnlockCategoryIdentifier.BUILDING, buildings[i].UnlockId, out currentBuildingAmount, true) && currentBuildingAmount == unlockAmount;
                // Entries with a zero amount are skipped without using a pool slot.
                if (unlockAmount == 0)
                {
                    continue;
                }
                BuildingUnlockItem item = null;
                if (activeItems < _cachedBuildingUnlockItems.Count)
                {
                    item = _cachedBuildingUnlockItems[activeItems];
                }
                else
                {
                    item = Instantiate(_buildingUnlockPrefab);
                    if (item != null)
                    {
                        item.SetParent(_buildingUnlocksParent, false);
                        _cachedBuildingUnlockItems.Add(item);
                    }
                }

                if (item != null)
                {
                    item.Setup(buildings[i].UnlockId, unlockAmount, unlocked);
                    _cachedBuildingUnlockItems[activeItems].SetGameObjectActive(true);
                }
                activeItems++;
            }
            // Hides the leftover views from an earlier, longer list.
            for (; activeItems < _cachedBuildingUnlockItems.Count; activeItems++)
            {
                _cachedBuildingUnlockItems[activeItems].SetGameObjectActive(false);
            }
        }

        public override void SetBuildingInfo(BaseBuilding building)
        {
            base.SetBuildingInfo(building);
            _homeBuilding = building;
        }

        private void ShowNextPanel()
        {
            if (_homeBuilding == null || _panelManager == null)
            {
                return;
            }

            // OK acts only while the building is in its upgrade-complete state; in any other state
            // the press is ignored.
            if (_homeBuilding.StateData != null && _homeBuilding.StateData.IsStateActive(BuildingStateIdentifier.UPGRADE_COMPLETE))
            {
                if (_completingUpgrade)
                {
                    return;
                }

                _completingUpgrade = true;
                
                if (_buildingActionHandler != null)
                {
                    // The coroutine starts only when the handler invokes this callback.
                    _buildingActionHandler.CompleteBuildingUpgrade(_homeBuilding, () => { StartCoroutine(HandleCompleteBuildingUpgradeCallback()); });
                }
            }
        }

        /// <summary>
        /// Checks once per frame until the home is gone or no longer in the upgrade-complete state,
        /// then lets OK act again.
        /// </summary>
        private System.Collections.IEnumerator HandleCompleteBuildingUpgradeCallback()
        {
            while (_homeBuilding != null && (_homeBuilding.StateData != null && _homeBuilding.StateData.IsStateActive(BuildingStateIdentifier.UPGRADE_COMPLETE)))
            {
                yield return null;
            }
            _completingUpgrade = false;
        }
    }
}

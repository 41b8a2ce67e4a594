/*
 * Shows the home building's current level and, when the building config has a next level, the
 * upgrade cost, the upgrade duration and the buildings unlocked at the next player level;
 * otherwise it shows the max-level group. Setup reads the first HOME building's state from the
 * level instance service, picks which group to show, wires the upgrade button and fills a pool of
 * reusable unlock items. SetBuildingInfo stores the building that the button acts on, and
 * StartUpgrade spends the required item, records a transaction event and asks the action handler
 * to upgrade, refunding the item if the upgrade fails.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class UpgradeHomePanel : BaseBuildingPanel
    {
        [Header("Home")]
        [SerializeField]
        Transform _buildingUnlocksParent;
        [SerializeField]
        BuildingUnlockItem _buildingUnlockPrefab;

        [SerializeField]
        TextMeshProUGUI _currentLevelLabel;
        [SerializeField]
        TextMeshProUGUI _upgradeTimeLabel;
        [SerializeField]
        TextMeshProUGUI _upgradeToLabel;

        [SerializeField]
        Button _upgradeButton;
        [SerializeField]
        IconWithText _upgradeCostInfo;

        [SerializeField]
        GameObject _upgradeAvailableGroup;
        [SerializeField]
        GameObject _maxLevelGroup;

        /// <summary>
        /// Pool of unlock items kept across Setup calls; it only grows, and entries beyond the
        /// current unlock count are deactivated rather than destroyed.
        /// </summary>
        List<BuildingUnlockItem> _cachedBuildingUnlockItems;

        /// <summary>
        /// Setup clears this, so SetBuildingInfo has to be called after Setup, or StartUpgrade
        /// returns without doing anything.
        /// </summary>
        BaseBuilding _homeBuilding;

        public override void Setup()
        {
            base.Setup();
            
            // Removing earlier listeners stops repeated Setup calls from stacking several
            // StartUpgrade calls on one click.
            UIUtils.RemoveAllActions(_upgradeButton);

            _homeBuilding = null;

            // If any service is missing, the labels and groups keep their previous contents and
            // the button has no action.
            if(_config == null || _levelInstanceService == null || _playerDataService == null) { return; }

            BuildingStateData homeBuilding = _levelInstanceService.GetFirstBuildingOfType((int)BuildingIdentifier.HOME);
            if(homeBuilding == null) { return; }

            BuildingConfigData homeBuildingConfig = _config.GetBuilding(BuildingIdentifier.HOME);
            if(homeBuildingConfig == null) { return; }
            
            UIUtils.SetText(_currentLevelLabel, homeBuilding.Level.ToString());

            // A missing config entry for Level + 1 means the home is at max level; for example, a
            // level 5 home whose config stops at level 5 shows only the max-level group.
            BuildingLevelConfigData nextHomeLevel = homeBuildingConfig.GetLevel(homeBuilding.Level + 1);
            if(nextHomeLevel == null)
            {
                GameObjectUtils.SetGameObjectActive(_maxLevelGroup, true);
                GameObjectUtils.SetGameObjectActive(_upgradeAvailableGroup, false);
                return;
            }

            GameObjectUtils.SetGameObjectActive(_maxLevelGroup, false);
            GameObjectUtils.SetGameObjectActive(_upgradeAvailableGroup, true);

            float upgradeTime;
            // Without a construction time stat, Setup returns here, before the cost, time, target
            // label, button action and unlock list are set.
            if(!nextHomeLevel.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out upgradeTime)) { return; }

            // Only the first required item is shown and charged. The button is interactable only
            // if the player holds at least that many, so holding 30 of a required 50 disables it.
            // This state is set only during Setup.
            if(nextHomeLevel.RequiredItems != null && nextHomeLevel.RequiredItems.Count > 0)
            {
                ItemConfigData itemData = _config.GetItem(nextHomeLevel.RequiredItems[0].Id);
                if(itemData != null)
                {
                    UIUtils.SetTextAndIcon(_upgradeCostInfo, itemData.IconPath, nextHomeLevel.RequiredItems[0].Value.ToString());
                }

                UIUtils.SetInteractable(_upgradeButton, _playerDataService.GetItemCount(nextHomeLevel.RequiredItems[0].Id) >= nextHomeLevel.RequiredItems[0].Value);
                UIUtils.AddAction(_upgradeButton, () => { StartUpgrade(nextHomeLevel.RequiredItems[0].Id, nextHomeLevel.RequiredItems[0].Value); });
            }

            System.DateTime now = System.DateTime.UtcNow;
            // Adding the seconds to now and then subtracting now gives a TimeSpan of upgradeTime
            // seconds; for example, 90 becomes 1 minute 30 seconds before UIUtils formats it.
            UIUtils.SetText(_upgradeTimeLabel, UIUtils.GetTimeStringFromTimeSpan(now.AddSeconds(upgradeTime).Subtract(now)));
            UIUtils.SetText(_upgradeToLabel, string.Format("Upgrade to Level {0}?", nextHomeLevel.Level));

            // Unlocks come from the player level whose number equals the home's next level.
            PlayerLevelConfigData nextPlayerLevel = _config.GetPlayerLevelData(homeBuilding.Level + 1);
            if(nextPlayerLevel == null) { return; }

            if(_cachedBuildingUnlockItems == null)
            {
                _cachedBuildingUnlockItems = new List<BuildingUnlockItem>();
            }

            int enabledItemsCount = 0;

            List<UnlockTuple> newBuildings;
            nextPlayerLevel.GetUnlockEntriesOfCategory(UnlockCategoryIdentifier.BUILDING, out newBuildings);

            BuildingUnlockItem currentUnlockItem;

            int currentBuildingUnlockAmount;
            for(int i = 0; i < newBuildings.Count; ++i)
            {
                int unlockAmount = newBuildings[i].UnlockAmount;
                // This is true only when GetUnlockAmount finds the entry and its amount equals
                // this tuple's amount.
                bool fullyUnlocked = nextPlayerLevel.GetUnlockAmount(UnlockCategoryIdentifier.BUILDING, newBuildings[i].UnlockId, out currentBuildingUnlockAmount) && currentBuildingUnlockAmount == unlockAmount;

                // Entries with an amount of zero are skipped without using up a pooled slot.
                if(unlockAmount == 0) { continue; }

                // Pooled items are reused in order, and a new one is instantiated only when the
                // pool runs out. The new item is parented without keeping its world position.
                if(enabledItemsCount < _cachedBuildingUnlockItems.Count)
                {
                    currentUnlockItem = _cachedBuildingUnlockItems[enabledItemsCount];
                }
                else
                {
                    currentUnlockItem = GameObject.Instantiate(_buildingUnlockPrefab);
                    if(currentUnlockItem != null)
                    {
                        GameObjectUtils.SetParent(currentUnlockItem, _buildingUnlocksParent, false);
                        _cachedBuildingUnlockItems.Add(currentUnlockItem);
                    }
                }

                if(currentUnlockItem != null)
                {
                    currentUnlockItem.Setup(newBuildings[i].UnlockId, unlockAmount, fullyUnlocked);
                    GameObjectUtils.SetGameObjectActive(_cachedBuildingUnlockItems[enabledItemsCount], true);
                }

                ++enabledItemsCount;
            }

            // Clear any remaining items
            for(; enabledItemsCount < _cachedBuildingUnlockItems.Count; ++enabledItemsCount)
            {
                GameObjectUtils.SetGameObjectActive(_cachedBuildingUnlockItems[enabledItemsCount], false);
            }
        }

        public override void SetBuildingInfo(BaseBuilding building)
        {
            base.SetBuildingInfo(building);
            _homeBuilding = building;
        }

        /// <summary>
        /// The item is removed first; if RemoveItem fails, nothing else happens.
        /// </summary>
        void StartUpgrade(int requiredItemId, int requiredItemCount)
        {
            if(_homeBuilding == null) { return; }

            if(_playerDataService.RemoveItem(requiredItemId, requiredItemCount))
            {
                if(_events == null)
                {
                    Debug.LogWarning("Unable to Log upgrade building event -- No access to Game Event service");
                }
                else
                {
                    var from = new List<KeyValueTuple>()
                    {
                        new KeyValueTuple() { Key = requiredItemId, Value = requiredItemCount }
                    };

                    var to = new List<KeyValueTuple>()
                    {
                        new KeyValueTuple() { Key = _homeBuilding.BuildingId, Value = 1 }
                    };

                    // The event records the spent item as the source side and the building id with
                    // a value of 1 as the target side.
                    _events.RecordVirtualTransaction(TransactionSource.UPGRADE_BUILDING, TransactionTarget.BUILDING_UPGRADING, to, from);
                }

                if(_panelManager != null && _buildingActionHandler != null && _buildingActionHandler != null)
                {
                    _buildingActionHandler.UpgradeBuilding(_homeBuilding, false, (successful) => {
                        if(!successful)
                        {
                            // A failed upgrade refunds the exact item and count that were removed
                            // above.
                            _playerDataService.AddItem(requiredItemId, requiredItemCount, true);
                            return;
                        }

                        StartCoroutine(HandleUpgradeBuildingCallback());
                    });
                }
            }
        }

        /// <summary>
        /// Yields once per frame until the building's state reports UPGRADING, or until the
        /// building or its state becomes null, and then ends without any further action.
        /// </summary>
        IEnumerator HandleUpgradeBuildingCallback()
        {
            while(_homeBuilding != null && _homeBuilding.StateData != null && !_homeBuilding.StateData.IsStateActive(BuildingStateIdentifier.UPGRADING))
            {
                yield return null;
            }
        }
    }
}

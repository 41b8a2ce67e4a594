/*
 * A building panel with an info tab and an upgrade tab. SetBuildingInfo stores the building and,
 * if its config has levels, fills the upgrade tab, then the info tab, then shows the default tab.
 * The upgrade button calls StartUpgrade, which takes the next level's required items from the
 * player and logs the transaction. It then asks the building action handler to upgrade, refunding
 * on failure or, on success, waiting until the building is upgrading before passing it to the
 * input controller. _currentBuilding and _nextBuildingLevelConfigData are shared between setup and
 * the button handlers.
 */
using System;
using System.Collections;
using DraroZo.Avatar.MapElements.Buildings;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class BaseUpgradeableBuildingPanel : BaseBuildingPanel, ITabPanel, IRequireStateSyncUI
    {
        /// <summary>
        /// The two tab indices are used by HandlePanelControlPressed to decide which tab to switch
        /// to.
        /// </summary>
        [SerializeField, Header("Tab Data")] protected TabContainer _tabContainer;
        [SerializeField] protected int _infoTabIndex;
        [SerializeField] protected int _upgradeTabIndex;

        [Header("Upgrade Tab")]
        [SerializeField] protected Image _upgradeTabBuildingIcon;
        [SerializeField] protected GameObject _upgradesAvailableGroup;
        [SerializeField] protected GameObject _upgradesUnavailableGroup;
        /// <summary>
        /// Formatted with string.Format, where {0} receives the level the building would reach
        /// after upgrading.
        /// </summary>
        [SerializeField] protected string _levelTextFormat = "Level {0}";
        [SerializeField] protected TextMeshProUGUI _buildingLevelLabel;
        [SerializeField] protected TextMeshProUGUI _upgradeTimeLabel;
        [SerializeField] protected Button _upgradeButton;
        [SerializeField] private TextMeshProUGUI _requiredPlayerLevelLabel;
        [SerializeField] private string _requiredPlayerLevelTextFormat = "Requires player level {0}";
        [SerializeField] protected CostInfoItem[] _costInfoItems;
        [SerializeField] protected Color _costInfoNotEnoughItemsColor = Color.red;
        /// <summary>
        /// Both colours are passed to each CostInfoItem.SetCostInfo, one for when the player holds
        /// enough of an item and one for when they do not.
        /// </summary>
        [SerializeField] protected Color _costInfoEnoughItemsColor = new Color32(49, 22, 15, 255);

        [Header("Info Tab")]
        [SerializeField] protected Button _destroyButton;
        [SerializeField] protected Image _infoTabBuildingIcon;
        [SerializeField] protected TextMeshProUGUI _buildingNameLabel;
        [SerializeField] protected TextMeshProUGUI _buildingDescriptionLabel;
        
        protected BaseBuilding _currentBuilding;
        /// <summary>
        /// Set by SetupUpgradeTab and left null when no next level exists. The upgrade button's
        /// closure reads this field at click time, so it uses whatever the latest setup stored.
        /// </summary>
        protected BuildingLevelConfigData _nextBuildingLevelConfigData;

        public TabContainer TabContainer
        {
            get { return _tabContainer; }
        }

        #region Upgrade Tab

        /// <summary>
        /// The icon is set before the state check, so it is shown even when the method returns
        /// early.
        /// </summary>
        protected virtual void SetupUpgradeTab(BuildingConfigData buildingConfig)
        {
            UIUtils.SetSprite(_upgradeTabBuildingIcon, buildingConfig.IconPath);

            BuildingStateData currentData = _currentBuilding.StateData;
            if (currentData == null)
            {
                Debug.Log("Building State Data null. Could not setup upgrade tab.");
                return;
            }

            // Asks for the level after the current one, e.g. a level 2 building looks up level 3.
            // A null result means no further level is configured, and the unavailable group is
            // shown instead.
            _nextBuildingLevelConfigData = buildingConfig.GetLevel(currentData.Level + 1);

            if (_nextBuildingLevelConfigData != null)
            {
                GameObjectUtils.SetGameObjectActive(_upgradesAvailableGroup, true);
                GameObjectUtils.SetGameObjectActive(_upgradesUnavailableGroup, false);

                //Setup Upgrade Button
                UIUtils.RemoveAllActions(_upgradeButton);
                // Listeners were cleared just above, so reopening the panel leaves exactly one
                // upgrade action on the button.
                UIUtils.AddAction(_upgradeButton, () =>
                {                    
                    StartUpgrade(_currentBuilding, _nextBuildingLevelConfigData);
                });

                //Upgrade Time
                float upgradeTime;
                // Without a construction time the method returns here, leaving the time, level,
                // cost slots and button states as last shown.
                if (!_nextBuildingLevelConfigData.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out upgradeTime))
                {
                    Debug.Log("Could not retrieve upgrade time. Could not setup upgrade tab.");
                    return;
                }

                DateTime currentTime = DateTime.UtcNow;                
                // Adding upgradeTime seconds to now and subtracting now yields a TimeSpan of that
                // length, e.g. 90 gives one minute thirty seconds.
                UIUtils.SetText(_upgradeTimeLabel, UIUtils.GetTimeStringFromTimeSpan(currentTime.AddSeconds(upgradeTime).Subtract(currentTime), true));

                // Shows the target level, current level plus one, not the building's present
                // level.
                UIUtils.SetText(_buildingLevelLabel, string.Format(_levelTextFormat, currentData.Level + 1));

                //Required resources
                for (int i = 0; i < _costInfoItems.Length; i++)
                {
                    // Cost slots beyond the number of required items are hidden. With 4 slots and
                    // 2 items, slots 2 and 3 are hidden, and a null item list hides all of them.
                    if (_nextBuildingLevelConfigData.RequiredItems == null || i >= _nextBuildingLevelConfigData.RequiredItems.Count)
                    {
                        GameObjectUtils.SetGameObjectActive(_costInfoItems[i], false);
                    }
                    else
                    {
                        GameObjectUtils.SetGameObjectActive(_costInfoItems[i], true);

                        if (_costInfoItems[i] != null)
                        {
                            _costInfoItems[i].SetCostInfo(_nextBuildingLevelConfigData.RequiredItems[i],
                                _costInfoEnoughItemsColor,
                                _costInfoNotEnoughItemsColor);
                        }
                    }
                }

                // The button and the required-level label are mutually exclusive. A player at
                // level 5 with required level 6 sees only the label; at level 6 or above only the
                // button shows.
                GameObjectUtils.SetGameObjectActive(_upgradeButton, _playerDataService.PlayerLevel >= _nextBuildingLevelConfigData.RequiredLevel);
                GameObjectUtils.SetGameObjectActive(_requiredPlayerLevelLabel, _playerDataService.PlayerLevel < _nextBuildingLevelConfigData.RequiredLevel);
                UIUtils.SetText(_requiredPlayerLevelLabel,
                    string.Format(_requiredPlayerLevelTextFormat, _nextBuildingLevelConfigData.RequiredLevel));
            }
            else
            {
                GameObjectUtils.SetGameObjectActive(_upgradesAvailableGroup, false);
                GameObjectUtils.SetGameObjectActive(_upgradesUnavailableGroup, true);               
            }
        }

        /// <summary>
        /// Returns without effect unless the building is idle (or whatever IsUpgradeAllowed
        /// accepts). Required items are removed one at a time in list order.
        /// </summary>
        private void StartUpgrade(BaseBuilding building, BuildingLevelConfigData levelData)
        {
            if (building == null || building.StateData == null) return;
            if (!IsUpgradeAllowed(building)) return;
            
            bool hasAllItems = true;
            // Each item is recorded before its removal is attempted, but the list is only logged
            // when every removal succeeded.
            var virtualSpent = new System.Collections.Generic.List<KeyValueTuple>();
            for (int i = 0; levelData.RequiredItems != null && i < levelData.RequiredItems.Count; i++)
            {
                virtualSpent.Add(new KeyValueTuple
                {
                    Key = levelData.RequiredItems[i].Id,
                    Value = levelData.RequiredItems[i].Value
                });

                // On the first failed removal, only the items at earlier indices are added back
                // and the loop stops. With three items where the second fails, only the first is
                // returned.
                if (!_playerDataService.RemoveItem(levelData.RequiredItems[i].Id, levelData.RequiredItems[i].Value))
                {
                    hasAllItems = false;
                    
                    //Cleanup
                    for (int j = 0; j < i; j++)
                    {
                        _playerDataService.AddItem(levelData.RequiredItems[j].Id, levelData.RequiredItems[j].Value, true);
                        
                    }

                    break;
                }
            }

            // Both the upgrade path and the not-enough-resources path run only when a panel
            // manager is present.
            if (_panelManager != null)
            {
                if (hasAllItems)
                {                    
                    // Log Event
                    if (_events == null)
                    {
                        Debug.LogWarning("Unable to Log upgrade building event -- No access to Game Event service");
                    }
                    else
                    {

                        //Log BuildingId upgrade from another level
                        var virtualGained = new System.Collections.Generic.List<KeyValueTuple>
                        {
                            new KeyValueTuple
                            {
                                Key = building.BuildingId,
                                Value = 1
                            }
                        };

                        // Records the building id as gained with a count of 1 against the spent
                        // items. A missing event service only produces a warning, and the upgrade
                        // still proceeds.
                        _events.RecordVirtualTransaction(TransactionSource.UPGRADE_BUILDING, TransactionTarget.BUILDING_UPGRADING,
                            virtualGained, virtualSpent);
                    }

                    if (_inputController != null && _buildingActionHandler != null)
                    {
                        //Starts upgrade of this building
                        _buildingActionHandler.UpgradeBuilding(building, false, (isSuccessful) =>
                        {
                            // On failure every required item is added back in full, since all of
                            // them were removed before the request.
                            if (!isSuccessful)
                            {
                                for (int k = 0; levelData.RequiredItems != null && k < levelData.RequiredItems.Count; k++)
                                {
                                    _playerDataService.AddItem(levelData.RequiredItems[k].Id, levelData.RequiredItems[k].Value, true);
                                }

                                return;
                            }

                            StartCoroutine(HandleUpgradeBuildingCallback(building));
                        });
                    }
                }
                else
                {
                    // The retry callback returns to the previous panel and calls StartUpgrade
                    // again with the same building and level, so all guards and item removals run
                    // afresh.
                    NotEnoughResourcesPanel notEnoughResourcesPanel =
                        _panelManager.ShowPanel(PanelViewIdentifier.NOT_ENOUGH_RESOURCES, true, true, true) as
                            NotEnoughResourcesPanel;

                    if (notEnoughResourcesPanel != null)
                    {
                        notEnoughResourcesPanel.ShowNotEnoughResources(levelData.RequiredItems, () =>
                        {
                            _panelManager.ShowPreviousPanel();
                            StartUpgrade(building, levelData);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Marks a state sync as pending and polls once per frame until the building reports the
        /// UPGRADING state or it or its state data becomes null. It then clears the flag and hands
        /// the building to the input controller. The do-while always waits at least one frame.
        /// </summary>
        private IEnumerator HandleUpgradeBuildingCallback(BaseBuilding building)
        {
            StateSyncPending = true;
            
            do
            {
                yield return null;
            }
            while (building != null && building.StateData != null && !building.StateData.IsStateActive(BuildingStateIdentifier.UPGRADING));

            StateSyncPending = false;
            _inputController.HandleInteraction(building);
        }

        /// <summary>
        /// Upgrades start only from the IDLE state; subclasses may override to allow other states.
        /// </summary>
        protected virtual bool IsUpgradeAllowed(BaseBuilding building)
        {
            return building != null && building.StateData != null &&
                   building.StateData.IsStateActive(BuildingStateIdentifier.IDLE);
        }

        #endregion

        #region Info Tab

        protected virtual void SetupInfoTab(BuildingConfigData buildingConfig)
        {
            //Destroy Button
            UIUtils.RemoveAllActions(_destroyButton);
            // Earlier listeners are removed first so the destroy action is registered once per
            // setup.
            UIUtils.AddAction(_destroyButton, ShowDestroyBuildingPanel);

            //Building Icon
            UIUtils.SetSprite(_infoTabBuildingIcon, buildingConfig.IconPath);

            //Building Name
            UIUtils.SetText(_buildingNameLabel, buildingConfig.Name);

            //Building Description
            UIUtils.SetText(_buildingDescriptionLabel,  buildingConfig.Description);
        }

        /// <summary>
        /// Opens the destroy panel and binds it to the current building; does nothing without a
        /// building or a panel manager.
        /// </summary>
        private void ShowDestroyBuildingPanel()
        {
            if (_currentBuilding == null || _panelManager == null) return;

            var destroyBuildingPanel =
                _panelManager.ShowPanel(PanelViewIdentifier.DESTROY_BUILDING, false, true, true) as DestroyBuildingPanel;

            if (destroyBuildingPanel != null)
            {
                destroyBuildingPanel.SetBuildingInfo(_currentBuilding);
            }
        }

        #endregion

        /// <summary>
        /// The upgrade tab id selects the upgrade tab and every other id falls to the info tab.
        /// Returns true whether or not a tab container exists.
        /// </summary>
        public override bool HandlePanelControlPressed(ClosedPanelControlIdentifier id)
        {
            if (TabContainer != null)
            {
                switch (id)
                {
                    case ClosedPanelControlIdentifier.BUILDING_UPGRADE_TAB:
                        TabContainer.ChangeTab(_upgradeTabIndex);
                        break;
                    default:
                        TabContainer.ChangeTab(_infoTabIndex);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns silently if the building, config or player data service is missing. When the
        /// building's config has no levels, the tabs are neither refilled nor reset to the default
        /// tab.
        /// </summary>
        public override void SetBuildingInfo(BaseBuilding building)
        {
            if (building == null || _config == null || _playerDataService == null)
                return;

            base.SetBuildingInfo(building);

            _currentBuilding = building;

            BuildingConfigData buildingConfig = building.ConfigData;
            if (buildingConfig == null || buildingConfig.BuildingLevels == null || buildingConfig.BuildingLevels.Count == 0)
                return;

            HandleTabSetup(buildingConfig);

            if (_tabContainer != null)
            {
                _tabContainer.ShowDefaultTab();
            }
        }

        /// <summary>
        /// Fills the upgrade tab before the info tab; subclasses override this to change which tabs
        /// are filled.
        /// </summary>
        protected virtual void HandleTabSetup(BuildingConfigData buildingConfig)
        {
            SetupUpgradeTab(buildingConfig);
            SetupInfoTab(buildingConfig);
        }

        /// <summary>
        /// Initialises the tab container after the base setup.
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            if (_tabContainer != null)
            {
                _tabContainer.Init();
            }
        }
    }
}

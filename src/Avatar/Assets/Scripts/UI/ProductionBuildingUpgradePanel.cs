/*
 * Fills an upgrade panel for a production building using the config of the next level: the build
 * time, the button and unlock labels, a pooled list of cost rows, and the productions that level
 * unlocks. The upgrade button first charges every required item, rolling back on the first
 * shortfall, then records the transaction and asks the building action handler to upgrade. A
 * failed upgrade refunds everything. A shortfall opens a not-enough-resources panel whose callback
 * retries the same upgrade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar {

	public class ProductionBuildingUpgradePanel : BaseUpgradePanel {

		[SerializeField] CostInfoItem _costItemPrefab;
		[SerializeField] Transform _costItemParent;
		[SerializeField] private Color _enoughResourcesColor = Color.white;
		[SerializeField] private Color _notEnoughResourcesColor = Color.red;
		[SerializeField] private TextMeshProUGUI _unlocksLabel;
		[SerializeField] private Button _upgradeButton;
		[SerializeField] private TextMeshProUGUI _upgradeButtonLabel;
		[SerializeField] private TextMeshProUGUI _upgradeTimeLabel;
		[SerializeField] private string _unlocksTextFormat = "Level {0} unlocks";
		[SerializeField] private string _upgradeButtonTextFormat = "Upgrade to level {0}";

		private List<ProductionConfigData> _unlockedProductions;
		/// <summary>
		/// Pool of cost rows, kept across setups; rows are reused and hidden instead of being
		/// destroyed.
		/// </summary>
		private List<CostInfoItem> _cachedCostItems;

		public override void SetupUpgradePanel(BaseBuilding building) {
			// Clears the old click action first, so an early return below leaves the button with
			// no action at all.
			UIUtils.RemoveAllActions(_upgradeButton);
			base.SetupUpgradePanel(building);

			if(building == null || building.StateData == null || building.ConfigData == null || _config == null || _playerDataService == null) {
				return;
			}

			// Targets the level above the current one; if no config exists for it, for example at
			// max level, the panel is left as set up by the base class.
			BuildingLevelConfigData nextLevelConfigData = building.ConfigData.GetLevel(building.StateData.Level + 1);
			if(nextLevelConfigData == null) {
				return;
			}

			List<float> upgradeProductions;
			if(!nextLevelConfigData.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out upgradeProductions)) {
				return;
			}

			float timeToUpgrade;
			if(!nextLevelConfigData.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out timeToUpgrade)) {
				return;
			}

			DateTime currentTime = DateTime.UtcNow;
			// Adding seconds to now and then subtracting now gives a TimeSpan of exactly that many
			// seconds; for example, 90 becomes 1 minute 30.
			UIUtils.SetText(_upgradeTimeLabel, UIUtils.GetTimeStringFromTimeSpan(currentTime.AddSeconds(timeToUpgrade).Subtract(currentTime), true));
			// With the building at level 2, both labels show 3.
			UIUtils.SetText(_upgradeButtonLabel, string.Format(_upgradeButtonTextFormat, building.StateData.Level + 1));
			UIUtils.SetText(_unlocksLabel, string.Format(_unlocksTextFormat, building.StateData.Level + 1));

			SetupCostInfoGroup(nextLevelConfigData);

			_unlockedProductions = new List<ProductionConfigData>();
			for(int i = 0; i < upgradeProductions.Count; i++) {
				// Production types are stored as floats and cast to int ids, so 12.0 looks up
				// production 12; ids with no config are skipped.
				ProductionConfigData unlockProduction = _config.GetProductionData((int)upgradeProductions[i]);
                if(unlockProduction != null) {
					_unlockedProductions.Add(unlockProduction);
                }
            }

			// ProcessUpgradeItem below fills each unlock item by its index in
			// _unlockedProductions.
			SetupUpgradeItems(_unlockedProductions.Count);

			UIUtils.AddAction(_upgradeButton, () => {
				StartUpgrade(building, nextLevelConfigData);
			});
		}

		protected override bool ProcessUpgradeItem(BaseUnlockItem upgradeItem, int currentIndex) {
			// Returns false once the index goes past the unlocked list, which tells the caller
			// that item has nothing to show.
			if(_unlockedProductions == null || currentIndex >= _unlockedProductions.Count) {
				return false;
			}

			upgradeItem.Setup(_unlockedProductions[currentIndex].ProducedItem.Id, _unlockedProductions[currentIndex].ProducedItem.Value, true);
			return true;
		}

		private void SetupCostInfoGroup(BuildingLevelConfigData levelData) {
			if(levelData.RequiredItems == null || levelData.RequiredItems.Count == 0) {
				return;
			}

			if(_cachedCostItems == null) {
				_cachedCostItems = new List<CostInfoItem>();
			}

			int activeCount = 0;
			CostInfoItem targetItem = null;
			// activeCount only moves forward for a row that exists, so each cost row is filled in
			// the pooled slot that comes next.
			for(int i = 0; i < levelData.RequiredItems.Count; i++) {
				if(activeCount < _cachedCostItems.Count) {
					targetItem = _cachedCostItems[activeCount];
				} else {
					targetItem = Instantiate(_costItemPrefab);
					if(targetItem != null) {
						GameObjectUtils.SetParent(targetItem, _costItemParent, false);
						_cachedCostItems.Add(targetItem);
					}
				}

				GameObjectUtils.SetGameObjectActive(targetItem, true);
				if(targetItem != null) {
					targetItem.SetCostInfo(levelData.RequiredItems[i], _enoughResourcesColor, _notEnoughResourcesColor);
					activeCount++;
				}
			}

			// Hides leftover pooled rows. For example, with 3 cached rows and 2 costs, row index 2
			// is hidden.
			for(; activeCount < _cachedCostItems.Count; activeCount++) {
				GameObjectUtils.SetGameObjectActive(_cachedCostItems[activeCount], false);
			}
		}

		private void StartUpgrade(BaseBuilding building, BuildingLevelConfigData levelData) {
			bool canAfford = true;

			List<KeyValueTuple> spentItems = new List<KeyValueTuple>();
			// The full cost list is built for the event log before each removal is tried.
			for(int i = 0; levelData.RequiredItems != null && i < levelData.RequiredItems.Count; i++) {
				spentItems.Add(new KeyValueTuple { Key = levelData.RequiredItems[i].Id, Value = levelData.RequiredItems[i].Value });
				if(!_playerDataService.RemoveItem(levelData.RequiredItems[i].Id, levelData.RequiredItems[i].Value)) {
					canAfford = false;
					// Refunds only the items taken before the one that failed. For example, with
					// costs of wood 10 and stone 5 where stone fails, just wood 10 comes back.
					for(int j = 0; j < i; j++) {
						_playerDataService.AddItem(levelData.RequiredItems[j].Id, levelData.RequiredItems[j].Value, true);
					}
					break;
				}
			}

			if(_panelManager != null) {
				if(canAfford) {
					if(_events == null) {
						Debug.LogWarning("Unable to Log upgrade building event -- No access to Game Event service");
                    } else {
						List<KeyValueTuple> itemsReceived = new List<KeyValueTuple> { 
							new KeyValueTuple { 
								Key = building.BuildingId, 
								Value = 1							
							} 
						};

						_events.RecordVirtualTransaction(TransactionSource.UPGRADE_BUILDING, TransactionTarget.BUILDING_UPGRADING, itemsReceived, spentItems);
					}

					if(_buildingActionHandler != null) {
						// Items are charged before the handler runs, so an unsuccessful result
						// refunds every required item.
						_buildingActionHandler.UpgradeBuilding(building, false, (bool successful) => {
							if(!successful) {
								for(int k = 0; levelData.RequiredItems != null && k < levelData.RequiredItems.Count; k++) {
									_playerDataService.AddItem(levelData.RequiredItems[k].Id, levelData.RequiredItems[k].Value, true);
								}
								return;
							}
							StartCoroutine(HandleUpgradeBuildingCallback(building));
						});
					}
				} else {
					NotEnoughResourcesPanel notEnoughResourcesPanel = _panelManager.ShowPanel(PanelViewIdentifier.NOT_ENOUGH_RESOURCES, true, true, true) as NotEnoughResourcesPanel;
					if(notEnoughResourcesPanel != null) {
						notEnoughResourcesPanel.ShowNotEnoughResources(levelData.RequiredItems, () => {
							// Retries the whole charge from the beginning, so each item is checked
							// again.
							StartUpgrade(building, levelData);
						});
					}
				}
			}
		}

		/// <summary>
		/// Waits one frame at a time until the building reports the UPGRADING state, or until the
		/// building or its state data is null.
		/// </summary>
		private IEnumerator HandleUpgradeBuildingCallback(BaseBuilding building) {
			while(building != null && building.StateData != null && !building.StateData.IsStateActive(BuildingStateIdentifier.UPGRADING)) {
				yield return null;
			}
		}
	}

}

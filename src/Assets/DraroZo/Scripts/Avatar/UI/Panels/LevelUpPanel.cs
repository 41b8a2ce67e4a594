/*
 * Drives the level-up popup: ShowLevelUpInfo looks up the config for the new player level, shows
 * the level number and sets the container animator's "Visible" flag. SetupDataLists then sorts the
 * level's visible unlocks into feature and building lists and queues one stage per non-empty
 * group. Continue takes stages off that queue one at a time, fills the matching group from reused
 * pooled items and shows only that group. Each press of the continue button advances a stage; once
 * the queue is empty the panel fades out and closes by walking back through the panel manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
	public class LevelUpPanel : BasePanel
	{
		[SerializeField]
		private TextMeshProUGUI _levelLabel;
	
		[SerializeField]
		private Animator _levelUpContainerAnimator;
	
		[SerializeField]
		private Button _continueButton;

		[SerializeField]
		private AnimationEventHandler _animationEventHandler;

		[Header("Features")]
		[Space()]
		[SerializeField]
		private GameObject _featureGroup;

		[SerializeField]
		private Transform _featureUnlockParent;

		[SerializeField]
		private ProgressionUIItem _featureUnlockItemPrefab;

		[Header("Buildings & Productions")]
		[Space()]
		[SerializeField]
		private GameObject _buildingsAndProductionsGroup;

		[SerializeField]
		private GameObject _buildingSubgroup;

		[SerializeField]
		private GameObject _dividerGroup;

		[SerializeField]
		private GameObject _productionSubgroup;

		[SerializeField]
		private Transform _buildingUnlockParent;

		[SerializeField]
		private ProgressionUIItem _buildingUnlockItemPrefab;

		[SerializeField]
		private Transform _productionUnlockParent;

		[SerializeField]
		private ProductionUnlockItem _productionUnlockItemPrefab;

		[Space()]
		[Header("Rewards")]
		[SerializeField]
		private GameObject _rewardGroup;

		[SerializeField]
		private Transform _rewardItemParent;

		[SerializeField]
		private ProgressionUIItem _rewardItemPrefab;

		[SerializeField]
		private string _newBuildingFormat = "New";

		[SerializeField]
		private string _buildingAmountFormat = "x{0}";

		[SerializeField]
		private string _rewardItemAmountFormat = "{0}";

		// Non-serialized fields
		private List<ProgressionUIItem> _cachedFeatureUnlockItems;

		/// <summary>
		/// Pooled building rows, reused by index across stages and level-ups so prefabs are
		/// instantiated only when more rows are needed than exist.
		/// </summary>
		private List<ProgressionUIItem> _cachedBuildingUnlockItems;

		private List<ProductionUnlockItem> _cachedProductionUnlockItems;

		private List<ProgressionUIItem> _cachedRewardItems;

		/// <summary>
		/// Config of the level being shown; SetupBuildingAndProductionUnlocks reads it again later,
		/// so it must stay set between ShowLevelUpInfo and the button presses.
		/// </summary>
		private PlayerLevelConfigData _levelData;

		private List<UnlockTuple> _unlockedFeatureData;

		private List<UnlockTuple> _unlockedBuildingData;

		private List<UnlockTuple> _unlockedBuildingLevelData;

		private List<ItemTuple> _levelUpRewards;

		/// <summary>
		/// Stages still to show, in display order; it is created in SetupDataLists, so
		/// ShowLevelUpInfo must run before Continue can be called.
		/// </summary>
		private Queue<LevelUpPanelStageIdentifier> _remainingStages;

		// Methods

		private void Awake()
		{
			// Clearing first leaves exactly one listener, so one click advances exactly one stage
			// even if Awake setup runs on a reused button.
			_continueButton.RemoveAllActions();
			_continueButton.AddAction(() => { Continue(true); });
		}

		public void ShowLevelUpInfo(int playerLevel)
		{
			// _config, _panelManager and _playerDataService are not declared here, so they are
			// inherited from BasePanel.
			if (_config == null)
			{
				Debug.LogError("LevelUpPanel -- Unable to access GCS");
				return;
			}

			_levelData = _config.GetPlayerLevelData(playerLevel);

			// An unknown level leaves the panel untouched, without showing or queuing anything.
			if (_levelData == null)
			{
				return;
			}

			UIUtils.SetText(_levelLabel, playerLevel.ToString());
			AnimatorUtils.SetBool(_levelUpContainerAnimator, "Visible", true);

			SetupDataLists(_levelData);
			// False skips the "Restart" trigger, since the "Visible" animation already plays. With
			// an empty queue this call goes straight to the hide path.
			Continue(false);
		}

		/// <summary>
		/// Lists are created once and cleared on each call, so data from an earlier level-up never
		/// carries over.
		/// </summary>
		private void SetupDataLists(PlayerLevelConfigData levelData)
		{
			if (_unlockedFeatureData == null)
			{
				_unlockedFeatureData = new List<UnlockTuple>();
			}

			if (_unlockedBuildingData == null)
			{
				_unlockedBuildingData = new List<UnlockTuple>();
			}

			if (_unlockedBuildingLevelData == null)
			{
				_unlockedBuildingLevelData = new List<UnlockTuple>();
			}

			if (_levelUpRewards == null)
			{
				_levelUpRewards = new List<ItemTuple>();
			}

			if (_remainingStages == null)
			{
				_remainingStages = new Queue<LevelUpPanelStageIdentifier>();
			}

			_remainingStages.Clear();
			_unlockedFeatureData.Clear();
			_unlockedBuildingData.Clear();
			_unlockedBuildingLevelData.Clear();
			_levelUpRewards.Clear();

			int unlockCount = levelData.UnlockData.Count;

			for (int i = 0; i < unlockCount; ++i)
			{
				// Hidden unlocks are dropped before sorting, so they never reach any stage or
				// count.
				if (levelData.UnlockData[i].IsHidden)
				{
					continue;
				}

				// NPC, AREA and FEATURE unlocks share one stage; categories not named here are
				// silently ignored.
				switch ((UnlockCategoryIdentifier)levelData.UnlockData[i].UnlockCategory)
				{
					case UnlockCategoryIdentifier.NPC:
					case UnlockCategoryIdentifier.AREA:
					case UnlockCategoryIdentifier.FEATURE:
						_unlockedFeatureData.Add(levelData.UnlockData[i]);
						break;
					case UnlockCategoryIdentifier.BUILDING:
						_unlockedBuildingData.Add(levelData.UnlockData[i]);
						break;
					case UnlockCategoryIdentifier.BUILDING_LEVEL:
						_unlockedBuildingLevelData.Add(levelData.UnlockData[i]);
						break;
				}
			}

			_levelUpRewards = new List<ItemTuple>(levelData.LevelUpRewards);

			// If there are unlocks / rewards, show the respective stages
			if (_unlockedFeatureData.Count > 0)
			{
				_remainingStages.Enqueue(LevelUpPanelStageIdentifier.FEATURE);
			}

			// Buildings and building levels share one stage, queued when either list is non-empty
			// and always after FEATURE.
			if (_unlockedBuildingData.Count > 0 || _unlockedBuildingLevelData.Count > 0)
			{
				_remainingStages.Enqueue(LevelUpPanelStageIdentifier.BUILDINGS_AND_PRODUCTIONS);
			}
		}

		/// <summary>
		/// Fills the feature group from the pool. Example: five cached rows and three features
		/// reuse rows 0 to 2 and deactivate rows 3 and 4.
		/// </summary>
		private void SetupFeatureUnlocks()
		{
			// Instaitate prefabs if needed
			if (_cachedFeatureUnlockItems == null)
			{
				_cachedFeatureUnlockItems = new List<ProgressionUIItem>();
			}

			int itemsSpawned = 0;
			int featureCount = _unlockedFeatureData.Count;

			for (int i = 0; i < featureCount; i++)
			{
				ProgressionUIItem item;

				// itemsSpawned, not i, indexes the pool, so a failed Instantiate leaves no gap in
				// the active rows.
				if (itemsSpawned < _cachedFeatureUnlockItems.Count)
				{
					item = _cachedFeatureUnlockItems[itemsSpawned];
				}
				else
				{
					item = GameObject.Instantiate(_featureUnlockItemPrefab);
					if (item != null)
					{
						item.SetParent(_featureUnlockParent, false);
						_cachedFeatureUnlockItems.Add(item);
					}
				}

				if (item != null)
				{
					item.SetGameObjectActive(true);

					string unlockName;
					string unlockIconPath;
					GetUnlockData(_unlockedFeatureData[i], out unlockName, out unlockIconPath);

					item.SetInfo(unlockName, string.Empty, unlockIconPath);
					++itemsSpawned;
				}
			}

			// Deactivates leftover pooled rows from a previous, larger level-up.
			for (int i = itemsSpawned; i < _cachedFeatureUnlockItems.Count; ++i)
			{
				_cachedFeatureUnlockItems[i].SetGameObjectActive(false);
			}
		}
	
		/// <summary>
		/// Fills the building rows and then the production rows, using the same pooling pattern as
		/// the feature stage for each.
		/// </summary>
		private void SetupBuildingAndProductionUnlocks()
		{
			// Instaitate prefabs if needed
			if (_cachedBuildingUnlockItems == null)
			{
				_cachedBuildingUnlockItems = new List<ProgressionUIItem>();
			}

			int itemsSpawned = 0;
			int buildingCount = _unlockedBuildingData.Count;

			for (int i = 0; i < buildingCount; i++)
			{
				ProgressionUIItem item;

				if (itemsSpawned < _cachedBuildingUnlockItems.Count)
				{
					item = _cachedBuildingUnlockItems[itemsSpawned];
				}
				else
				{
					item = GameObject.Instantiate(_buildingUnlockItemPrefab);
					if (item != null)
					{
						item.SetParent(_buildingUnlockParent, false);
						_cachedBuildingUnlockItems.Add(item);
					}
				}

				if (item != null)
				{
					item.SetGameObjectActive(true);

					string unlockName;
					string unlockIconPath;
					GetUnlockData(_unlockedBuildingData[i], out unlockName, out unlockIconPath);

					int previosUnlockAmount;
					_levelData.GetUnlockAmount(_unlockedBuildingData[i].UnlockCategory, _unlockedBuildingData[i].UnlockId, out previosUnlockAmount, true);
					// If the amount GetUnlockAmount reports equals this unlock's UnlockAmount, the
					// label is _newBuildingFormat ("New" by default); otherwise, for an
					// UnlockAmount of 3 and the default format, it reads "x3".
					string buildingAmount = (previosUnlockAmount == _unlockedBuildingData[i].UnlockAmount) ? _newBuildingFormat : string.Format(_buildingAmountFormat, _unlockedBuildingData[i].UnlockAmount);
					item.SetInfo(unlockName, buildingAmount, unlockIconPath);
					++itemsSpawned;
				}
			}

			for (int i = itemsSpawned; i < _cachedBuildingUnlockItems.Count; ++i)
			{
				_cachedBuildingUnlockItems[i].SetGameObjectActive(false);
			}

			// The divider is tied to the building subgroup, so it is hidden along with it when
			// there are no building unlocks.
			_buildingSubgroup.SetGameObjectActive(buildingCount > 0);
			_dividerGroup.SetGameObjectActive(buildingCount > 0);

			// Instaitate prefabs if needed
			if (_cachedProductionUnlockItems == null)
			{
				_cachedProductionUnlockItems = new List<ProductionUnlockItem>();
			}

			// The variable now holds the building-level unlock count, which is what decides
			// production subgroup visibility below.
			buildingCount = _unlockedBuildingLevelData.Count;
			itemsSpawned = 0;

			for (int i = 0; i < buildingCount; ++i)
			{
				BuildingConfigData buildingData;
				List<ProductionConfigData> productionData;

				// A building level that yields no resolvable productions adds no rows and is
				// skipped.
				if (!GetUnlockedProductions(_unlockedBuildingLevelData[i], out buildingData, out productionData))
				{
					continue;
				}

				int productionCount = productionData.Count;
				// One building level can yield several rows, one per production, all sharing the
				// same buildingData.
				for (int j = 0; j < productionCount; ++j)
				{
					ProductionUnlockItem item;

					if (itemsSpawned < _cachedProductionUnlockItems.Count)
					{
						item = _cachedProductionUnlockItems[itemsSpawned];
					}
					else
					{
						item = GameObject.Instantiate(_productionUnlockItemPrefab);
						if (item != null)
						{
							item.SetParent(_productionUnlockParent, false);
							_cachedProductionUnlockItems.Add(item);
						}
					}

					if (item != null)
					{
						item.SetGameObjectActive(true);
						item.Setup(buildingData, productionData[j]);
						++itemsSpawned;
					}
				}
			}

			for (int i = itemsSpawned; i < _cachedProductionUnlockItems.Count; ++i)
			{
				_cachedProductionUnlockItems[i].SetGameObjectActive(false);
			}

			// Visibility follows the number of building-level unlocks, not the number of rows
			// actually shown.
			_productionSubgroup.SetGameObjectActive(buildingCount > 0);
		}

		/// <summary>
		/// Resolves a display name and icon path per category; both stay empty if a lookup returns
		/// null, so the row still shows with blank text.
		/// </summary>
		private void GetUnlockData(UnlockTuple unlockData, out string unlockName, out string unlockIconPath)
		{
			unlockName = string.Empty;
			unlockIconPath = string.Empty;

			switch ((UnlockCategoryIdentifier)unlockData.UnlockCategory)
			{
				case UnlockCategoryIdentifier.BUILDING:
				{
					BuildingConfigData building = _config.GetBuilding(unlockData.UnlockId);
					if (building == null)
					{
						break;
					}

					unlockName = building.Name;
					unlockIconPath = building.IconPath;
					break;
				}
				case UnlockCategoryIdentifier.BUILDING_LEVEL:
				{
					ProductionConfigData production = _config.GetProductionData(unlockData.UnlockId);
					if (production == null)
					{
						break;
					}

					ItemConfigData item = _config.GetItem(production.ProducedItem.Id);
					if (item == null)
					{
						break;
					}

					unlockName = item.Name;
					unlockIconPath = item.IconPath;
					break;
				}
				case UnlockCategoryIdentifier.NPC:
				{
					// For NPCs, the icon comes from the avatar lookup and the name from the NPC
					// config, so either can be missing on its own.
					AvatarTuple avatarData = _config.GetAvatarForCharacter((CharacterIdentifier)unlockData.UnlockId);
					if (avatarData != null)
					{
						unlockIconPath = avatarData.SmallAvatarIconPath;
					}
					
					NPCConfigData npc = _config.GetNPC((CharacterIdentifier)unlockData.UnlockId);
					if (npc == null)
					{
						break;
					}

					unlockName = npc.Name;
					break;
				}
				case UnlockCategoryIdentifier.AREA:
				{
					AreaConfigData area = _config.GetAreaData(unlockData.UnlockId);
					if (area == null)
					{
						break;
					}

					unlockName = area.Name;
					unlockIconPath = area.IconPath;
					break;
				}
				case UnlockCategoryIdentifier.FEATURE:
				{
					FeatureUnlockInfoTuple featureData = _config.GetFeatureUnlockData(unlockData.UnlockId);

					unlockName = featureData.FeatureName;
					unlockIconPath = featureData.IconPath;

					break;
				}
			}
		}

		/// <summary>
		/// Returns true only when the building, its level (SecondaryUnlockId) and at least one
		/// production all resolve; productionData is never null on return.
		/// </summary>
		private bool GetUnlockedProductions(UnlockTuple unlockData, out BuildingConfigData buildingData, out List<ProductionConfigData> productionData)
		{
			buildingData = _config.GetBuilding(unlockData.UnlockId);
			productionData = new List<ProductionConfigData>();

			if (buildingData == null)
			{
				return false;
			}

			BuildingLevelConfigData buildingLevelData = buildingData.GetLevel(unlockData.SecondaryUnlockId);

			if (buildingLevelData == null)
			{
				return false;
			}

			List<float> productions;

			if (!buildingLevelData.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out productions))
			{
				return false;
			}

			int productionCount = productions.Count;
			for (int i = 0; i < productionCount; ++i)
			{
				// PRODUCTION_TYPE stats are stored as floats and truncated to int production ids;
				// ids with no config are skipped.
				ProductionConfigData production = _config.GetProductionData((int)productions[i]);

				if (production != null)
				{
					productionData.Add(production);
				}
			}

			return productionData.Count > 0;
		}
	
		/// <summary>
		/// Grants each reward to the player's data, then shows it in a pooled row.
		/// </summary>
		private void SetupRewards()
		{
			// Instaitate prefabs if needed
			if (_cachedRewardItems == null)
			{
				_cachedRewardItems = new List<ProgressionUIItem>();
			}

			int itemsSpawned = 0;
			int rewardCount = _levelUpRewards.Count;

			for (int i = 0; i < rewardCount; i++)
			{
				// The grant happens before the display and regardless of whether the item config
				// resolves.
				_playerDataService.AddItem(_levelUpRewards[i].Id, _levelUpRewards[i].Value, true);

				ProgressionUIItem item;

				if (itemsSpawned < _cachedRewardItems.Count)
				{
					item = _cachedRewardItems[itemsSpawned];
				}
				else
				{
					item = GameObject.Instantiate(_rewardItemPrefab);
					if (item != null)
					{
						item.SetParent(_rewardItemParent, false);
						_cachedRewardItems.Add(item);
					}
				}

				if (item != null)
				{
					ItemConfigData itemData = _config.GetItem(_levelUpRewards[i].Id);

					if (itemData != null)
					{
						item.SetGameObjectActive(true);
						item.SetInfo(itemData.Name, string.Format(_rewardItemAmountFormat, _levelUpRewards[i].Value), itemData.IconPath);
					}

					// The counter advances even when item config is missing, so that row keeps
					// whatever active state and info it had.
					++itemsSpawned;
				}
			}

			for (int i = itemsSpawned; i < _cachedRewardItems.Count; ++i)
			{
				_cachedRewardItems[i].SetGameObjectActive(false);
			}
		}

		/// <summary>
		/// Exactly one group is visible at a time, chosen by the stage just dequeued.
		/// </summary>
		private void SetupGroups(LevelUpPanelStageIdentifier stage)
		{
			_featureGroup.SetGameObjectActive(stage == LevelUpPanelStageIdentifier.FEATURE);
			_buildingsAndProductionsGroup.SetGameObjectActive(stage == LevelUpPanelStageIdentifier.BUILDINGS_AND_PRODUCTIONS);
			_rewardGroup.SetGameObjectActive(stage == LevelUpPanelStageIdentifier.REWARDS);
		}

		/// <summary>
		/// Shows the next queued stage, or starts closing when none remain.
		/// </summary>
		private void Continue(bool triggerRestart)
		{
			if (_remainingStages.Count > 0)
			{
				LevelUpPanelStageIdentifier stage = _remainingStages.Dequeue();

				switch (stage)
				{
					case LevelUpPanelStageIdentifier.FEATURE:
						SetupFeatureUnlocks();
						break;
					case LevelUpPanelStageIdentifier.BUILDINGS_AND_PRODUCTIONS:
						SetupBuildingAndProductionUnlocks();
						break;
					case LevelUpPanelStageIdentifier.REWARDS:
						SetupRewards();
						break;
				}

				// Make sure the correct sub stage group is visible
				SetupGroups(stage);

				// If desired, trigger the UI animation that will swap contents
				if (triggerRestart)
				{
					// "Restart" replays the container animation around the content swap; only
					// button presses request it.
					AnimatorUtils.SetTrigger(_levelUpContainerAnimator, "Restart");
				}

				return;
			}

			// Handles panel removal. 
			if (_animationEventHandler != null)
			{
				// The handler is subscribed before "Visible" is cleared so the fade-out event
				// cannot fire unheard; without a handler the panel hides at once, skipping the
				// fade.
				_animationEventHandler.AnimationEventCalled += OnAnimationEventCalled;
				AnimatorUtils.SetBool(_levelUpContainerAnimator, "Visible", false);
			}
			else
			{
				HandleHide();
			}
		}

		private void OnAnimationEventCalled(AnimationEventIdentifier eventId)
		{
			if (eventId == AnimationEventIdentifier.LEVEL_UP_PANEL_FADE_OUT)
			{
				// Unsubscribing here keeps a later fade-out event from closing panels twice.
				_animationEventHandler.AnimationEventCalled -= OnAnimationEventCalled;
				HandleHide();
			}
		}

		private void HandleHide()
		{
			// Go through the navigation flow backwards until the current panel is no longer a Level Up
			if (_panelManager != null)
			{
				// Keeps stepping back while the current panel is a level-up, so stacked level-up
				// panels all close in one pass.
				while (_panelManager.CurrentPanelId == PanelViewIdentifier.LEVEL_UP)
				{
					_panelManager.ShowPreviousPanel();
				}
			}
		}

		/// <summary>
		/// Values give the order stages are handled in when queued by SetupDataLists.
		/// </summary>
		private enum LevelUpPanelStageIdentifier
		{
			FEATURE = 0,
			BUILDINGS_AND_PRODUCTIONS = 1,
			REWARDS = 2
		}
	}
}

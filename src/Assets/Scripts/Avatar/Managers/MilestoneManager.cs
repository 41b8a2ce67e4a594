using System.Collections.Generic;
using UnityEngine;
using DraroZo.Services.Client;
using DraroZo.Avatar.UI;
using DraroZo.Services.Shared;
namespace DraroZo.Avatar
{
	/// <summary>
	/// The milestone manager observes the player's actions to determine if any milestones have been reached
	/// </summary>
	public class MilestoneManager : AvatarMonoBehaviour
	{
		#region properties
		private Dictionary<int, List<MilestoneConfigData>> _constructBuildingMilestones;
		private Dictionary<int, List<MilestoneConfigData>> _upgradeBuildingMilestones;
		private Dictionary<int, MilestoneConfigData> _completeQuestMilestones;
		private List<MilestoneConfigData> _totalCompletedQuestsMilestones;
		private Dictionary<int, MilestoneConfigData> _areaUnlockMilestones;
		private Dictionary<int, MilestoneConfigData> _playerLevelUpMilestones;

		private Queue<MilestoneInfo> _rewardsToShow;
		private bool _showingReward;
		private MilestoneInfo _currentlyProcessedReward;
		private int _lastKnownPlayerLevel;
		#endregion
		#region mono
		void Update()
		{
			if (_showingReward) {
				return;
			}

			if (_currentlyProcessedReward != null)
			{
				_currentlyProcessedReward.Delay -= Time.deltaTime;
				if (_currentlyProcessedReward.Delay <= 0)
				{
					ShowReward();
				}
				return;
			}

			if (_rewardsToShow == null || _rewardsToShow.Count == 0)
			{
				return;
			}

			_currentlyProcessedReward = _rewardsToShow.Dequeue();
		}

		void OnDestroy()
		{
			BaseBuilding.BuildingConstructionComplete -= OnBuildingConstructionComplete;
			BaseBuilding.BuildingUpgradeComplete -= OnBuildingUpgradeComplete;
			PlayerDataService.QuestComplete -= OnQuestComplete;
			PlayerDataService.ExperienceGained -= OnExperienceGained;
			if (_levelInstanceService!=null)
			{
				_levelInstanceService.AreaUnlocked -= OnAreaUnlocked;
			}

			if (_config != null)
			{
				_config.ConfigurationUpdated -= OnConfigurationUpdated;
			}
		}
		#endregion
		#region functions
		public void Init()
		{
			if (_levelInstanceService == null || _playerDataService == null || _questManager == null || _config == null)
			{
				return;
			}
			_currentlyProcessedReward = null;
			_showingReward = false;

			OnDestroy(); // an earlier town's subscriptions, so that none is made twice
			BaseBuilding.BuildingConstructionComplete += OnBuildingConstructionComplete;
			BaseBuilding.BuildingUpgradeComplete += OnBuildingUpgradeComplete;
			PlayerDataService.QuestComplete += OnQuestComplete;
			PlayerDataService.ExperienceGained += OnExperienceGained;
			if (_levelInstanceService != null)
			{
				_levelInstanceService.AreaUnlocked += OnAreaUnlocked;
			}
			_config.ConfigurationUpdated += OnConfigurationUpdated;

			SetupTrackingLookups();
			SetupData();
		}

		#region setup
		private void SetupTrackingLookups()
		{
			_constructBuildingMilestones = new Dictionary<int, List<MilestoneConfigData>>();
			_upgradeBuildingMilestones = new Dictionary<int, List<MilestoneConfigData>>();
			_completeQuestMilestones = new Dictionary<int, MilestoneConfigData>();
			_totalCompletedQuestsMilestones = new List<MilestoneConfigData>();
			_areaUnlockMilestones = new Dictionary<int, MilestoneConfigData>();
			_playerLevelUpMilestones = new Dictionary<int, MilestoneConfigData>();

			_rewardsToShow = new Queue<MilestoneInfo>();
		}

		/// <summary>
		/// Sets up tracking data for milestones not yet completed
		/// </summary>
		private void SetupData()
		{
			_constructBuildingMilestones.Clear();
			_upgradeBuildingMilestones.Clear();
			_completeQuestMilestones.Clear();
			_totalCompletedQuestsMilestones.Clear();
			_areaUnlockMilestones.Clear();
			_playerLevelUpMilestones.Clear();
			_rewardsToShow.Clear();

			_lastKnownPlayerLevel = _playerDataService.PlayerLevel;

			List<MilestoneConfigData> milestones = _config.GetAllMilestones();
			int milestoneCount = milestones.Count;
			for (int i = 0; i < milestoneCount; i++)
			{
				MilestoneConfigData milestoneData = milestones[i];
				if (_playerDataService.IsMilestoneComplete(milestoneData.Id))
				{
					//already complete
					continue;
				}
				switch ((MilestoneTypeIdentifier)milestoneData.Type)
				{
					case MilestoneTypeIdentifier.CONSTRUCT_BUILDING:
						//Tracked Id is Building Id to listen for
						if (!_constructBuildingMilestones.ContainsKey(milestoneData.TrackedId))
						{
							_constructBuildingMilestones.Add(milestoneData.TrackedId, new List<MilestoneConfigData>());
						}
						_constructBuildingMilestones[milestoneData.TrackedId].Add(milestoneData);
						break;
					case MilestoneTypeIdentifier.UPGRADE_BUILDING:
						//Tracked Id is Building Id to listen for
						if (!_upgradeBuildingMilestones.ContainsKey(milestoneData.TrackedId))
						{
							_upgradeBuildingMilestones.Add(milestoneData.TrackedId, new List<MilestoneConfigData>());
						}
						_upgradeBuildingMilestones[milestoneData.TrackedId].Add(milestoneData);
						break;
					case MilestoneTypeIdentifier.COMPLETE_QUEST:
						//Tracked Id is Quest Id to listen for
						if (!_completeQuestMilestones.ContainsKey(milestoneData.TrackedId))
						{
							_completeQuestMilestones.Add(milestoneData.TrackedId, milestoneData);
						}
						break;
					case MilestoneTypeIdentifier.COMPLETE_QUEST_TOTAL:
						//Tracked Id is irrelevant here
						_totalCompletedQuestsMilestones.Add(milestoneData);
						break;
					case MilestoneTypeIdentifier.UNLOCK_AREA:
						//Tracked Id is area Id to listen for 
						if (!_areaUnlockMilestones.ContainsKey(milestoneData.TrackedId))
						{
							_areaUnlockMilestones.Add(milestoneData.TrackedId, milestoneData);
						}
						break;
					case MilestoneTypeIdentifier.HAPPINESS_SOURCE_COLLECTED:
						break;
					case MilestoneTypeIdentifier.PLAYER_LEVEL_UP:
						//Tracked ID is Player Level to listen for
						if (!_playerLevelUpMilestones.ContainsKey(milestoneData.TrackedId))
						{
							milestoneData.Hidden = true; //must always be hidden
							_playerLevelUpMilestones.Add(milestoneData.TrackedId, milestoneData);
						}
						break;
				}
			}
		}
		#endregion

		/// <summary>
		/// Check if the milestone has been completed and if so reward it
		/// </summary>
		/// <param name="milestoneData">milestone config data</param>
		/// <param name="currentValue">current tracked value</param>
		/// <returns>true if milestone completed</returns>
		private bool CheckForCompletion(MilestoneConfigData milestoneData, int currentValue)
		{
			if (currentValue >= milestoneData.RequiredValue)
			{
				HandleCompletion(milestoneData);
			}
			return currentValue >= milestoneData.RequiredValue;
		}

		private void HandleCompletion(MilestoneConfigData milestoneData)
		{
			if (!milestoneData.Hidden)
			{
				RewardBoxContentTuple rewardContent = _config.GetRewardBoxContents(milestoneData.RewardId);
				if (rewardContent==null)
				{
					Debug.LogWarning(string.Format("MilestoneManager -- No Reward found for non-hidden milestone with ID {0}", milestoneData.Id));
					return;
				}

				MilestoneInfo milestone = new MilestoneInfo();
				milestone.Id = milestoneData.Id;
				milestone.Delay = milestoneData.RewardDelay;
				milestone.RewardBoxId = milestoneData.RewardId;
				milestone.Contents = rewardContent;
				milestone.RewardText = milestoneData.RewardText;

				_rewardsToShow.Enqueue(milestone);
			}
			else
			{
				//hidden milestones complete immedietly without reward
				_playerDataService.CompleteMilestone(milestoneData.Id);
			}
		}

 		/// <summary>
 		/// Show the reward popup and then add the contents and complete the milestone
 		/// </summary>
		private void ShowReward()
		{
			_showingReward = true;

			if (_panelManager == null)
			{
				Debug.LogError("MilestoneManager -- Unable to access PanelManager");
				return;
			}
			//show the reward
			RewardScreenPanel panel = _panelManager.ShowPanel(PanelViewIdentifier.REWARD_SCREEN, true, true, true) as RewardScreenPanel;
			if (panel == null)
			{
				Debug.LogError("MilestoneManager -- Unable to access Reward Screen");
				return;
			}

			List<ItemTuple> contents = _currentlyProcessedReward.Contents.Contents;
			int count = contents.Count;
			for (int i = 0; i < count; i++)
			{
				_playerDataService.AddItem(contents[i].Id, contents[i].Value, true);
			}

			panel.ShowRewardBox(_currentlyProcessedReward.Contents, _currentlyProcessedReward.RewardText, ()=>
				{
					if (_events == null)
					{
						Debug.LogWarning("MilestoneManager -- Unable to Log Reward box received, no access to events");
					}
					else
					{
						_events.RecordRewardBoxReceived(_currentlyProcessedReward.RewardBoxId, "milestone");
					}

					_showingReward = false;
					_playerDataService.CompleteMilestone(_currentlyProcessedReward.Id);
					_currentlyProcessedReward = null;
					_panelManager.ShowPreviousPanel();
				});
		}
		#endregion
		#region events
		private void OnConfigurationUpdated()
		{
			SetupData();
		}

		private void OnBuildingConstructionComplete(BaseBuilding building)
		{
			if (_levelInstanceService.CurrentInstanceType != InstanceType.HOME)
			{
				//Game Mechanic (not Milestone) -- Buildings are only constructed at home, but can be upgraded at the Market
				return;
			}

			if (_constructBuildingMilestones.ContainsKey(building.BuildingId))
			{
				List<MilestoneConfigData> milestones = _constructBuildingMilestones[building.BuildingId];
				int milestonesCount = milestones.Count;
				for (int i = milestonesCount - 1; i >= 0; i--)
				{
					//constructing buildings will have this event called twice once when selected and once when finished
					//count excludes buildings that are under construction so it will always show the correct # of buildings finished/in progress
					if (CheckForCompletion(milestones[i], _levelInstanceService.GetBuildingCountWithBuildingNotInState(building.BuildingId, BuildingStateIdentifier.UNDER_CONSTRUCTION, false)))
					{
						milestones.RemoveAt(i);
					}
				}
			}
		}

		private void OnBuildingUpgradeComplete(BaseBuilding building)
		{
			if (_levelInstanceService.CurrentInstanceType != InstanceType.HOME)
			{
				//Game Mechanic (not Milestone) -- Buildings are only constructed at home, but can be upgraded at the Market
				return;
			}

			if (_upgradeBuildingMilestones.ContainsKey(building.BuildingId))
			{
				List<MilestoneConfigData> milestones = _upgradeBuildingMilestones[building.BuildingId];
				int milestonesCount = milestones.Count;
				int buildingLevel = building.StateData.Level;
				for (int i = milestonesCount - 1; i >= 0; i--)
				{
					if (CheckForCompletion(milestones[i], buildingLevel))
					{
						milestones.RemoveAt(i);
					}
				}
			}
		}

		private void OnQuestComplete(int questId, int totalQuestsComplete)
		{
			//Completing a particular quest
			MilestoneConfigData milestoneData;
			if (_completeQuestMilestones.ContainsKey(questId))
			{
				milestoneData = _completeQuestMilestones[questId];
				_completeQuestMilestones.Remove(questId);
				HandleCompletion(milestoneData);
			}

			//Total number of quests completed
			int milestoneCount = _totalCompletedQuestsMilestones.Count;
			for (int i = milestoneCount - 1; i >= 0; i--)
			{
				milestoneData = _totalCompletedQuestsMilestones[i];
				if (CheckForCompletion(milestoneData, totalQuestsComplete))
				{
					_totalCompletedQuestsMilestones.RemoveAt(i);
				}
			}
		}

		private void OnAreaUnlocked(int areaId)
		{
			if (_levelInstanceService == null)
			{
				Debug.LogError("MilestoneManager -- Unable to access LIS");
				return;
			}

			if (_levelInstanceService.CurrentInstanceType != InstanceType.HOME)
			{
				return;
			}

			if (_areaUnlockMilestones.ContainsKey(areaId))
			{
				MilestoneConfigData milestone = _areaUnlockMilestones[areaId];
				_areaUnlockMilestones.Remove(areaId);
				HandleCompletion(milestone);
			}
		}

		private void OnExperienceGained(int previousXp, int currentXp, int previousLevel, int currentLevel)
		{
			if (currentLevel>_lastKnownPlayerLevel)
			{
				MilestoneConfigData milestone;
				for (int i = _lastKnownPlayerLevel+1; i <= currentLevel; i++)
				{
					if (_playerLevelUpMilestones.TryGetValue(i, out milestone))
					{
						HandleCompletion(milestone);
						_playerLevelUpMilestones.Remove(i);
					}
				}
				_lastKnownPlayerLevel = currentLevel;
			}
		}
		#endregion
		#region private classes
		/// <summary>
		/// Storage for info for a milestone reward to be shown
		/// </summary>
		private class MilestoneInfo
		{
			public int Id;
			public float Delay;
			public int RewardBoxId;
			public RewardBoxContentTuple Contents;
			public string RewardText;
		}
		#endregion
	}
}

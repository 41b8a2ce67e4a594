/*
 * Keeps one activity feed entry per owner ID, built from building state changes and ongoing
 * quests, and announces additions, updates and removals through static events. Init must run
 * first, because it creates the dictionaries that Update and every handler use and subscribes
 * those handlers. Building states arrive through BuildingStateChanged or the scan on scene load,
 * and each is stored as an interpolator. Each frame, Update advances the interpolators. Outside
 * the home instance, a finished timed state is turned into its completed counterpart, which goes
 * back through the same handler. Quest events fill a giver-keyed lookup next to the feed, and new
 * entries may queue internal notifications that Update sends at most one per frame.
 */
using System.Collections.Generic;
using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using UnityEngine;

namespace DraroZo.Avatar {
    public class ActivityFeedManager : AvatarMonoBehaviour {
        public delegate void ActivityFeedDataEventHandler(ActivityFeedData data);

        /// <summary>
        /// Raised with the newly stored entry, but only when no entry existed for its owner ID.
        /// </summary>
        public static event ActivityFeedDataEventHandler ActivityFeedItemAdded;
        /// <summary>
        /// Raised with the entry already stored, not the incoming one, when an add arrives for an
        /// owner ID that is present.
        /// </summary>
        public static event ActivityFeedDataEventHandler ActivityFeedItemUpdated;
        /// <summary>
        /// Raised after the entry has left the dictionary, so a handler that looks the entry up by
        /// owner ID will not find it.
        /// </summary>
        public static event ActivityFeedDataEventHandler ActivityFeedItemRemoved;

        /// <summary>
        /// Exposes the live dictionary, which is null until Init runs. Changes made through it
        /// raise none of the add, update or remove events.
        /// </summary>
        public Dictionary<long, ActivityFeedData> ActivityFeedData => _activityFeedItems;

        /// <summary>
        /// Building unique ID whose allowed states are filed as COMMON_AREA_BONFIRE_STATE instead
        /// of BUILDING_STATE.
        /// </summary>
        private const long FeedBoardUniqueId = 100L;

        /// <summary>
        /// Only new entries of these types queue an internal notification. Entries of every type
        /// still reach the feed and raise its events.
        /// </summary>
        private static readonly List<ActivityFeedDataTypeIdentifier>
            _allowedTypesForNotifications = new List<ActivityFeedDataTypeIdentifier>() {
                ActivityFeedDataTypeIdentifier.QUEST_STATUS,
                ActivityFeedDataTypeIdentifier.COMMON_AREA_QUEST_STATUS
            };

        /// <summary>
        /// A state in this set makes OnBuildingStateChanged return before touching anything, so the
        /// interpolator and feed entry from the previous state stay in place.
        /// </summary>
        private readonly HashSet<BuildingStateIdentifier> _ignoredActivityFeedBuildingStates =
            new HashSet<BuildingStateIdentifier>() {
                BuildingStateIdentifier.COLLECTABLES_AVAILABLE
            };

        /// <summary>
        /// A state that is neither ignored nor listed here still replaces the building's
        /// interpolator, but it removes the building's feed entry.
        /// </summary>
        private readonly HashSet<BuildingStateIdentifier> _allowedActivityFeedBuildingStates =
            new HashSet<BuildingStateIdentifier>() {
                BuildingStateIdentifier.OPERATING,
                BuildingStateIdentifier.UNDER_CONSTRUCTION,
                BuildingStateIdentifier.UPGRADING,
                BuildingStateIdentifier.PRODUCTION_COMPLETED,
                BuildingStateIdentifier.CONSTRUCTION_COMPLETE,
                BuildingStateIdentifier.UPGRADE_COMPLETE
            };

        /// <summary>
        /// Maps a timed state to the state reported when its interpolator finishes. For example, an
        /// UPGRADING building whose timer runs out is reported as UPGRADE_COMPLETE. The completed
        /// states are not keys here, so they never map again.
        /// </summary>
        private readonly Dictionary<BuildingStateIdentifier, BuildingStateIdentifier> _interpolatedBuildingStates =
            new Dictionary<BuildingStateIdentifier, BuildingStateIdentifier>() {
                {BuildingStateIdentifier.OPERATING, BuildingStateIdentifier.PRODUCTION_COMPLETED},
                {BuildingStateIdentifier.UNDER_CONSTRUCTION, BuildingStateIdentifier.CONSTRUCTION_COMPLETE},
                {BuildingStateIdentifier.UPGRADING, BuildingStateIdentifier.UPGRADE_COMPLETE}
            };

        /// <summary>
        /// Quests keyed by giver ID, which is also the owner ID of their feed entries, so a feed
        /// item can be traced back to its quest.
        /// </summary>
        private Dictionary<long, Quest> _questActivityFeedIdLookup;
        private Dictionary<long, ActivityFeedData> _activityFeedItems = null;
        /// <summary>
        /// One interpolator per building unique ID. A new state always replaces the old
        /// interpolator instead of modifying it.
        /// </summary>
        private Dictionary<long, BuildingStateInterpolator> _buildingStates;
        /// <summary>
        /// Scratch list that is filled and cleared within one UpdateBuildingStateInterpolators
        /// call. It keeps OnBuildingStateChanged, which writes into _buildingStates, from running
        /// while that dictionary is being enumerated, because changing a Dictionary during foreach
        /// throws.
        /// </summary>
        private List<BuildingStateInterpolator> _dirtyBuildingStates;

        /// <summary>
        /// Holds one entry from SetSceneChangeTrigger until the next UseSceneChangeTrigger. A
        /// second set before use overwrites the first.
        /// </summary>
        private ActivityFeedData _lastSceneChangeTrigger = null;

        /// <summary>
        /// Number of internal notifications still to send. Each qualifying new entry adds one and
        /// Update sends one per frame, so three items added in one frame produce notifications over
        /// the next three frames.
        /// </summary>
        private int _internalNotificationQueueCount = 0;

        private void Update() {
            UpdateBuildingStateInterpolators();

            // If either service is missing, the count is kept rather than dropped, so queued
            // notifications go out once both services are present.
            if (_internalNotificationQueueCount > 0 &&
                _notificationService != null && _playerDataService != null) {
                _notificationService.SendInternalNotification(_playerDataService.LanroraTag,
                    NotificationContentIdentifier.ACTIVITY_FEED_ITEM_ADDED);
                _internalNotificationQueueCount--;
            }
        }

        private void OnDestroy() {
            UnregisterEventListeners();
        }

        public void Init() {
            _activityFeedItems = new Dictionary<long, ActivityFeedData>();
            _buildingStates = new Dictionary<long, BuildingStateInterpolator>();
            _dirtyBuildingStates = new List<BuildingStateInterpolator>();
            _questActivityFeedIdLookup = new Dictionary<long, Quest>();
            RegisterEventListeners();
        }

        public void AddActivityFeedItem(long ownerId, int typeId) {
            AddActivityFeedItem(new ActivityFeedData(ownerId, (ActivityFeedDataTypeIdentifier) typeId));
        }

        /// <summary>
        /// When the owner ID is already present, the stored entry keeps its first data, including
        /// its type. The incoming data is discarded and only the update event fires.
        /// </summary>
        private void AddActivityFeedItem(ActivityFeedData data) {
            ActivityFeedData currentFeedData;

            // See if we already have an activity feed item with the same owner ID
            if (_activityFeedItems.TryGetValue(data.OwnerId, out currentFeedData)) {
                // If we already have an active ticker for the same event, notify that it was updated
                if (ActivityFeedItemUpdated != null) {
                    ActivityFeedItemUpdated(currentFeedData);
                }
            }
            else {
                // If not, create a new one
                _activityFeedItems[data.OwnerId] = data;

                // Add to the internal notification queue count conditionally
                if (_panelManager != null && _panelManager.CurrentPanelId != PanelViewIdentifier.ACTIVITY_FEED &&
                    IsTypeAllowedForNotifications(data.Type)) {
                    // No notification is queued while the activity feed panel is current or when
                    // there is no panel manager.
                    _internalNotificationQueueCount++;
                }

                if (ActivityFeedItemAdded != null) {
                    ActivityFeedItemAdded(data);
                }
            }
        }

        private bool IsTypeAllowedForNotifications(ActivityFeedDataTypeIdentifier type) {
            return _allowedTypesForNotifications == null || _allowedTypesForNotifications.Contains(type);
        }

        public void RemoveActivityFeedItem(long ownerId) {
            ActivityFeedData currentFeedData;

            // Removing an unknown owner ID does nothing and raises no event.
            if (!_activityFeedItems.TryGetValue(ownerId, out currentFeedData)) {
                return;
            }

            _activityFeedItems.Remove(ownerId);

            if (ActivityFeedItemRemoved != null) {
                ActivityFeedItemRemoved(currentFeedData);
            }
        }

        public void SetSceneChangeTrigger(ActivityFeedData data) {
            _lastSceneChangeTrigger = data;
        }

        /// <summary>
        /// Returns the stored trigger and clears it, so a second call returns null until a new
        /// trigger is set.
        /// </summary>
        public ActivityFeedData UseSceneChangeTrigger() {
            ActivityFeedData data = _lastSceneChangeTrigger;
            _lastSceneChangeTrigger = null;

            return data;
        }

        // Preload buildings that are already in the world on load
        private void CacheBuildingStates() {
            // Runs on every scene load. Each building with state data goes through the live state
            // handler, so its interpolator is rebuilt and its feed entry is added or removed as
            // for a real change.
            var buildings = BaseBuilding.AllBuildings;
            for (int i = 0; i < buildings.Count; i++) {
                if (buildings[i] == null || buildings[i].StateData == null) {
                    continue;
                }

                OnBuildingStateChanged(buildings[i].StateData.UniqueId, buildings[i].StateData.CurrentState,
                    buildings[i].StateDuration, buildings[i].TimeElapsed);
            }
        }

        private void UpdateBuildingStateInterpolators() {
            foreach (var stateInterpolator in _buildingStates.Values) {
                // An interpolator is collected only when UpdateState returns true this frame.
                if (!stateInterpolator.UpdateState()) {
                    continue;
                }

                _dirtyBuildingStates.Add(stateInterpolator);
            }

            for (int i = 0; i < _dirtyBuildingStates.Count; i++) {
                var building = _dirtyBuildingStates[i];

                // Automatically add an entry if an interpolated state has occurred
                if (_levelInstanceService != null &&
                    _levelInstanceService.CurrentInstanceType != InstanceType.HOME &&
                    _interpolatedBuildingStates.TryGetValue(building.StateId, out BuildingStateIdentifier parsedState)) {
                    // Passes zero elapsed time, so the new interpolator's start time is the
                    // current UTC time.
                    OnBuildingStateChanged(building.BuildingUniqueId, parsedState, -1f, System.TimeSpan.Zero);
                }
            }

            _dirtyBuildingStates.Clear();
        }

        public BuildingStateInterpolator GetBuildingStateInterpolator(long uniqueId) {
            // Returns null and logs an error for an ID that was never reported, or that has only
            // ever reported ignored states.
            if (!_buildingStates.TryGetValue(uniqueId, out BuildingStateInterpolator buildingStateInterpolator)) {
                Debug.LogErrorFormat("Attempting to retrieve a building state interpolator for an invalid UID {0}",
                    uniqueId);
                return null;
            }

            return buildingStateInterpolator;
        }

        private void UpdateTradeQuests(List<Quest> quests) {
            if (quests == null) {
                return;
            }

            // Skips null quests and adds each remaining one as if it had just arrived.
            for (int i = 0; i < quests.Count; i++) {
                if (quests[i] == null) {
                    continue;
                }

                OnOngoingQuestAdded(quests[i]);
            }
        }

        /// <summary>
        /// The key is the quest giver ID, as stored by OnOngoingQuestAdded.
        /// </summary>
        public Quest GetFeedQuestWithUniqueId(long giverId) {
            if (!_questActivityFeedIdLookup.TryGetValue(giverId, out Quest quest)) {
                Debug.LogErrorFormat("Could not find Activity Feed quest with UID {0}", giverId);
                return null;
            }

            return quest;
        }

        /// <summary>
        /// Subscribes to static events, so the handlers stay attached until OnDestroy removes them.
        /// The feed service handler is attached only if the service exists when Init runs.
        /// </summary>
        private void RegisterEventListeners() {
            SceneControlService.SceneLoaded += OnSceneLoaded;

            BaseBuilding.BuildingStateChanged += OnBuildingStateChanged;
            LevelInstanceService.BuildingRemoved += OnBuildingRemoved;

            PlayerDataService.OngoingQuestAdded += OnOngoingQuestAdded;
            PlayerDataService.OngoingQuestRemoved += OnOngoingQuestRemoved;
            PlayerDataService.OngoingQuestsReceived += OnOngoingQuestsReceived;

            if (_feedService != null) {
                _feedService.FeedMessageReceived += OnFeedMessageReceived;
            }
        }

        private void UnregisterEventListeners() {
            SceneControlService.SceneLoaded -= OnSceneLoaded;

            BaseBuilding.BuildingStateChanged -= OnBuildingStateChanged;
            LevelInstanceService.BuildingRemoved -= OnBuildingRemoved;

            PlayerDataService.OngoingQuestAdded -= OnOngoingQuestAdded;
            PlayerDataService.OngoingQuestRemoved -= OnOngoingQuestRemoved;
            PlayerDataService.OngoingQuestsReceived -= OnOngoingQuestsReceived;

            if (_feedService != null) {
                _feedService.FeedMessageReceived -= OnFeedMessageReceived;
            }
        }

        private void OnSceneLoaded(string sceneName) {
            CacheBuildingStates();
        }

        private void OnBuildingStateChanged(long uniqueId, BuildingStateIdentifier newState, float stateDuration,
            System.TimeSpan timeElapsed) {
            if (_ignoredActivityFeedBuildingStates.Contains(newState)) {
                return;
            }

            // Update building state interpolator
            _buildingStates[uniqueId] =
                new BuildingStateInterpolator(uniqueId, newState, System.DateTime.UtcNow.Subtract(timeElapsed),
                    stateDuration);

            // An allowed state adds an entry only when the building has none. A later allowed
            // state for the same building fires the update event with the stored entry, so the
            // entry's type does not change.
            if (_allowedActivityFeedBuildingStates.Contains(newState)) {
                int typeId =
                    uniqueId == FeedBoardUniqueId ? (int)
                        ActivityFeedDataTypeIdentifier.COMMON_AREA_BONFIRE_STATE : (int)
                        ActivityFeedDataTypeIdentifier.BUILDING_STATE;

                AddActivityFeedItem(uniqueId, typeId);
            }
            else {
                RemoveActivityFeedItem(uniqueId);
            }
        }

        private void OnBuildingRemoved(long uniqueId) {
            RemoveActivityFeedItem(uniqueId);
        }

        private void OnOngoingQuestAdded(Quest quest) {
            // A repeated giver overwrites the lookup entry, while the feed keeps its original
            // entry and fires an update.
            _questActivityFeedIdLookup[(long) quest.Giver] = quest;

            if (QuestManager.IsCommonTownQuest(quest)) {
                AddActivityFeedItem(quest.Giver, (int) ActivityFeedDataTypeIdentifier.COMMON_AREA_QUEST_STATUS);
            }
            else {
                AddActivityFeedItem(quest.Giver, (int) ActivityFeedDataTypeIdentifier.QUEST_STATUS);
            }
        }

        private void OnOngoingQuestRemoved(Quest quest) {
            _questActivityFeedIdLookup.Remove((long) quest.Giver);
            RemoveActivityFeedItem(quest.Giver);
        }

        private void OnOngoingQuestsReceived(List<Quest> quests) {
            // Copies the values first, because OnOngoingQuestRemoved removes from the lookup being
            // read.
            var prevLookup = new List<Quest>(_questActivityFeedIdLookup.Values);
            // Every previous quest is removed, with its removal event, before the new list is
            // added. A quest present in both lists is therefore removed and then added again.
            foreach (var prevQuest in prevLookup) {
                OnOngoingQuestRemoved(prevQuest);
            }

            for (int i = 0; i < quests.Count; i++) {
                OnOngoingQuestAdded(quests[i]);
            }
        }

        /// <summary>
        /// Feed service messages skip the feed dictionary and are only shown as a toast.
        /// </summary>
        private void OnFeedMessageReceived(string message) {
            if (_panelManager != null) {
                _panelManager.ShowToast(message);
            }
        }
    }
}

/*
 * Shows the activity feed as UI items, one per ActivityFeedData, sorted into category containers
 * and recycled through a pool kept per feed type. Start builds lookups from the inspector arrays,
 * replays the feed data the manager already holds, then subscribes to add, remove and update
 * events that keep the visible items in step. A click is routed by the current instance type: at
 * home or in the common area it either interacts with a scene object or opens the quest panel with
 * a travel button, and in any other instance it records a scene change trigger and travels.
 * Inventory changes refresh every live item, and unlocking the portal area reveals the explore
 * tab.
 */
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class ActivityFeedPanel : BasePanel
    {
        /// <summary>
        /// Inspector entry that ties one feed type to the prefab it is drawn with and to a category
        /// container. CommonAreaCategory replaces Category only for items added while the current
        /// instance is COMMON.
        /// </summary>
        [Serializable]
        public class ActivityFeedItemView
        {
            public ActivityFeedDataTypeIdentifier Type;
            public ActivityFeedDataCategoryIdentifier Category;
            public ActivityFeedDataCategoryIdentifier CommonAreaCategory;
            public BaseActivityFeedItem Prefab;
        }

        /// <summary>
        /// Inspector entry naming the transform that holds the items of one category.
        /// </summary>
        [Serializable]
        public class ActivityFeedCategoryParent
        {
            public ActivityFeedDataCategoryIdentifier CategoryId;
            public Transform ItemParent;
        }

        public delegate void ActivityFeedItemEventHandler(ActivityFeedData data);
        /// <summary>
        /// Declared here but not raised anywhere in this class; clicks are handled through
        /// OnItemButtonClicked.
        /// </summary>
        public event ActivityFeedItemEventHandler ActivityFeedItemClicked;

        /// <summary>
        /// Area id checked at Start and in OnAreaUnlocked to decide whether the explore tab toggle
        /// is shown.
        /// </summary>
        private const int PORTAL_AREA_ID = 3;

        [SerializeField]
        private ActivityFeedItemView[] _itemViews;

        [SerializeField]
        private ActivityFeedCategoryParent[] _categoryParents;

        [SerializeField]
        private ScrollRect _scrollRect;
        [SerializeField]
        private TabContainer _tabContainer;

        [SerializeField]
        private Toggle _exploreTabToggle;
        private bool _portalAreaUnlocked;
        private IPlayer _player;

        /// <summary>
        /// Built in Start from _itemViews. A feed type listed twice keeps only its last entry,
        /// because the indexer overwrites.
        /// </summary>
        private Dictionary<ActivityFeedDataTypeIdentifier, ActivityFeedItemView> _itemViewLookup;
        private Dictionary<ActivityFeedDataCategoryIdentifier, ActivityFeedCategoryParent> _dataCategoryLookup;
        /// <summary>
        /// Live items keyed by their data, so finding an item depends on ActivityFeedData's
        /// equality and hashing. An entry is removed only when its item goes back to the pool.
        /// </summary>
        private Dictionary<ActivityFeedData, BaseActivityFeedItem> _feedItemLookup;

        /// <summary>
        /// Pool of hidden items per feed type, filled by OnActivityFeedItemRemoved and drained by
        /// GetActivityFeedItem.
        /// </summary>
        private MultiDictionary<ActivityFeedDataTypeIdentifier, BaseActivityFeedItem> _cachedFeedItemLookup;

        private void Start()
        {
            // Every dictionary has to exist before CacheItemsFromData, because each replayed datum
            // passes through OnActivityFeedItemAdded, which reads all of them.
            _feedItemLookup = new Dictionary<ActivityFeedData, BaseActivityFeedItem>();

            _itemViewLookup = new Dictionary<ActivityFeedDataTypeIdentifier, ActivityFeedItemView>();
            for (int i = 0; i < _itemViews.Length; i++)
            {
                _itemViewLookup[_itemViews[i].Type] = _itemViews[i];
            }
            _dataCategoryLookup = new Dictionary<ActivityFeedDataCategoryIdentifier, ActivityFeedCategoryParent>();
            for (int i = 0; i < _categoryParents.Length; i++)
            {
                _dataCategoryLookup[_categoryParents[i].CategoryId] = _categoryParents[i];
            }

            _cachedFeedItemLookup = new MultiDictionary<ActivityFeedDataTypeIdentifier, BaseActivityFeedItem>();

            // Without a level instance service the toggle keeps its scene state, and
            // _portalAreaUnlocked stays false.
            if (_levelInstanceService != null)
            {
                _portalAreaUnlocked = _levelInstanceService.IsAreaUnlocked( PORTAL_AREA_ID, false );
                _exploreTabToggle.SetGameObjectActive(_portalAreaUnlocked);
            }

            // Replays existing data before subscribing. Should an added event later arrive for a
            // datum that is already shown, OnActivityFeedItemAdded turns it into an update, so
            // nothing is shown twice.
            CacheItemsFromData();

            RegisterEventListeners();
        }

        private void OnDestroy()
        {
            UnregisterEventListeners();
        }

        /// <summary>
        /// Opening the panel clears the internal notifications raised for newly added feed items.
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            if (_notificationService != null)
            {
                _notificationService.RemoveNotifications(NotificationCategory.INTERNAL, NotificationContentIdentifier.ACTIVITY_FEED_ITEM_ADDED);
            }
        }

        private void CacheItemsFromData()
        {
            if (_activityFeedManager == null)
            {
                Debug.LogError("ActivityFeedPanel -- Activity Feed Manager is null when attempting to cache items.");
                return;
            }

            // Each stored datum goes through the same path as a live add, so it gets the same
            // category, ordering and pooling. Each one is inserted at sibling index 0, so the last
            // value enumerated ends up on top.
            foreach (ActivityFeedData value in _activityFeedManager.ActivityFeedData.Values)
            {
                OnActivityFeedItemAdded(value);
            }
        }

        /// <summary>
        /// Click callback passed to every item in Setup. It needs all five services, because the
        /// handlers below call them without checking again, then picks a handler from the current
        /// instance type; any type other than HOME or COMMON counts as visiting.
        /// </summary>
        private void OnItemButtonClicked(BaseActivityFeedItem uiElement)
        {
            if (_playerDataService == null
                || _npcManager == null
                || _levelInstanceService == null
                || _activityFeedManager == null
                || _inputController == null)
            {
                Debug.LogErrorFormat("ActivityFeedPanel -- Could not handle quest AFeed item: PDS null {0}, NPCManager null {1}, LIS null {2}, AFM null {3}, InputController null {4}",
                    _playerDataService == null, _npcManager == null, _levelInstanceService == null, _activityFeedManager == null, _inputController == null);
                return;
            }

            switch (_levelInstanceService.CurrentInstanceType)
            {
                case InstanceType.HOME:
                    HandleOwnTownFeedInput(uiElement);
                    break;
                case InstanceType.COMMON:
                    HandleCommonAreaFeedInput(uiElement);
                    break;
                default:
                    HandleVisitingFeedInput(uiElement);
                    break;
            }
        }

        /// <summary>
        /// In the home instance, home-side entries act in place and common-area entries lead to the
        /// common area.
        /// </summary>
        private void HandleOwnTownFeedInput(BaseActivityFeedItem uiElement)
        {
            switch (uiElement.ItemData.Type)
            {
                case ActivityFeedDataTypeIdentifier.BUILDING_STATE:
                    // Treats the item's OwnerId as a building's unique id and hands that building
                    // to the input controller.
                    _inputController.HandleInteraction(BaseBuilding.GetBuildingWithUniqueId(uiElement.ItemData.OwnerId));
                    break;

                case ActivityFeedDataTypeIdentifier.QUEST_STATUS:
                    if (_npcManager == null || _inputController == null)
                    {
                        break;
                    }

                    Quest questToShow = _activityFeedManager.GetFeedQuestWithUniqueId(uiElement.ItemData.OwnerId);
                    if (questToShow == null)
                    {
                        break;
                    }

                    IInteractable interactable;
                    // Quests from the quest giver building open that building. Other quests open
                    // the NPC whose character id is the quest's Giver value.
                    if (QuestManager.IsQuestFromQuestGiverBuilding(questToShow))
                    {
                        interactable = BaseBuilding.GetFirstBuildingOfType<QuestGiverBuilding>(BuildingIdentifier.QUEST_GIVER_BUILDING);
                    }
                    else
                    {
                        interactable = _npcManager.GetNPC((CharacterIdentifier)questToShow.Giver);
                    }
                    _inputController.HandleInteraction(interactable);
                    break;

                // A common-area quest cannot be done from home, so the quest panel is shown with a
                // travel button in its place.
                case ActivityFeedDataTypeIdentifier.COMMON_AREA_QUEST_STATUS:
                    Quest quest = _activityFeedManager.GetFeedQuestWithUniqueId(uiElement.ItemData.OwnerId);
                    if (quest == null)
                    {
                        break;
                    }

                    QuestPanel questPanel = (QuestPanel)_panelManager.ShowPanel(PanelViewIdentifier.QUESTS);

                    // Keeps each required item id but replaces the amount with the player's
                    // current count, which is passed beside the quest's own RequiredItems. For
                    // example, a need of three of item 5 while holding one gives the entry {Id 5,
                    // Value 1}.
                    List<ItemTuple> requiredItems = new List<ItemTuple>();
                    foreach (ItemTuple itemTuple in quest.RequiredItems)
                    {
                        requiredItems.Add(new ItemTuple() { Id = itemTuple.Id, Value = _playerDataService.GetItemCount(itemTuple.Id) });
                    }
                    // A null or empty reward list falls back to a single coin entry worth
                    // GoldReward; otherwise the quest's own list is passed on unchanged.
                    List<ItemTuple> rewardItems = quest.RewardItems == null || quest.RewardItems.Count == 0
                            ? new List<ItemTuple>() { new ItemTuple() { Id = (int)ItemIdentifier.COINS, Value = quest.GoldReward } }
                            : quest.RewardItems;

                    questPanel.SetupQuestInfo((CharacterIdentifier)quest.Giver, quest.RequiredItems, requiredItems, rewardItems, quest.ExpReward, "Can you come to the Common Area and help me out?", true, false);
                    questPanel.ActivateTravelButtonWithCallback(_levelInstanceService.ChangeToCommonArea);
                    break;

                case ActivityFeedDataTypeIdentifier.COMMON_AREA_BONFIRE_STATE:
                case ActivityFeedDataTypeIdentifier.COMMON_AREA_STALL_STATE:
                    // Records the item before travelling, so the change of scene can be linked
                    // back to this entry.
                    _activityFeedManager.SetSceneChangeTrigger(uiElement.ItemData);
                    _levelInstanceService.ChangeToCommonArea();
                    break;

                default:
                    Debug.LogErrorFormat("ActivityFeedPanel -- Unhandled ActivityFeedDataType {0}", uiElement.ItemData.Type);
                    break;
            }
        }

        /// <summary>
        /// Mirror of the home handler: common-area entries act in place, and home quests open the
        /// quest panel with a button back home.
        /// </summary>
        private void HandleCommonAreaFeedInput(BaseActivityFeedItem uiElement)
        {
            switch (uiElement.ItemData.Type)
            {
                case ActivityFeedDataTypeIdentifier.COMMON_AREA_QUEST_STATUS:
                    if (_npcManager == null || _inputController == null)
                    {
                        break;
                    }

                    Quest questToShow = _activityFeedManager.GetFeedQuestWithUniqueId(uiElement.ItemData.OwnerId);
                    if (questToShow == null)
                    {
                        break;
                    }

                    // Unlike the home handler, a common-area quest always opens its giver NPC;
                    // there is no building case.
                    NPC npc = _npcManager.GetNPC((CharacterIdentifier)questToShow.Giver);
                    _inputController.HandleInteraction(npc);
                    break;

                case ActivityFeedDataTypeIdentifier.QUEST_STATUS:
                    Quest quest = _activityFeedManager.GetFeedQuestWithUniqueId(uiElement.ItemData.OwnerId);
                    if (quest == null)
                    {
                        break;
                    }

                    QuestPanel questPanel = (QuestPanel)_panelManager.ShowPanel(PanelViewIdentifier.QUESTS);

                    List<ItemTuple> requiredItems = new List<ItemTuple>();
                    foreach (ItemTuple itemTuple in quest.RequiredItems)
                    {
                        requiredItems.Add(new ItemTuple() { Id = itemTuple.Id, Value = _playerDataService.GetItemCount(itemTuple.Id) });
                    }
                    List<ItemTuple> rewardItems = quest.RewardItems == null || quest.RewardItems.Count == 0
                            ? new List<ItemTuple>() { new ItemTuple() { Id = (int)ItemIdentifier.COINS, Value = quest.GoldReward } }
                            : quest.RewardItems;

                    questPanel.SetupQuestInfo((CharacterIdentifier)quest.Giver, quest.RequiredItems, requiredItems, rewardItems, quest.ExpReward, "Can you come back Home and help me out?", true, false);
                    questPanel.ActivateTravelButtonWithCallback(_levelInstanceService.ChangeToHomeInstance);
                    break;

                case ActivityFeedDataTypeIdentifier.COMMON_AREA_BONFIRE_STATE:
                    // Interacts with the first BonFire FindObjectOfType returns in the loaded
                    // scene; the same lookup finds the stall below.
                    BonFire bonfire = FindObjectOfType<BonFire>();
                    _inputController.HandleInteraction(bonfire);
                    break;

                case ActivityFeedDataTypeIdentifier.COMMON_AREA_STALL_STATE:
                    DailyOfferBuilding stall = FindObjectOfType<DailyOfferBuilding>();
                    _inputController.HandleInteraction(stall);
                    break;

                // Any other type belongs to the home instance, so its trigger is recorded and the
                // player is sent home.
                default:
                    _activityFeedManager.SetSceneChangeTrigger(uiElement.ItemData);
                    _levelInstanceService.ChangeToHomeInstance();
                    break;
            }
        }

        /// <summary>
        /// When visiting another instance nothing can be handled in place. The trigger is recorded
        /// for every type, then common-area types travel to the common area and all others travel
        /// home.
        /// </summary>
        private void HandleVisitingFeedInput(BaseActivityFeedItem uiElement)
        {
            _activityFeedManager.SetSceneChangeTrigger(uiElement.ItemData);
            switch (uiElement.ItemData.Type)
            {
                case ActivityFeedDataTypeIdentifier.COMMON_AREA_BONFIRE_STATE:
                case ActivityFeedDataTypeIdentifier.COMMON_AREA_STALL_STATE:
                case ActivityFeedDataTypeIdentifier.COMMON_AREA_QUEST_STATUS:
                    _levelInstanceService.ChangeToCommonArea();
                    break;

                default:
                    _levelInstanceService.ChangeToHomeInstance();
                    break;
            }
        }

        /// <summary>
        /// Returns a pooled item of the view's type if one exists, taking the one added last, and
        /// otherwise instantiates the view's prefab. Pooled items keep their old parent and stay
        /// inactive until the caller reparents and activates them.
        /// </summary>
        private BaseActivityFeedItem GetActivityFeedItem(ActivityFeedItemView view)
        {
            List<BaseActivityFeedItem> cachedItems;
            if (!_cachedFeedItemLookup.TryGetValue(view.Type, out cachedItems) 
                || cachedItems == null 
                || cachedItems.Count == 0)
            {
                return Instantiate(view.Prefab);
            }

            BaseActivityFeedItem item = cachedItems[cachedItems.Count - 1];
            cachedItems.RemoveAt(cachedItems.Count - 1);

            return item;
        }

        private void RegisterEventListeners()
        {
            // These events are static, so they keep this panel alive as a target until
            // UnregisterEventListeners removes them in OnDestroy.
            ActivityFeedManager.ActivityFeedItemAdded += OnActivityFeedItemAdded;
            ActivityFeedManager.ActivityFeedItemRemoved += OnActivityFeedItemRemoved;
            ActivityFeedManager.ActivityFeedItemUpdated += OnActivityFeedItemUpdated;

            PlayerDataService.InventoryChanged += OnInventoryChanged;

            if (_levelInstanceService != null)
            {
                _levelInstanceService.AreaUnlocked += OnAreaUnlocked;
            }

            PlayerSpawner.PlayerChanged += OnPlayerChanged;
            // Calls the handler once with the current player, since the PlayerChanged event only
            // reports later changes.
            if (_playerSpawner != null)
            {
                OnPlayerChanged(_playerSpawner.Player);
            }

            if (_tabContainer != null)
            {
                // Subscribing before Init means a TabChanged raised during Init already reaches
                // OnTabChanged.
                _tabContainer.TabChanged += OnTabChanged;
                _tabContainer.Init();
            }
        }

        private void UnregisterEventListeners()
        {
            // Each subscription in RegisterEventListeners is undone here, so a destroyed panel's
            // handlers are no longer called by the static events.
            ActivityFeedManager.ActivityFeedItemAdded -= OnActivityFeedItemAdded;
            ActivityFeedManager.ActivityFeedItemRemoved -= OnActivityFeedItemRemoved;
            ActivityFeedManager.ActivityFeedItemUpdated -= OnActivityFeedItemUpdated;

            PlayerDataService.InventoryChanged -= OnInventoryChanged;

            if (_levelInstanceService != null)
            {
                _levelInstanceService.AreaUnlocked -= OnAreaUnlocked;
            }

            PlayerSpawner.PlayerChanged -= OnPlayerChanged;


            if (_tabContainer != null)
            {
                _tabContainer.TabChanged -= OnTabChanged;
            }
        }

        /// <summary>
        /// The changed item id and amount are ignored; every live item is refreshed. The null check
        /// skips items whose Unity objects were destroyed, since Unity's overloaded equality
        /// reports them as null.
        /// </summary>
        private void OnInventoryChanged(int itemId, int itemAmount)
        {
            foreach (BaseActivityFeedItem item in _feedItemLookup.Values)
            {
                if (item != null)
                {
                    item.HandleItemUpdated();
                }
            }
        }

        private void OnActivityFeedItemAdded(ActivityFeedData data)
        {
            // Re-adding the same datum refreshes and raises the existing item instead of throwing
            // in Dictionary.Add.
            if (_feedItemLookup.ContainsKey(data))
            {
                Debug.LogErrorFormat("ActivityFeedPanel -- Attempting to re-add AFeed data with ID {0}. Updating instead.", data.OwnerId);
                OnActivityFeedItemUpdated(data);
                return;
            }

            ActivityFeedItemView viewData;
            if (!_itemViewLookup.TryGetValue(data.Type, out viewData))
            {
                Debug.LogErrorFormat("ActivityFeedPanel -- Unable to find prefab for AFeed data of type {0}", data.Type);
                return;
            }
            // The container depends on the instance type at the time of adding. An item added at
            // home keeps its home category even after the player moves to the common area.
            ActivityFeedDataCategoryIdentifier category = _levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.COMMON
                    ? viewData.CommonAreaCategory : viewData.Category;
            ActivityFeedCategoryParent categoryParent;
            if (!_dataCategoryLookup.TryGetValue(category, out categoryParent))
            {
                Debug.LogErrorFormat("ActivityFeedPanel -- Unable to find category for AFeed data of type {0}", data.Type);
                return;
            }

            BaseActivityFeedItem activityItem = GetActivityFeedItem(viewData);
            activityItem.SetGameObjectActive(true);
            activityItem.SetParent(categoryParent.ItemParent, false);
            // Index 0 puts the newest entry at the top of its category list.
            GameObjectUtils.SetSiblingIndex(activityItem.transform, 0);
            // Registered before Setup, so the lookup already holds the item if Setup triggers any
            // callbacks.
            _feedItemLookup.Add(data, activityItem);
            activityItem.Setup(data, OnItemButtonClicked);
        }

        /// <summary>
        /// Returns the item to its type's pool instead of destroying it. A datum that has no item
        /// is added instead, so a remove for an unknown entry makes it visible.
        /// </summary>
        private void OnActivityFeedItemRemoved(ActivityFeedData data)
        {
            BaseActivityFeedItem item;
            if (!_feedItemLookup.TryGetValue(data, out item))
            {
                Debug.LogErrorFormat("ActivityFeedPanel -- Attempting to update missing AFeed data with ID {0}. adding instead.", data.OwnerId);
                OnActivityFeedItemAdded(data);
                return;
            }

            // The item is told to release its state before it is hidden and pooled under its data
            // type for reuse.
            item.HandleItemCached();
            item.SetGameObjectActive(false);
            _cachedFeedItemLookup.Add(data.Type, item);
            _feedItemLookup.Remove(data);
        }

        /// <summary>
        /// An update moves the existing item back to the top of its category and refreshes it;
        /// unknown data is added as a new item.
        /// </summary>
        private void OnActivityFeedItemUpdated(ActivityFeedData data)
        {
            BaseActivityFeedItem item;
            if (!_feedItemLookup.TryGetValue(data, out item))
            {
                Debug.LogErrorFormat("ActivityFeedPanel -- Attempting to update missing AFeed data with ID {0}. adding instead.", data.OwnerId);
                OnActivityFeedItemAdded(data);
                return;
            }

            item.SetSiblingIndex(0);
            item.HandleItemUpdated();
        }

        /// <summary>
        /// Only the portal area matters here. The toggle is only ever shown, never hidden again.
        /// </summary>
        private void OnAreaUnlocked(int areaId)
        {
            if (areaId == PORTAL_AREA_ID)
            {
                _portalAreaUnlocked = true;
                _exploreTabToggle.SetGameObjectActive(true);
            }
        }

        /// <summary>
        /// Stores the latest player reported at registration or by PlayerSpawner.PlayerChanged.
        /// </summary>
        private void OnPlayerChanged(IPlayer player)
        {
            _player = player;
        }

        /// <summary>
        /// Points the shared scroll rect at the active tab's body, so scrolling moves the visible
        /// tab's content. If either the scroll rect or the tab body is missing, the previous
        /// content is kept.
        /// </summary>
        private void OnTabChanged(TabContainer.Tab activeTab, int tabIndex)
        {
            if (_scrollRect != null && activeTab.Body != null)
            {
                _scrollRect.content = activeTab.Body.transform as RectTransform;
            }
        }

    }
}

/*
 * Lets the player pick a building or an inventory item from tabbed lists, drag a see-through ghost
 * of it over the world, and then confirm, rotate, undo, gift or cancel through world confirmation
 * buttons. Setup creates a tab and container for each configured filter that has none yet, fills
 * pooled build-option entries in sorted order, and then either restores the last tab or jumps to
 * the building tab and scrolls toward buildings named in unlock notifications. A drag stores the
 * selected building or item, spawns its ghost visual under the inherited ghost object and switches
 * the ghost to dragging. HandleGhostStateChange then toggles buttons, scrolling and fullscreen.
 * Confirming either applies tile painting and reruns Setup, or asks the building action handler to
 * construct and polls until the building count rises. _currentSelectedItem and
 * _currentSelectedBuilding decide which path each button takes, so both are cleared on tab change,
 * cancel and completion.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Services;
using DraroZo.Services.Client;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class BuildOptionsPanel : GhostDragAndDropPanel, IBuildingPanel, ITabPanel
    {
        /// <summary>
        /// Filter ids double as tab indices. Containers are added to the tab container under their
        /// FilterId, and OnTabChanged compares the reported tabIndex against BUILDING_FILTER_ID, so
        /// filter 0 is also the tab that shows the construction group.
        /// </summary>
        private const int TILE_FILTER_ID = 1;
        private const int BUILDING_FILTER_ID = 0;
        private const int BUILDING_TAB_ID = 0;

        /// <summary>
        /// Only filters listed here get their tab registered as an onboarding clickable object;
        /// other filter tabs are spawned without registration.
        /// </summary>
        private static readonly Dictionary<int, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP = new Dictionary<int, OnboardingClickableObjectIdentifier>()
        {
            { TILE_FILTER_ID, OnboardingClickableObjectIdentifier.UI_BUILD_TAB_TILES },
            { BUILDING_FILTER_ID, OnboardingClickableObjectIdentifier.UI_BUILD_TAB_BUILDINGS }
        };

        /// <summary>
        /// Items in these categories paint tiles rather than place one object. Membership hands the
        /// ghost's TileItemDragger to the painting controller, shows UNDO instead of ROTATE, and
        /// sends CONFIRM through ApplyTilePaintingCoroutine.
        /// </summary>
        private static readonly HashSet<ItemCategoryIdentifier> TILE_PAINTING_ITEM_CATEGORIES = new HashSet<ItemCategoryIdentifier>()
        {
            ItemCategoryIdentifier.ROAD_ERASER,
            ItemCategoryIdentifier.TILE_ERASER,
            ItemCategoryIdentifier.TILE,
            ItemCategoryIdentifier.ROAD
        };

        /// <summary>
        /// Set from the dragged building id when a drag is confirmed, even if the config lookup
        /// then fails. It is reset to NONE on Setup and when the ghost returns to uninitialized
        /// while a building is selected.
        /// </summary>
        public BuildingIdentifier TargetBuildingId { get; private set; }

        [Header("Build Options")]
        [SerializeField]
        private RectTransform _constructionParentGroup;

        [SerializeField]
        private RectTransform _constructionAllowedGroup;

        [SerializeField]
        private RectTransform _constructionDisabledGroup;

        /// <summary>
        /// When this onboarding stage is valid, the allowed group is shown; otherwise the disabled
        /// group is shown.
        /// </summary>
        [SerializeField]
        private OnboardingQuestStageTuple _constructionOnboardingRequirement;

        [SerializeField]
        private ScrollRect _buildingOptionScrollRect;

        [SerializeField]
        private Transform _buildOptionsParent;

        [SerializeField]
        private BuildOptionItem _buildOptionPrefab;

        [SerializeField]
        private Material _ghostMaterial;

        /// <summary>
        /// Sampled from 0 to 1 over the scroll duration. Its output multiplies
        /// _targetNormalizedPosition, so a curve ending at 1 lands exactly on the target.
        /// </summary>
        [SerializeField]
        private AnimationCurve _newBuildingUnlockedScrollCurve;

        /// <summary>
        /// Reset at the start of every placement check and incremented by CheckTileValidity for
        /// each polluted tile it is given.
        /// </summary>
        private int _requiredConstructionTiles;

        /// <summary>
        /// Pool of build-option entries reused across Setup calls. Entries beyond the current
        /// building count are deactivated, not destroyed.
        /// </summary>
        private List<BuildOptionItem> _cachedBuildOptionInfos;
        /// <summary>
        /// Rebuilt on each Setup from the entries whose Setup succeeded. It is used to find where
        /// newly unlocked buildings sit in the list.
        /// </summary>
        private Dictionary<BuildingIdentifier, BuildOptionItem> _buildOptionItemLookup;

        private BuildingConfigData _currentSelectedBuilding;
        /// <summary>
        /// Level 1 data of the dragged building. It supplies the ghost prefab.
        /// </summary>
        private BuildingLevelConfigData _currentSelectedBuildingFirstLevelConfig;
        private GameObject _currentSelectedBuildingPrefab;

        private GameObject _ghostBuildingObject;

        private BuildOptionItem _draggedBuildOption;

        /// <summary>
        /// Keyed by level config object, so each config's prefab resource is loaded at most once
        /// per panel.
        /// </summary>
        private Dictionary<BuildingLevelConfigData, GameObject> _cachedBuildingPrefabs;

        [SerializeField]
        [Header("Inventory")]
        private HintsPopupItem _itemDescriptionGroup;

        /// <summary>
        /// Containers keyed by filter id. It stays null until the first Setup that gets past the
        /// config and tab container checks, and that null check doubles as the one-time init flag
        /// for the tab container.
        /// </summary>
        private Dictionary<int, InventoryContainer> _cachedInventoryContainers;
        /// <summary>
        /// Last index reported by TabChanged. HandlePanelStateOnSetup restores it when there are no
        /// unlock notifications.
        /// </summary>
        private int _currentlyShownTab;

        /// <summary>
        /// Container of the current tab, or null when no container was registered for that index.
        /// </summary>
        private InventoryContainer _activeContainer;

        [SerializeField]
        private TabContainer _tabContainer;

        [SerializeField]
        private InventoryTab _inventoryTabPrefab;

        [SerializeField]
        private InventoryContainer _inventoryContainerPrefab;

        [SerializeField]
        private Transform _inventoryContainerParent;

        private GameObject _ghostItemObject;

        /// <summary>
        /// Set by a press, which shows the hint, or by a drag. A press compares against it to
        /// detect a second press of the same item.
        /// </summary>
        private ItemConfigData _currentSelectedItem;
        private InventoryItem _draggedItem;

        [SerializeField]
        private float _newBuildingUnlockedScrollDuration = 1.0f;

        /// <summary>
        /// Horizontal normalized scroll target for the unlock animation, computed in
        /// HandlePanelStateOnSetup.
        /// </summary>
        private float _targetNormalizedPosition;
        /// <summary>
        /// Counts down from _newBuildingUnlockedScrollDuration. Update drives the scroll only while
        /// it is positive.
        /// </summary>
        private float _buildTabScrollTimer;

        public TabContainer TabContainer => _tabContainer;

        private void Awake()
        {
            if (_tabContainer != null)
            {
                // OnTabChanged keeps _currentlyShownTab, the visible groups and _activeContainer
                // in step with the tab container.
                _tabContainer.TabChanged += OnTabChanged;
            }
        }

        protected override void Update()
        {
            base.Update();

            // Only perform this when waiting for notification against the BuildOptions tab
            if (_buildTabScrollTimer > 0.0f && _newBuildingUnlockedScrollDuration > 0.0f && _buildingOptionScrollRect != null)
            {
                _buildTabScrollTimer -= Time.deltaTime;

                // The curve is sampled at elapsed/duration. For example, with duration 1.0 and the
                // timer at 0.25, the curve is evaluated at 0.75. If that returns 0.9 and the
                // target is 0.5, the position becomes 0.45. On the last frame the timer can drop
                // below zero, so the sample can go slightly past 1.
                float scrollModifier = _newBuildingUnlockedScrollCurve.Evaluate(1.0f - (_buildTabScrollTimer / _newBuildingUnlockedScrollDuration));
                _buildingOptionScrollRect.horizontalNormalizedPosition = scrollModifier * _targetNormalizedPosition;
            }
        }

        public override void Setup()
        {
            // Setup can run many times: on each panel open and after tile painting is applied.
            // Every step below reuses what earlier calls created.
            base.Setup();

            TargetBuildingId = BuildingIdentifier.NONE;

            if (_buildingOptionScrollRect != null)
            {
                _buildingOptionScrollRect.enabled = true;
            }

            // Returning here leaves the pool, tabs, scroll target and notifications untouched from
            // the previous call.
            if (_config == null || _playerDataService == null)
            {
                return;
            }

            if (_cachedBuildOptionInfos == null)
            {
                _cachedBuildOptionInfos = new List<BuildOptionItem>();
            }

            if (_tabContainer == null)
            {
                Debug.LogError("Unable to Setup BuildingPanel -- No TabContainer has been assigned");
                return;
            }

            // First-time init only. The tab container is initialised once, and later Setup calls
            // only add tabs for new filters.
            if (_cachedInventoryContainers == null)
            {
                _cachedInventoryContainers = new Dictionary<int, InventoryContainer>();

                _tabContainer.TabChanged += OnTabChanged;
                _tabContainer.Init();
            }

            List<InventoryFilterTuple> buildingFilters = _config.GlobalConfig.BuildingFilters;

            foreach (var filter in buildingFilters)
            {
                // Existing containers skip spawning but still get Setup below, so their contents
                // and callbacks refresh on every call.
                if (!_cachedInventoryContainers.ContainsKey(filter.FilterId))
                {
                    InventoryTab spawnedTab = Instantiate(_inventoryTabPrefab);
                    InventoryContainer spawnedContainer = Instantiate(_inventoryContainerPrefab);

                    if (spawnedContainer == null || spawnedTab == null)
                    {
                        Debug.LogError("BuildingPanel -- Failed to spawn BuildingContainer or BuildingTab");
                        // The break stops the whole loop, so this filter and every later one gets
                        // neither a tab nor a Setup call on this pass.
                        break;
                    }

                    spawnedTab.SetParent(_tabContainer.transform, false);
                    spawnedContainer.SetParent(_inventoryContainerParent, false);

                    spawnedTab.SetHeader(filter.FilterName);

                    _tabContainer.AddTab(spawnedTab.Toggle, spawnedContainer.gameObject, filter.FilterId);

                    _cachedInventoryContainers.Add(filter.FilterId, spawnedContainer);

                    OnboardingClickableObjectIdentifier clickableObjectId;

                    if (spawnedTab.ClickableObject != null && CLICKABLE_OBJECT_LOOKUP.TryGetValue(filter.FilterId, out clickableObjectId))
                    {
                        spawnedTab.ClickableObject.RegisterObject(clickableObjectId);
                    }
                }

                // The indexer cannot miss here, because the entry either already existed or was
                // just added.
                _cachedInventoryContainers[filter.FilterId].Setup(filter, OnInventoryItemPressed, OnInventoryItemDragged);
            }

            PlayerLevelConfigData playerLevelConfig = _config.GetPlayerLevelData(_playerDataService.PlayerLevel);

            List<BuildingConfigData> buildings = _config.GetAllBuildings();

            Dictionary<int, bool> maxedOutBuildings = new Dictionary<int, bool>();

            for (int i = 0; i < buildings.Count; i++)
            {
                // Duplicate building ids are evaluated once. The first occurrence decides the
                // maxed-out flag for all of them.
                if (!maxedOutBuildings.ContainsKey(buildings[i].Id))
                {
                    int amountAvailable = _levelInstanceService.GetBuildingCount(buildings[i].Id);
                    int amountLimit;

                    // A building counts as maxed once the placed count reaches the limit for the
                    // player's current level. For example, 3 placed with a limit of 3 gives true,
                    // and 2 placed with a limit of 3 gives false.
                    playerLevelConfig.GetUnlockAmount(UnlockCategoryIdentifier.BUILDING, buildings[i].Id, out amountLimit, true);

                    maxedOutBuildings.Add(buildings[i].Id, amountAvailable >= amountLimit);
                }
            }

            // Sort buildings by required level
            buildings.Sort((buildingA, buildingB) =>
            {
                // Put buildings that have been maxed out at the end
                if (maxedOutBuildings.ContainsKey(buildingA.Id) && maxedOutBuildings.ContainsKey(buildingB.Id))
                {
                    // Example: A needs level 2 and is not maxed, B needs level 1 and is maxed. The
                    // result is -1, so A comes first despite its higher level. Only when both
                    // flags match does the level comparison below decide the order.
                    bool maxedOutA = maxedOutBuildings[buildingA.Id];
                    bool maxedOutB = maxedOutBuildings[buildingB.Id];

                    if (maxedOutA && !maxedOutB)
                    {
                        return 1;
                    }
                    else if (!maxedOutA && maxedOutB)
                    {
                        return -1;
                    }
                }

                // Quickly sort, if same level
                if (buildingA.RequiredLevel.CompareTo(buildingB.RequiredLevel) == 0)
                {
                    // Ties on required level fall back to OrderID. For example, two level-3
                    // buildings with OrderID 7 and 4 sort as 4 then 7.
                    return buildingA.OrderID.CompareTo(buildingB.OrderID);
                }

                // Sort by level requirement
                return buildingA.RequiredLevel.CompareTo(buildingB.RequiredLevel);
            });

            // fill cache
            int currentCacheIndex = 0;
            // Pool entries are appended in creation order and reused in the same order. The cache
            // index therefore matches the sibling index under _buildOptionsParent, which the
            // unlock scroll relies on.
            _buildOptionItemLookup = new Dictionary<BuildingIdentifier, BuildOptionItem>();
            BuildOptionItem item = null;

            for (int i = 0; i < buildings.Count; i++)
            {
                // The cursor advances only when an entry's Setup succeeds. An entry whose building
                // failed is rewritten by the next building, or hidden by the loop below if it was
                // the last.
                if (currentCacheIndex < _cachedBuildOptionInfos.Count)
                {
                    item = _cachedBuildOptionInfos[currentCacheIndex];
                }
                else
                {
                    item = Instantiate(_buildOptionPrefab);
                    item.SetParent(_buildOptionsParent, false);

                    if (item != null)
                    {
                        _cachedBuildOptionInfos.Add(item);
                    }
                }

                item.gameObject.SetGameObjectActive(true);

                if (item != null && item.Setup(buildings[i], OnConfirmedDragAndDrop))
                {
                    _buildOptionItemLookup[buildings[i].BuildingId] = item;
                    ++currentCacheIndex;
                }
            }

            // Hides every pooled entry past the last filled one, such as leftovers from a previous
            // Setup that had more buildings.
            for (; currentCacheIndex < _cachedBuildOptionInfos.Count; currentCacheIndex++)
            {
                _cachedBuildOptionInfos[currentCacheIndex].gameObject.SetGameObjectActive(false);
            }

            if (_buildingOptionScrollRect != null)
            {
                // Starts the list at its left edge. HandlePanelStateOnSetup may then start an
                // animated scroll from here.
                _buildingOptionScrollRect.horizontalNormalizedPosition = 0;
            }

            // Without an onboarding manager, construction counts as not allowed.
            bool constructionAllowed = _onboardingManager != null && _onboardingManager.IsQuestStageValid(_constructionOnboardingRequirement);
            _constructionAllowedGroup.SetGameObjectActive(constructionAllowed);
            _constructionDisabledGroup.SetGameObjectActive(!constructionAllowed);

            HandlePanelStateOnSetup();
        }

        private void HandlePanelStateOnSetup()
        {
            // Clears any running unlock scroll. It is restarted at the end of this method unless
            // no unlocked buildings were found.
            _buildTabScrollTimer = 0;
            var notifications = _notificationService.GetReceivedNotifications(NotificationCategory.INTERNAL);

            List<int> buildingsToShow = new List<int>(4);

            for (int i = 0; i < notifications.Count; ++i)
            {
                if (notifications[i].ContentId == NotificationContentIdentifier.BUILDING_UNLOCKED)
                {
                    try
                    {
                        // The content is parsed as a JSON array of building ids. The notification
                        // is removed only after a successful parse, so a malformed one is logged
                        // and stays in the service.
                        buildingsToShow.AddRange(JsonConvert.DeserializeObject<List<int>>(notifications[i].Content));
                        _notificationService.RemoveNotification(notifications[i].UniqueId);
                    }
                    catch (Newtonsoft.Json.JsonException ex)
                    {
                        Debug.LogErrorFormat("Unable to deserialize notification with UID {0}.\n{1}", notifications[i].UniqueId, ex.Data);
                    }
                }
            }

            if (buildingsToShow.Count == 0)
            {
                // Simply restore our old state
                _tabContainer.ChangeTab(_currentlyShownTab);
                return;
            }
            else
            {
                // Focus on build options
                _tabContainer.ChangeTab(BUILDING_TAB_ID);
                // Tracks the furthest list position among the unlocked buildings. Ids with no
                // build-option entry are skipped, and if none match the value stays 0.
                int highestSiblingIndex = 0;

                for (int i = 0; i < buildingsToShow.Count; ++i)
                {
                    // Focus on new building in our options
                    BuildOptionItem buildingOption;

                    if (!_buildOptionItemLookup.TryGetValue((BuildingIdentifier)buildingsToShow[i], out buildingOption))
                    {
                        continue;
                    }

                    int siblingIndex = buildingOption.transform.GetSiblingIndex();

                    if (siblingIndex > highestSiblingIndex)
                    {
                        highestSiblingIndex = siblingIndex;
                    }
                }

                if (_buildingOptionScrollRect != null && _buildingOptionScrollRect.viewport != null && _buildingOptionScrollRect.content != null)
                {
                    // Example: viewport 400 and content 1600 give a modifier of 0.25. With 10
                    // children and a highest index of 6, the target is 0.6. Since 0.6 is not below
                    // 0.125, it is clamped to [0, 0.75] and stays 0.6. An index of 0 gives 0,
                    // which is below 0.125, so the target becomes 0.
                    float viewportWidth = _buildingOptionScrollRect.viewport.rect.width;
                    float contentWidth = _buildingOptionScrollRect.content.rect.width;

                    // Prepare focus on building (gradually scroll onto it)
                    float viewableContentModifier = viewportWidth / contentWidth;
                    // childCount counts every child, including deactivated pool entries, so hidden
                    // trailing entries shrink the resulting fraction.
                    _targetNormalizedPosition = (float)highestSiblingIndex / (float)(_buildOptionsParent.childCount);

                    if (viewableContentModifier > 1 || _targetNormalizedPosition < viewableContentModifier * 0.5f)
                    {
                        // Either content smaller than viewport, or child too early in the list,
                        // either way we can't find it by scrolling
                        _targetNormalizedPosition = 0;
                    }
                    else
                    {
                        // 1 - modifier is the largest useful position, where the right edge of the
                        // content meets the right edge of the viewport.
                        _targetNormalizedPosition = Mathf.Clamp(_targetNormalizedPosition, 0.0f, 1.0f - viewableContentModifier);
                    }
                }
            }

            // The timer is started even when the scroll rect is missing. Update checks for null
            // before scrolling.
            _buildTabScrollTimer = _newBuildingUnlockedScrollDuration;
        }

        private void OnInventoryItemDragged(int itemID, InventoryItem draggedItem)
        {
            // Closing the description clears _currentSelectedItem and the hint popup before the
            // dragged item replaces it.
            CloseItemDescription();

            _currentSelectedItem = _config.GetItem(itemID);

            if (_currentSelectedItem != null)
            {
                _dragAndDropIndicator.Setup(_currentSelectedItem.IconPath);
            }

            // Missing items and items with a non-positive dimension get a 1x1 ghost footprint.
            if (_currentSelectedItem == null || _currentSelectedItem.ItemSize.x <= 0 || _currentSelectedItem.ItemSize.y <= 0)
            {
                _ghostTileSize = Vector2.one;
            }
            else
            {
                _ghostTileSize = _currentSelectedItem.ItemSize;
            }

            _ghostRotation = 0;

            _isTileItemDraggerActivated = false;

            // Drops any painting in progress from a previous tile item before a new ghost is
            // spawned.
            if (_tilePaintingController != null)
            {
                _tilePaintingController.CancelPainting();
            }

            // Order matters here. SpawnGhostItem reads _currentSelectedItem, and the state change
            // comes last so HandleGhostStateChange sees the new item and its painting category.
            SetDraggedInventoryItem(draggedItem);
            SpawnGhostItem();
            SetGhostState(DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
        }

        private void SetDraggedInventoryItem(InventoryItem item)
        {
            // Only one inventory item glows at a time. The previous one is turned off before the
            // new one is turned on.
            if (_draggedItem != null)
            {
                _draggedItem.SetGlowGroupActive(false);
            }

            _draggedItem = item;

            if (_draggedItem != null)
            {
                _draggedItem.SetGlowGroupActive(true);
            }
        }

        private void OnInventoryItemPressed(int itemId)
        {
            // Presses are ignored in NPC instances and when any required service is missing.
            if (_panelManager == null || _levelInstanceService == null || _levelInstanceService.CurrentInstanceType == InstanceType.NPC || _config == null)
            {
                return;
            }

            if (_currentGhostState != DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST)
            {
                // Not when we are in the state to duplicate the item!
                return;
            }

            // In HOME instances a press toggles the item's hint popup. In other instances, items
            // that are not inventory-only open the gift placement panel. An unknown id just closes
            // the hint.
            var itemToPlace = _config.GetItem(itemId);

            if (itemToPlace != null)
            {
                if (_levelInstanceService.CurrentInstanceType == InstanceType.HOME)
                {
                    // Show item placemement hints
                    if (_itemDescriptionGroup != null)
                    {
                        // Item was pressed two times in a row, close the item description
                        if (_currentSelectedItem != itemToPlace)
                        {
                            // CloseItemDescription is passed as the popup's close callback, so
                            // dismissing the popup also clears the selection and the vignette.
                            HintsPopup hintsPopup = _panelManager.ShowPopup(PopupIdentifier.HINT_ITEM, CloseItemDescription, null, true) as HintsPopup;

                            if (hintsPopup != null)
                            {
                                hintsPopup.SetupHintData(new HintDataTuple
                                {
                                    HintHeader = itemToPlace.Name,
                                    HintDescription = itemToPlace.Description,
                                    HintIconPath = itemToPlace.IconPath,
                                    HintItemIds = itemToPlace.BuildingHints
                                });
                            }

                            if (_uifxManager != null)
                            {
                                _uifxManager.ToggleVignette(true);
                            }

                            _itemDescriptionGroup.SetGameObjectActive(true);
                            // Remembering the item here lets the next press of the same item close
                            // the popup instead of reopening it.
                            _currentSelectedItem = itemToPlace;
                        }
                        else
                        {
                            CloseItemDescription();
                        }
                    }
                }
                else if (!itemToPlace.InventoryOnly)
                {
                    _panelManager.ShowInfoPanel(PanelViewIdentifier.PLACE_GIFT, itemId);
                }
            }
            else
            {
                CloseItemDescription();
            }
        }

        private void CloseItemDescription()
        {
            if (_uifxManager != null)
            {
                _uifxManager.ToggleVignette(false);
            }

            // Called from the popup's close callback, from a second press and at every drag start,
            // so it has to be harmless when nothing is open.
            _itemDescriptionGroup.SetGameObjectActive(false);

            _currentSelectedItem = null; // When closed, we will handle creation of items again from inventory being pressed

            _panelManager.ClosePopup(PopupIdentifier.HINT_ITEM);
        }

        private void OnTabChanged(TabContainer.Tab activeTab, int tabIndex)
        {
            // Both selections are cleared before the ghost reset. HandleGhostStateChange therefore
            // sees neither and only toggles ROTATE and UNDO, skipping the building and item
            // branches.
            _currentlyShownTab = tabIndex;

            if (_tilePaintingController != null)
            {
                _tilePaintingController.CancelPainting();
            }

            _currentSelectedItem = null;
            _currentSelectedBuilding = null;

            SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);

            // Tab 0 shows the construction list; every other tab shows the inventory containers.
            if (_currentlyShownTab == BUILDING_FILTER_ID)
            {
                _constructionParentGroup.SetGameObjectActive(true);
                _inventoryContainerParent.SetGameObjectActive(false);
            }
            else
            {
                _inventoryContainerParent.SetGameObjectActive(true);
                _constructionParentGroup.SetGameObjectActive(false);
            }

            // The lookup writes straight into the field. On a miss the field is forced to null and
            // the error is only logged when the debug flag is set.
            if (!_cachedInventoryContainers.TryGetValue(tabIndex, out _activeContainer))
            {
                if (GameConfig.DebugAllFlag)
                {
                    Debug.LogErrorFormat("Could not find inventory container on index {0}", tabIndex);
                }

                _activeContainer = null;
                return;
            }

            if (_activeContainer != null)
            {
                _activeContainer.SetScrollRectEnabled(true);
            }
        }

        private void SpawnGhostItem()
        {
            if (_ghostObject == null)
            {
                Debug.LogError("Null ghost object.");
                return;
            }

            // Any earlier ghost item is destroyed first, so repeated drags never stack visuals
            // under the ghost object.
            if (_ghostItemObject != null)
            {
                Destroy(_ghostItemObject);
            }

            if (_currentSelectedItem == null)
            {
                return;
            }

            // The item prefab is spawned at the ghost's current position. Colliders, nav mesh
            // obstacles and animators are then switched off so the ghost neither blocks other
            // objects nor animates.
            _ghostItemObject = GameObjectUtils.InstantiateResource(_currentSelectedItem.PrefabPath, _ghostObject.transform.position, Quaternion.identity);

            if (_ghostItemObject != null)
            {
                _ghostItemTintHandler = _ghostItemObject.GetComponent<TintHandler>();

                Collider[] colliders = _ghostItemObject.GetComponentsInChildren<Collider>();

                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = false;
                }

                UnityEngine.AI.NavMeshObstacle[] obstacles = _ghostItemObject.GetComponentsInChildren<UnityEngine.AI.NavMeshObstacle>();

                for (int i = 0; i < obstacles.Length; i++)
                {
                    obstacles[i].enabled = false;
                }

                Animator[] animators = _ghostItemObject.GetComponentsInChildren<Animator>();

                for (int i = 0; i < animators.Length; i++)
                {
                    animators[i].enabled = false; // Disable Animators on ghost items
                }

                // The ghost tint is applied only when the prefab has its own TintHandler. Building
                // ghosts, by contrast, get one added if it is missing.
                if (_ghostMaterial != null && _ghostItemTintHandler != null)
                {
                    _ghostItemTintHandler.SetRenderers(_ghostItemObject.GetComponentsInChildren<Renderer>());
                    _ghostItemTintHandler.SetMaterial(_ghostMaterial);
                }

                // Tile painting items hand their TileItemDragger to the painting controller. Every
                // other item clears the dragger so stale painting input does not carry over.
                if (TILE_PAINTING_ITEM_CATEGORIES.Contains(_currentSelectedItem.CategoryId))
                {
                    _tileItemDragger = _ghostItemObject.GetComponent<TileItemDragger>();
                    _tilePaintingController.SetupPainting(_currentSelectedItem.ItemId, _tileItemDragger);
                }
                else
                {
                    _tileItemDragger = null;
                }

                // Passing true keeps the spawned world position when parenting. The local rotation
                // is then reset so the ghost's own rotation drives orientation.
                _ghostItemObject.transform.SetParent(_ghostObject.transform, true);
                _ghostItemObject.transform.localRotation = Quaternion.identity;

                _ghostObject.GhostVisuals = _ghostItemObject.transform;
            }
            else
            {
                Debug.LogError("Could not instantiate the prefab of the currently dragged item.");
            }
        }

        public override void Close()
        {
            base.Close();
        }

        protected override void CheckForPlacementValidity(TileData originTile)
        {
            // Zeroed before the base check so the polluted-tile count reflects only the footprint
            // currently being tested.
            _requiredConstructionTiles = 0;

            base.CheckForPlacementValidity(originTile);
        }

        protected override bool CheckTileValidity(TileData tileData)
        {
            // Polluted tiles are counted even though they also make the tile invalid below.
            if (tileData.TilePolluted)
            {
                _requiredConstructionTiles++;
            }

            // A tile is valid only if it is not occupied, not obstructed and not polluted. Any one
            // of these flags rejects it.
            return !tileData.TileOccupied && !tileData.TileObstructed && !tileData.TilePolluted;
        }

        private void OnConfirmedDragAndDrop(int buildingId, BuildOptionItem item)
        {
            // Each new building drag starts unrotated. This is the callback every build-option
            // entry receives in Setup.
            _ghostRotation = 0;

            _currentSelectedBuilding = _config.GetBuilding(buildingId);
            TargetBuildingId = (BuildingIdentifier)buildingId;

            if (_currentSelectedBuilding == null)
            {
                return;
            }

            // If the building or its level 1 data is missing, the method returns before any ghost
            // is spawned or the state changes. TargetBuildingId has already been set, though.
            _currentSelectedBuildingFirstLevelConfig = _currentSelectedBuilding.GetLevel(1); // First level is for initial ghost state

            if (_currentSelectedBuildingFirstLevelConfig == null)
            {
                return;
            }

            // The prefab is resolved through the per-config cache, so repeated drags of the same
            // building do not reload the resource.
            _currentSelectedBuildingPrefab = GetBuildingPrefab(_currentSelectedBuildingFirstLevelConfig);
            _dragAndDropIndicator.Setup(_currentSelectedBuilding.IconPath);

            if (_currentSelectedBuilding.BuildingSize == null)
            {
                _ghostTileSize = new Vector2(2, 2); // Set 2x2 as default for ghost
                Debug.LogError(string.Format("Building with ID {0} is missing Building Size in config data, defaulting to size 2x2", buildingId));
            }
            else
            {
                // The config size is copied as-is. Its values are rounded to whole tiles when the
                // ghost footprint is set in SpawnGhostBuilding.
                _ghostTileSize = new Vector2(_currentSelectedBuilding.BuildingSize.x, _currentSelectedBuilding.BuildingSize.y);
            }

            // As with items: mark the entry, build the visual, then change state, so
            // HandleGhostStateChange sees _currentSelectedBuilding already set.
            SetDraggedBuidOption(item);
            SpawnGhostBuilding();
            SetGhostState(DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
        }

        private void SetDraggedBuidOption(BuildOptionItem item)
        {
            // Keeps the glow on only the entry currently being dragged. Passing null just clears
            // it.
            if (_draggedBuildOption != null)
            {
                _draggedBuildOption.SetGlowGroupActive(false);
            }

            _draggedBuildOption = item;

            if (_draggedBuildOption != null)
            {
                _draggedBuildOption.SetGlowGroupActive(true);
            }
        }

        private void SpawnGhostBuilding()
        {
            if (_ghostObject == null)
            {
                return;
            }

            // Any previous building ghost is destroyed before a new one is made.
            if (_ghostBuildingObject != null)
            {
                Destroy(_ghostBuildingObject);
            }

            if(_currentSelectedBuildingPrefab == null)
            {
                return;
            }

            // The whole prefab is instantiated only to extract the BaseBuilding's BuildingObject.
            // That object is detached to the root before the rest of the prefab is destroyed, so
            // the ghost holds just the visual object.
            GameObject spawnedPrefab = Instantiate(_currentSelectedBuildingPrefab, _ghostObject.transform.position, Quaternion.identity);

            if (spawnedPrefab == null)
            {
                return;
            }

            BaseBuilding building = spawnedPrefab.GetComponent<BaseBuilding>();

            if(building == null)
            {
                Destroy(spawnedPrefab);
                return;
            }

            _ghostBuildingObject = building.BuildingObject;

            if (_ghostBuildingObject == null)
            {
                Destroy(spawnedPrefab);
                return;
            }

            GameObjectUtils.SetGameObjectActive(_ghostBuildingObject, true);
            GameObjectUtils.SetParent(_ghostBuildingObject, null, true);

            // Destroying the prefab root no longer affects the ghost, since the visual was
            // unparented just above.
            Destroy(spawnedPrefab);

            // Unlike the item path, this always ends with a TintHandler, adding one when the
            // object has none. The ghost material is applied only when one is assigned.
            TintHandler ghostItemTintHandler = _ghostBuildingObject.GetComponent<TintHandler>();

            if (ghostItemTintHandler == null)
            {
                this._ghostItemTintHandler = _ghostBuildingObject.AddComponent<TintHandler>();
            }
            else
            {
                this._ghostItemTintHandler = ghostItemTintHandler;
            }

            if (_ghostMaterial != null)
            {
                this._ghostItemTintHandler.SetRenderers(_ghostBuildingObject.GetComponentsInChildren<Renderer>());
                this._ghostItemTintHandler.SetMaterial(_ghostMaterial);
            }

            Collider[] colliders = _ghostBuildingObject.GetComponentsInChildren<Collider>();

            for(int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }

            UnityEngine.AI.NavMeshObstacle[] obstacles = _ghostBuildingObject.GetComponentsInChildren<UnityEngine.AI.NavMeshObstacle>();

            for (int i = 0; i < obstacles.Length; i++)
            {
                obstacles[i].enabled = false;
            }

            // Clears the dragger so a tile item from an earlier drag cannot receive painting input
            // while a building is held.
            _tileItemDragger = null; // Ensuring there is no residue after picking-up Building

            _ghostBuildingObject.transform.SetParent(_ghostObject.transform, true);
            _ghostBuildingObject.transform.localRotation = Quaternion.identity;

            _ghostObject.GhostVisuals = _ghostBuildingObject.transform;
            // The footprint is rounded to whole tiles. For example, 2.6 x 1.4 becomes 3 x 1.
            _ghostObject.SetSize(Mathf.RoundToInt(_ghostTileSize.x), Mathf.RoundToInt(_ghostTileSize.y));
        }

        protected override void OnWorldConfirmationUIButtonClicked(WorldConfirmationUIButtonIdentifier id)
        {
            // Every button is ignored while a painting apply or construction sync is in flight.
            if (StateSyncPending)
            {
                return;
            }

            switch (id)
            {
                case WorldConfirmationUIButtonIdentifier.CANCEL:
                    // Cancel reverts painting only for tile painting items. Every selection type
                    // then resets the ghost and drops the building selection.
                    if (_currentSelectedItem != null && TILE_PAINTING_ITEM_CATEGORIES.Contains(_currentSelectedItem.CategoryId))
                    {
                        if (_tilePaintingController != null)
                        {
                            _tilePaintingController.CancelPainting(); // Revert any changes made during painting operation
                        }
                        _currentSelectedItem = null;
                    }

                    SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                    _currentSelectedBuilding = null;
                    break;
                case WorldConfirmationUIButtonIdentifier.GIFT:
                    // Gift is only acted on when an item is selected; with a building selected the
                    // press does nothing.
                    if (_currentSelectedItem != null)
                    {
                        GiftItem();
                    }
                    break;
                case WorldConfirmationUIButtonIdentifier.CONFIRM:
                    if (_currentSelectedItem != null)
                    {
                        // BRIDGE belongs to a painting category but skips the painting path, so it
                        // resets the ghost like any non-painting item.
                        if (_currentSelectedItem != null && _currentSelectedItem.ItemId != ItemIdentifier.BRIDGE && TILE_PAINTING_ITEM_CATEGORIES.Contains(_currentSelectedItem.CategoryId) && _tilePaintingController != null)
                        {
                            // Returning here leaves the ghost state alone;
                            // ApplyTilePaintingCoroutine finishes the flow and reruns Setup.
                            StartCoroutine(ApplyTilePaintingCoroutine());
                            return;
                        }
                        else
                        {
                            SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                        }
                    }

                    // A held building goes to ConfirmConstruction. With neither a building nor a
                    // painting item, the ghost is just reset.
                    if (_currentSelectedBuilding != null) // Building being placed
                    {
                        ConfirmConstruction();
                    }
                    else
                    {
                        SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                    }
                    break;
                case WorldConfirmationUIButtonIdentifier.ROTATE:
                    // The counter only increases. UpdateGhostRotation turns it into the ghost's
                    // orientation, and the same value is sent with the construct request.
                    _ghostRotation++;
                    UpdateGhostRotation();
                    break;
                case WorldConfirmationUIButtonIdentifier.UNDO:
                    if (_tilePaintingController != null)
                    {
                        // UndoPainting returns the generator of the last painted tile, and the
                        // ghost jumps there. A null result leaves the ghost where it is.
                        TileGenerator lastPaintedGenerator = _tilePaintingController.UndoPainting();

                        if (lastPaintedGenerator != null)
                        {
                            UpdateGhostPosition(lastPaintedGenerator.transform.position);
                        }
                    }
                    break;
                default:
                    Debug.LogError("Unhandled World Confirmation UI Button ID: " + id);
                    break;
            }
        }

        // actions/UI calls
        private void GiftItem()
        {
            if (_panelManager == null)
            {
                return;
            }

            // The visual is detached from the ghost and handed to the gift panel, together with
            // the item id and the current ghost position.
            _ghostObject.DetachGhostVisuals();

            PlaceGiftPanel giftPanel = _panelManager.ShowPanel(PanelViewIdentifier.PLACE_GIFT) as PlaceGiftPanel;

            if (giftPanel == null)
            {
                Debug.LogError("Invalid or null gift panel.");
                return;
            }

            giftPanel.SetupGiftInfo(_ghostItemObject, _currentSelectedItem.Id, _ghostObject.transform.position);

            // Clearing the selection here is what keeps the later cancel handling from reverting
            // this placement.
            _currentSelectedItem = null; // Set to null, to prevent GHOST_CANCELED event to trigger cancel placement functionality
        }

        private IEnumerator ApplyTilePaintingCoroutine()
        {
            // Raising the flag first blocks all confirmation buttons until the painting has been
            // applied and the panel rebuilt.
            StateSyncPending = true;
            StartCoroutine(_tilePaintingController.ApplyPainting());
            // The do-while yields at least one frame before the controller's flag is checked, then
            // waits frame by frame until it clears.
            do { yield return null; }
            while (_tilePaintingController.StateSyncPending);
            // Setup is rerun so the filter containers and build lists are rebuilt after the
            // painting is applied.
            Setup();
            StateSyncPending = false;
            _currentSelectedItem = null;
        }

        private void ConfirmConstruction()
        {
            if (_levelInstanceService == null)
            {
                Debug.LogError("Unable to determine previous building amount, no access to LIS");
                return;
            }

            // The count before the request is the baseline that HandleConstructBuildingStateSync
            // waits to see change.
            int previousBuildingAmount = _levelInstanceService.GetBuildingCount(_currentSelectedBuilding.Id);

            if (_buildingActionHandler == null)
            {
                Debug.LogError("Unable to Construct Building, no access to Building Action Handler");
                return;
            }

            if (_currentSelectedBuilding == null)
            {
                Debug.LogError("Unable to Construct Building, no access to Current Building Data");
                return;
            }

            int buildingId = _currentSelectedBuilding.Id;            
            List<ItemTuple> requiredItems = _currentSelectedBuildingFirstLevelConfig.RequiredItems;

            // The callback may run later. Every result resets the ghost before clearing the
            // building, so HandleGhostStateChange still sees the building and can clear
            // TargetBuildingId, fullscreen and the entry glow.
            _buildingActionHandler.ConstructBuilding(buildingId, _ghostRotation, _ghostPlacementGrid, (ConstructResultIdentifier result) =>
            {
                switch (result)
                {
                    case ConstructResultIdentifier.OK:
                        // Only a successful construction starts the sync wait. INVALID_TILES shows
                        // the tile painting hint, and the other listed results just reset.
                        StartCoroutine(HandleConstructBuildingStateSync(buildingId, previousBuildingAmount));
                        break;
                    case ConstructResultIdentifier.INVALID_TILES:
                        if (_panelManager != null)
                        {
                            _panelManager.ShowPopup(PopupIdentifier.HINT_TILE_PAINTING);
                        }
                        break;
                    case ConstructResultIdentifier.PLAYER_LEVEL_LOW:
                        break;
                    case ConstructResultIdentifier.NOT_ENOUGH_RESOUCES:
                        break;
                }

                SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                _currentSelectedBuilding = null;
            });
        }

        private IEnumerator HandleConstructBuildingStateSync(int buildingId, int previousBuildingAmount)
        {
            // Set before the null check, so buttons stay blocked from the first frame of the wait.
            StateSyncPending = true;
            if (_levelInstanceService == null)
            {
                yield break;
            }

            // One WaitForSeconds instance is reused, so every poll waits 0.1 s without allocating
            // a new one.
            WaitForSeconds wfs = new WaitForSeconds(0.1f);

            // We have to wait, until actually we have spawned more buildings
            while (_levelInstanceService != null && _levelInstanceService.GetBuildingCount(buildingId) == previousBuildingAmount)
            {
                // Polls every 0.1 s until the building count for this id differs from the recorded
                // baseline. For example, a baseline of 2 keeps the loop going until the service
                // reports 3.
                yield return wfs;
            }

            // The previous panel is only shown if the build options panel is still the current
            // one, so a panel the player opened meanwhile is left alone.
            if (_panelManager != null && _panelManager.CurrentPanelId == PanelViewIdentifier.BUILD_OPTIONS)
            {
                _panelManager.ShowPreviousPanel();
            }

            StateSyncPending = false;
        }

        // Helpers
        private GameObject GetBuildingPrefab(BuildingLevelConfigData levelConfigData)
        {
            // A null level config returns null without creating the cache.
            if (levelConfigData == null)
            {
                return null;
            }

            if (_cachedBuildingPrefabs == null)
            {
                _cachedBuildingPrefabs = new Dictionary<BuildingLevelConfigData, GameObject>();
            }

            GameObject prefab;

            if (!_cachedBuildingPrefabs.TryGetValue(levelConfigData, out prefab))
            {
                // A null load result is cached as well, so a missing resource is looked up only
                // once per config.
                prefab = GameObjectUtils.GetCachedResource<GameObject>(levelConfigData.PrefabPath, true);
                _cachedBuildingPrefabs.Add(levelConfigData, prefab);
            }

            return prefab;
        }

        protected override void HandleGhostStateChange(DragAndDropGhostStateIdentifier oldState, DragAndDropGhostStateIdentifier newState)
        {
            // The base class handles the shared ghost transition first; the additions below adjust
            // the buttons and scrolling for this panel.
            base.HandleGhostStateChange(oldState, newState);

            // ROTATE and UNDO are mutually exclusive: tile painting shows UNDO, everything else,
            // including no selection, shows ROTATE.
            bool isTilePainting = _currentSelectedItem != null && TILE_PAINTING_ITEM_CATEGORIES.Contains(_currentSelectedItem.CategoryId);

            _worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.ROTATE, !isTilePainting);
            _worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.UNDO, isTilePainting);

            if (_currentSelectedBuilding != null)
            {
                // Fullscreen stays on for as long as a building ghost exists and ends when the
                // ghost returns to uninitialized.
                if (_panelManager != null && _panelManager.PanelFullscreenHandler != null)
                {
                    _panelManager.PanelFullscreenHandler.SetFullscreen(newState != DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                }

                // Returning here also skips the confirm, reset and item handling below whenever
                // the scroll rect is missing.
                if (_buildingOptionScrollRect == null)
                {
                    return;
                }

                // The build list cannot scroll while a ghost is being dragged or repositioned.
                // Scrolling comes back only when leaving one of those states.
                if (newState == DragAndDropGhostStateIdentifier.DRAGGING_GHOST ||
                    newState == DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST)
                {
                    _buildingOptionScrollRect.SetBehaviourEnabled(false);
                }
                else if (oldState == DragAndDropGhostStateIdentifier.DRAGGING_GHOST ||
                    oldState == DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST)
                {
                    _buildingOptionScrollRect.SetBehaviourEnabled(true);
                }

                // Once a building is placed, CONFIRM is shown only when the base validity check
                // left _validTile set.
                if (newState == DragAndDropGhostStateIdentifier.PLACED_GHOST && _worldConfirmationUI != null && _levelInstanceService != null)
                {
                    _worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.CONFIRM, _validTile);
                }

                // Leaving the ghost clears the target building and the entry glow, so the next
                // drag starts from a clean list.
                if (newState == DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST)
                {
                    TargetBuildingId = BuildingIdentifier.NONE;
                    SetDraggedBuidOption(null);
                }
            }

            if (_currentSelectedItem != null)
            {
                if (_activeContainer != null)
                {
                    // The inventory list is locked only while dragging. Repositioning, unlike for
                    // buildings, keeps it scrollable.
                    _activeContainer.SetScrollRectEnabled(newState != DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
                }

                // Placed items get CONFIRM in the HOME instance and GIFT everywhere else, never
                // both.
                if (newState == DragAndDropGhostStateIdentifier.PLACED_GHOST && _worldConfirmationUI != null && _levelInstanceService != null)
                {
                    _worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.GIFT, _levelInstanceService.CurrentInstanceType != InstanceType.HOME);
                    _worldConfirmationUI.SetButtonTypeActive(WorldConfirmationUIButtonIdentifier.CONFIRM, _levelInstanceService.CurrentInstanceType == InstanceType.HOME);
                }
                else if (newState == DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST)
                {
                    // Ending the ghost clears the inventory item's glow, mirroring the
                    // build-option reset above.
                    SetDraggedInventoryItem(null);
                }
            }
        }
    }
}

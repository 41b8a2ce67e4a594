/*
 * Lays the player's inventory out as fixed-size pages of item widgets inside a horizontal scroll
 * view, and snaps that view to whole pages after each drag. Setup reads the inventory from the
 * player data service and filters each entry by category. It places widgets by a running slot
 * index across pages, pads the remaining slots with empty widgets and hides any leftovers. Pages
 * and widgets are cached and reused across calls. Drag start and end events from the scroll rect
 * feed SetTarget, which picks a 1-based page number and looks up its normalized x; LateUpdate then
 * eases the view there whenever no drag is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
    public class InventoryContainer : AvatarMonoBehaviour
    {
        /// <summary>
        /// Slot count per page; Setup maps slot index i to page i / this value using integer
        /// division, so a zero here would throw DivideByZeroException.
        /// </summary>
        [SerializeField]
        private int _maxAmountPerPage = 15;
        [SerializeField]
        private Transform _inventoryPageParent = null;
        [SerializeField]
        private LayoutElement _inventoryPagePrefab = null;
        [SerializeField]
        private InventoryItem _inventoryItemPrefab = null;
        [SerializeField]
        private Transform _paginationIndicatorParent = null;
        [SerializeField]
        private PaginationIndicatorItem _paginationIndicatorPrefab = null;
        [SerializeField]
        private AvatarScrollRect _scrollRect = null;
        /// <summary>
        /// Lerp factor per second used in LateUpdate: at 10 with a 1/60 s frame, the view closes
        /// about a sixth of the remaining gap each frame.
        /// </summary>
        [SerializeField]
        private float _stabilizationSpeed = 10f;
        /// <summary>
        /// Fraction of one page size a drag must exceed before it counts as a page turn in
        /// SetTarget.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float _scrollPagePercentageThreshold = 0.5f;
        /// <summary>
        /// Absolute x velocity of the scroll rect above which a release adds one extra page in
        /// SetTarget.
        /// </summary>
        [SerializeField]
        private float _pageTurnVelocityRequirement = 400f;

        public AvatarScrollRect ScrollRect { get { return _scrollRect; } }

        /// <summary>
        /// 1-based, matching the keys of _pagePositionLookup; Awake sets it to 1.
        /// </summary>
        private int _currentPageNumber = 0;
        private bool _isDragging = false;
        private float _normalizedPositionOnDragStart;
        /// <summary>
        /// Set to 1 / page count in AddNewPage; SetTarget measures drag distance in multiples of
        /// it.
        /// </summary>
        private float _normalizedPageSize;
        /// <summary>
        /// Position LateUpdate eases toward: x comes from _pagePositionLookup and y keeps the
        /// vertical position at release.
        /// </summary>
        private Vector2 _targetNormalizedPosition;
        /// <summary>
        /// Widgets indexed by slot number across all pages; SpawnItem returns the existing entry
        /// for a slot without reparenting it, so slot i stays on the page where it was first
        /// created.
        /// </summary>
        private List<InventoryItem> _cachedInventoryItems;
        private List<LayoutElement> _inventoryPages;
        private List<PaginationIndicatorItem> _paginationIndicators;
        /// <summary>
        /// Maps 1-based page number to normalized x, rebuilt every time a page is added.
        /// </summary>
        private Dictionary<int, float> _pagePositionLookup;
        /// <summary>
        /// These and _inventoryFilter hold Setup's last arguments so that OnInventoryChanged can
        /// rerun it with the same arguments.
        /// </summary>
        private Action<int> _inventoryItemPressedCallback;
        private Action<int, InventoryItem> _inventoryItemDraggedCallback;
        InventoryFilterTuple _inventoryFilter;

        private void Awake()
        {
            if (_scrollRect != null)
            {
                // Starts at the left edge and keeps the current vertical position.
                _targetNormalizedPosition = new Vector2(0, _scrollRect.normalizedPosition.y);
            }
            else
            {
                _targetNormalizedPosition = Vector2.zero;
            }

            _currentPageNumber = 1;

            // Subscribed for the component's whole lifetime and removed only in OnDestroy, so
            // inventory changes rebuild the layout even while the component is disabled.
            PlayerDataService.InventoryChanged += OnInventoryChanged;
        }

        private void OnEnable()
        {
            if (_scrollRect != null)
            {
                _scrollRect.BeginDrag += OnBeginDrag;
                _scrollRect.EndDrag += OnEndDrag;
            }

            // EndDrag is unsubscribed while the component is disabled, so a drag flag left set by
            // an interrupted drag is cleared here.
            _isDragging = false;
        }

        private void LateUpdate()
        {
            if (_scrollRect != null && !_isDragging)
            {
                // Vector2.Lerp clamps t to 1, so a very long frame snaps straight to the target
                // instead of overshooting.
                _scrollRect.normalizedPosition = Vector2.Lerp(_scrollRect.normalizedPosition, _targetNormalizedPosition, _stabilizationSpeed * Time.deltaTime);
            }
        }

        private void OnDisable()
        {
            if (_scrollRect != null)
            {
                _scrollRect.BeginDrag -= OnBeginDrag;
                _scrollRect.EndDrag -= OnEndDrag;
                // Snaps to the target so the page is already aligned when the component is enabled
                // again.
                _scrollRect.normalizedPosition = _targetNormalizedPosition;
            }
        }

        private void OnDestroy()
        {
            PlayerDataService.InventoryChanged -= OnInventoryChanged;
        }

        /**

         * Setup a standard inventory with a given set of filter data.
         * If given null for the filter data, the game inventory will be displayed.
         */
        public void Setup(InventoryFilterTuple filterData, Action<int> onInventoryItemPressedCallback, Action<int, InventoryItem> onInventoryItemDraggedCallback)
        {
            // Stored before the service check; OnInventoryChanged still returns early until a
            // Setup call gets past that check and creates the cache.
            _inventoryFilter = filterData;
            _inventoryItemDraggedCallback = onInventoryItemDraggedCallback;
            _inventoryItemPressedCallback = onInventoryItemPressedCallback;

            // setup data cache
            if (_playerDataService == null || _config == null)
            {
                Debug.LogError("Unable to Setup Inventory Container -- No PDS or Config available");
                return;
            }

            if (_cachedInventoryItems == null)
            {
                _cachedInventoryItems = new List<InventoryItem>();
            }

            // Make sure we have at least one page to function on
            if (_inventoryPages == null ||
                _inventoryPages.Count == 0)
            {
                // Guarantees that _inventoryPages[0] exists for the initial pageRoot below.
                AddNewPage();
            }

            var inventory = _playerDataService.GetInventory();
            int itemIndex = 0;
            int pageIndex = 0;
            Transform pageRoot = _inventoryPages[0].transform;
            InventoryItem inventoryItem = null;
            ItemConfigData itemConfig = null;
            ItemConfigData goldItemConfig = null;
            ItemConfigData gemsItemConfig = null;

            // Configs for these two ids are fetched only when the player holds them; otherwise
            // they stay null, IsItemAllowed rejects them, and nothing is injected.
            if (inventory.ContainsKey(251))
            {
                goldItemConfig = _config.GetItem(251);
            }

            if (inventory.ContainsKey(249))
            {
                gemsItemConfig = _config.GetItem(249);
            }

            // go through all items in inventory
            // continue until all pages are filled up
            foreach (KeyValuePair<int, int> entry in inventory)
            {
                itemConfig = _config.GetItem(entry.Key);
                // Entries with no config, a NONE category, or a category outside the filter take
                // no slot.
                if (!IsItemAllowed(itemConfig, filterData))
                    continue;

                // With 15 per page, slot 14 is on page 0 and slot 15 opens page 1.
                pageIndex = itemIndex / _maxAmountPerPage;
                while (pageIndex >= _inventoryPages.Count)
                {
                    int count = _inventoryPages.Count;
                    AddNewPage();

                    // if page count didn't change, error
                    if (_inventoryPages.Count == count)
                    {
                        Debug.LogError("Something is badly broken, aborting everything");
                        return;
                    }
                }

                pageRoot = _inventoryPages[pageIndex].transform;

                // see if we need to add gold / gems to the page
                if (itemIndex % _maxAmountPerPage == 0)
                {
                    // Runs whenever the next slot starts a page, including slot 0. With 15 per
                    // page and both ids allowed, they fill slots 0 and 1, then again slots 15 and
                    // 16 once another entry reaches page 1.
                    if (IsItemAllowed(goldItemConfig, filterData))
                    {
                        inventoryItem = SpawnItem(itemIndex, pageRoot);
                        GameObjectUtils.SetGameObjectActive(inventoryItem, true);

                        // The injected entries show an amount of 1 rather than the held value. A
                        // slot is consumed only when Setup succeeds; otherwise the same cached
                        // widget is handed to the next placement.
                        if (inventoryItem != null && inventoryItem.Setup(goldItemConfig, 1, onInventoryItemPressedCallback, onInventoryItemDraggedCallback))
                        {
                            itemIndex++;
                        }
                    }

                    if (IsItemAllowed(gemsItemConfig, filterData))
                    {
                        inventoryItem = SpawnItem(itemIndex, pageRoot);
                        GameObjectUtils.SetGameObjectActive(inventoryItem, true);

                        if (inventoryItem != null && inventoryItem.Setup(gemsItemConfig, 1, onInventoryItemPressedCallback, onInventoryItemDraggedCallback))
                        {
                            itemIndex++;
                        }
                    }
                }

                // continue to next loop for gold / gems items as we already displayed these
                if (entry.Key == 249 ||
                    entry.Key == 251)
                {
                    continue;
                }

                inventoryItem = SpawnItem(itemIndex, pageRoot);
                GameObjectUtils.SetGameObjectActive(inventoryItem, true);

                if (inventoryItem != null && inventoryItem.Setup(itemConfig, entry.Value, onInventoryItemPressedCallback, onInventoryItemDraggedCallback))
                {
                    itemIndex++;
                }
            }

            // Pages are never removed, so this pads every existing page: with 2 pages of 15 and 20
            // filled slots, slots 20 to 29 become empty widgets.
            int testcnt = _maxAmountPerPage * _inventoryPages.Count;
            while (itemIndex < testcnt)
            {
                inventoryItem = SpawnItem(itemIndex, pageRoot);
                if (inventoryItem != null)
                {
                    inventoryItem.SetupEmpty();
                    ++itemIndex;
                }
            }
            //also reset cached items not used
            for (; itemIndex < _cachedInventoryItems.Count; ++itemIndex)
            {
                // Hides cached widgets past the padded range instead of destroying them.
                GameObjectUtils.SetGameObjectActive(_cachedInventoryItems[itemIndex], false);
            }
            // Refreshes indicators so that any newly added page's indicator reflects the current
            // page.
            UpdatePaginationIndicators();
        }

        /// <summary>
        /// A null filter, a null category list or an empty one allows everything; the sanity check
        /// reads CategoryId, while the filter test uses Category.
        /// </summary>
        private bool IsItemAllowed(ItemConfigData itemData, InventoryFilterTuple filterData)
        {
            // check for weird data
            if (itemData == null || itemData.CategoryId == ItemCategoryIdentifier.NONE)
            {
                return false;
            }

            // no restrictions, allow everything
            if (filterData == null || 
                filterData.ItemCategories == null || 
                filterData.ItemCategories == null ||
                filterData.ItemCategories.Count == 0)
            {
                return true;
            }

            // if reached here, then referring to fields in filterData should be safe
            // see if this item entry matches our filter category
            return filterData.ItemCategories.Contains(itemData.Category);
        }

        private InventoryItem SpawnItem(int currentItemIndex, Transform currentPage)
        {
            // A cached widget is returned as-is, whichever page is passed in.
            if (currentItemIndex < _cachedInventoryItems.Count)
            {
                return _cachedInventoryItems[currentItemIndex];
            }

            // use the prefab, set all data and display
            var item = Instantiate(_inventoryItemPrefab);
            item.SetParent(currentPage, false);

            if (item != null)
            {
                _cachedInventoryItems.Add(item);
            }

            return item;
        }

        /// <summary>
        /// Rebuilds the position table and page size. It appends a numbered indicator, and shows
        /// the indicator row and enables horizontal scrolling only when there are two or more
        /// pages.
        /// </summary>
        private void AddNewPage()
        {
            if (_inventoryPages == null)
            {
                _inventoryPages = new List<LayoutElement>();
            }

            LayoutElement newPage = Instantiate(_inventoryPagePrefab);
            if (newPage != null)
            {
                _inventoryPages.Add(newPage);
                newPage.SetParent(_inventoryPageParent, false);

                UpdatePositionLookup();

                _normalizedPageSize = 1f / (float)_inventoryPages.Count;

                if (_paginationIndicators == null)
                {
                    _paginationIndicators = new List<PaginationIndicatorItem>();
                }

                PaginationIndicatorItem indicator = Instantiate(_paginationIndicatorPrefab);
                if (indicator != null)
                {
                    // The indicator's number is the new page count, which is the new page's
                    // 1-based number.
                    indicator.Setup(_inventoryPages.Count);
                    indicator.SetGameObjectActive(true);
                    indicator.SetParent(_paginationIndicatorParent, false);
                    _paginationIndicators.Add(indicator);
                }

                bool isMultiPage = _inventoryPages.Count > 1;

                _paginationIndicatorParent.SetGameObjectActive(isMultiPage);
                if (_scrollRect != null)
                {
                    _scrollRect.horizontal = isMultiPage;
                }
            }
        }

        private void UpdatePositionLookup()
        {
            if (_pagePositionLookup == null)
            {
                _pagePositionLookup = new Dictionary<int, float>();
            }

            if (_inventoryPages == null ||
                _inventoryPages.Count == 0)
            {
                return;
            }

            _pagePositionLookup.Clear();
            // edge case, only one page
            if (_inventoryPages.Count == 1)
            {
                // A lone page sits at x = 0; the spacing formula below would divide by zero here.
                _pagePositionLookup.Add(1, 0);
            }
            else
            {
                // spread things out from 0 to 1
                int page = 1;
                // With 5 pages the step is 0.25, so pages 1 to 5 sit at 0, 0.25, 0.5, 0.75 and 1.
                float normalizedPageSize = 1f / (float)(_inventoryPages.Count - 1);
                for (int i = 0; i < _inventoryPages.Count; ++i)
                {
                    _pagePositionLookup.Add(page, normalizedPageSize * i);
                    ++page;
                }
            }
        }

        public void SetScrollRectEnabled(bool enabled)
        {
            if (_scrollRect != null)
            {
                _scrollRect.enabled = enabled;
            }
        }

        private void OnBeginDrag(Vector2 normalizedPosition)
        {
            // Pauses the easing in LateUpdate for the length of the drag.
            _isDragging = true;
            _normalizedPositionOnDragStart = normalizedPosition.x;
        }

        private void OnEndDrag(Vector2 normalizedPosition)
        {
            _isDragging = false;
            if (_scrollRect != null && _scrollRect.content != null)
            {
                // Positive when normalized x grew during the drag.
                float scrollAmount = normalizedPosition.x - _normalizedPositionOnDragStart;
                SetTarget(normalizedPosition, scrollAmount);
            }
        }

        private void SetTarget(Vector2 normalizedPosition, float scrollAmount)
        {
            // With 5 pages the page size is 0.2, and a threshold of 0.5 gives a bar of 0.1. A drag
            // of 0.35 turns 1 page, and its excess of 0.25 holds one more full page size, so
            // pageTurn becomes 2; a drag of 0.05 turns none.
            if (Mathf.Abs(scrollAmount) > _normalizedPageSize * _scrollPagePercentageThreshold)
            {
                int pageTurn = (int)Mathf.Sign(scrollAmount);

                float normalizedThresholdDifference = Mathf.Abs(scrollAmount) - _normalizedPageSize * _scrollPagePercentageThreshold;
                pageTurn += Mathf.FloorToInt(normalizedThresholdDifference / _normalizedPageSize) * pageTurn;

                _currentPageNumber += pageTurn;
            }

            if (Mathf.Abs(_scrollRect.velocity.x) > _pageTurnVelocityRequirement)
            {
                // A fast release adds one page against the sign of the x velocity, on top of any
                // turn from drag distance.
                _currentPageNumber += Mathf.RoundToInt(-Mathf.Sign(_scrollRect.velocity.x));
            }

            // Clamped to the range 1 to page count so the lookup below always finds its key.
            _currentPageNumber = Mathf.Clamp(_currentPageNumber, 1, _pagePositionLookup.Count);
            _targetNormalizedPosition = new Vector2(_pagePositionLookup[_currentPageNumber], normalizedPosition.y);

            UpdatePaginationIndicators();
        }

        private void UpdatePaginationIndicators()
        {
            if (_paginationIndicators == null || _paginationIndicators.Count == 0)
            {
                return;
            }

            foreach (PaginationIndicatorItem indicator in _paginationIndicators)
            {
                // Each indicator is given the current page number and sets its own state from it.
                indicator.Toggle(_currentPageNumber);
            }
        }

        /// <summary>
        /// Skips the rebuild only for a positive change to an id already shown by an enabled
        /// widget; zero or negative changes, and new ids, rerun Setup.
        /// </summary>
        private void OnInventoryChanged(int itemId, int itemAmount)
        {
            // No successful Setup yet, so there is no layout to refresh.
            if (_cachedInventoryItems == null)
            {
                return;
            }

            // if we have changed amount > 0, and it already exists in the icons, just abort
            // since we know the player isn't actually adding brand new items
            if (itemAmount > 0)
            {
                // get all current visible inventory items
                // get all of our cached inventory widgets
                for (int i = 0; i < _cachedInventoryItems.Count; ++i)
                {
                    if (_cachedInventoryItems[i] == null ||
                       _cachedInventoryItems[i].enabled == false)
                    {
                        continue;
                    }

                    if (_cachedInventoryItems[i].CurrentItemID == itemId)
                    {
                        // already in inventory, don't worry about it
                        return;
                    }
                }
            }

            // otherwise just reload the entire inventory
            // this could be rather expensive though
            Setup(_inventoryFilter, _inventoryItemPressedCallback, _inventoryItemDraggedCallback);
        }
    }
}

/*
 * Lists the items a market stall sells in a horizontally scrolling row of reused views under a
 * building info header. SetupItems remembers the stall's building and fills, hides and counts the
 * views. It turns horizontal scrolling on only when the count passes a threshold. Each view calls
 * back into PurchaseItem, which spends currency from player data. Only on success does it grant
 * the sold item, show a floating indicator at the building, record the transaction and start a fly
 * effect. Close forgets the building.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class MarketStallPanel : BasePanel
    {
        [SerializeField]
        private BuildingInfoItem _buildingInfoPrefab;
        [SerializeField]
        private Transform _buildingInfoParent;
        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private MarketStallItem _marketStallItemPrefab;
        [SerializeField]
        private Transform _marketStallItemParent;

        /// <summary>
        /// With the default of 3, four active items enable scrolling and three do not.
        /// </summary>
        [SerializeField]
        private int _maxItemsWithoutScrolling = 3;

        /// <summary>
        /// The pool only grows; surplus views are deactivated, never destroyed.
        /// </summary>
        private List<MarketStallItem> _cachedMarketStallItems;

        /// <summary>
        /// This supplies the world position for purchase indicators. While it is null, PurchaseItem
        /// skips the indicator.
        /// </summary>
        private Transform _currentBuildingTransform;

        private BuildingInfoItem _buildingInfo;
        #region MONOBEHAVIOUR FUNCTIONS
        
        /// <summary>
        /// The header is created once for the panel's lifetime and reused by every setup.
        /// </summary>
        private void Awake()
        {
            // Add Building Info Item
            _buildingInfo = Instantiate(_buildingInfoPrefab);
            _buildingInfo.SetParent(_buildingInfoParent, false);
            if (_buildingInfo != null)
            {
                RectTransform rectTrans = _buildingInfo.transform as RectTransform;
                if (rectTrans != null)
                {
                    // Zeroing places the header exactly at its parent's anchor, whatever position
                    // the prefab carried.
                    rectTrans.anchoredPosition = Vector2.zero;
                }
            }
        }

        #endregion // MONOBEHAVIOUR FUNCTIONS


        #region BASE PANEL INTERFACE

        public override void Close()
        {
            base.Close();

            // Clearing this means a purchase after closing spawns no indicator at a stale
            // building.
            _currentBuildingTransform = null;
        }

        #endregion // BASE PANEL INTERFACE


        ///<summary>
        ///Initialized the Panel by setting up item prefabs based on the input Item list
        ///<param name="soldItems">List of items to populate</param>
        ///</summary>
        public void SetupItems(ItemSyncList soldItems, string stallName, Transform buildingTransform)
        {
            _currentBuildingTransform = buildingTransform;

            if (_cachedMarketStallItems == null)
            {
                _cachedMarketStallItems = new List<MarketStallItem>();
            }
            
            // Repurpose inactive objects to minimize Instantiation overhead
            int i = 0;
            MarketStallItem currentItem = null;
            int activeItemCount = 0;
            // i advances only when a view accepts its item. For example, if items A, B and C are
            // given and B's setup fails, A uses view 0, B is rejected by view 1, and C is placed
            // in view 1, so no gap appears.
            foreach (ItemTuple item in soldItems)
            {
                if (i < _cachedMarketStallItems.Count)
                {
                    currentItem = _cachedMarketStallItems[i];
                }
                else
                {
                    currentItem = Instantiate(_marketStallItemPrefab);
                    if (currentItem != null)
                    {
                        currentItem.SetParent(_marketStallItemParent, false);

                        _cachedMarketStallItems.Add(currentItem);
                    }
                }

                // The view is activated before Setup. A view that rejects its item and is not
                // reused gets deactivated by the loop below.
                currentItem?.SetGameObjectActive(true);
                if (currentItem != null && currentItem.Setup(item, PurchaseItem))
                {
                    i++;
                    activeItemCount++;
                }
            }

            // Hide remaining Stall Objects
            for (; i < _cachedMarketStallItems.Count; i++)
            {
                _cachedMarketStallItems[i].SetGameObjectActive(false);
            }
            
            if (_buildingInfo != null)
            {
                _buildingInfo.SetBuildingInfo(stallName);
            }

            // Update Scroll Rect horizontal scrolling based on how many items there are
            if (_scrollRect == null)
            {
                Debug.LogWarning("MarketStallPanel -- No Scroll Rect has been assigned, weird behaviour might occur");
            }
            else
            {
                _scrollRect.horizontal = activeItemCount > _maxItemsWithoutScrolling;
                // Resetting to the left edge makes a refreshed list start at its first item
                // instead of the previous scroll offset.
                _scrollRect.horizontalNormalizedPosition = 0f;
            }
        }


        #region EVENT HANDLING

        /// <summary>
        /// The views supply both tuples, so the price and the reward both come from the item that
        /// was clicked.
        /// </summary>
        private void PurchaseItem(ItemTuple soldItem, ItemTuple currencyItem)
        {
            if (_playerDataService == null)
            {
                return;
            }

            // Execute purchase if enough resources are available
            if (_playerDataService.RemoveItem(currencyItem.Id, currencyItem.Value))
            {
                _playerDataService.AddItem(soldItem.Id, soldItem.Value);
                if (_currentBuildingTransform != null && _floatingUIManager != null)
                {
                    // The indicator appears at the stall's world position with the sold item.
                    _floatingUIManager.SpawnItemCollectionIndicator(_currentBuildingTransform.position, soldItem);
                }

                if (_events == null)
                {
                    Debug.LogWarning("Unable to Log Market Stall purchase event -- No access to Game Event Service");
                }
                else
                {
                    // Each single-entry list maps an item id to an amount, currency on one side
                    // and goods on the other.
                    List<KeyValueTuple> currency = new List<KeyValueTuple>() { new KeyValueTuple() { Key = currencyItem.Id, Value = currencyItem.Value } };
                    List<KeyValueTuple> items = new List<KeyValueTuple>() { new KeyValueTuple() { Key = soldItem.Id, Value = soldItem.Value } };
                    
                    // Transaction
                    _events.RecordVirtualTransaction(TransactionSource.MARKET_STAND, TransactionTarget.ITEM, items, currency);
                    
                    // UI FX
                    _uifxManager.InitiateItemFlyFX(_currentBuildingTransform, soldItem, ItemFlyTargetIdentifier.COIN_LABEL, true);
                }
            }
        }

        #endregion // EVENT HANDLING
    }
}

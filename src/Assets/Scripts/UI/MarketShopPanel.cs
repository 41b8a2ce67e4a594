/*
 * Shows one market shop's sales in a list of reused item views and keeps their prices current.
 * SetupMarketShopInfo binds the panel to a shop, maps each sale id to its view and subscribes to
 * the shop's sale-update and price-factor-reset events. Close and OnDestroy drop those
 * subscriptions. Purchases go through the building action handler, and its callback stores the
 * returned price factor. A shown price is the sale's base currency amount times that sale's
 * factor, rounded, with 1 used when no factor is stored.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class MarketShopPanel : BasePanel
    {
        [SerializeField]
        private TextMeshProUGUI _marketShopNameLabel;
        [SerializeField]
        private MarketShopItem _marketShopItemPrefab;
        [SerializeField]
        private Transform _marketShopItemParent;

        /// <summary>
        /// This is non-null exactly while the panel is subscribed to this shop's events.
        /// </summary>
        private MarketShopBuilding _marketShop;
        private List<MarketShopItem> _cachedMarketShopItems;
        /// <summary>
        /// Rebuilt on every setup; if two sales share an id, the later view wins and receives that
        /// id's updates.
        /// </summary>
        private Dictionary<int, MarketShopItem> _marketShopItemLookup;
        /// <summary>
        /// This holds the caller's dictionary itself, not a copy, so factors written here also
        /// appear in the caller's dictionary.
        /// </summary>
        private Dictionary<int, float> _priceFactors;

        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(MarketShopPanel));


        #region MONOBEHAVIOUR FUNCTIONS
        
        private void OnDestroy()
        {
            // Make sure to unsubscribe from update event when destroyed
            if (_marketShop != null)
            {
                // The shop's events keep references to these handlers, so without this the shop
                // would keep invoking them on a destroyed panel.
                _marketShop.SaleDataUpdated -= OnSaleDataUpdated;
                _marketShop.EventSaleSlotPriceFactorReset -= OnSaleSlotPriceFactorReset;
                _marketShop = null;
            }
        }

        #endregion // MONOBEHAVIOUR FUNCTIONS


        #region BASE PANEL INTERFACE

        public override void Close()
        {
            base.Close();
            // Make sure to unsubscribe from update event when deactivated
            if (_marketShop != null)
            {
                _marketShop.SaleDataUpdated -= OnSaleDataUpdated;
                _marketShop.EventSaleSlotPriceFactorReset -= OnSaleSlotPriceFactorReset;
                _marketShop = null;
            }
        }

        #endregion // BASE PANEL INTERFACE

        
        public void SetupMarketShopInfo(MarketShopBuilding marketShop, Dictionary<int, float> priceFactors)
        {
            // Stored before the checks below, so even a setup that returns early replaces the
            // factors.
            _priceFactors = priceFactors;

            if (marketShop == null)
            {
                _logger.Error("Attempted to Setup Market Shop Panel with a null Market Shop");
                return;
            }

            if (_marketShopItemPrefab == null || _marketShopItemParent == null)
            {
                _logger.Error("Missing references for Market Shop Item populating");
                return;
            }

            // Make sure we update the subscription to the new event
            if (_marketShop != null)
            {
                // Removing from the previous shop first also covers calling setup again with the
                // same shop: without it, each handler would be attached twice and run twice per
                // event.
                _marketShop.SaleDataUpdated -= OnSaleDataUpdated;
                _marketShop.EventSaleSlotPriceFactorReset -= OnSaleSlotPriceFactorReset;
            }
            _marketShop = marketShop;
            UIUtils.SetText(_marketShopNameLabel, marketShop.MarketShopName);

            if (_cachedMarketShopItems == null)
            {
                _cachedMarketShopItems = new List<MarketShopItem>();
            }

            if (_marketShopItemLookup == null)
            {
                _marketShopItemLookup = new Dictionary<int, MarketShopItem>();
            }
            // Cleared because pooled views get reassigned, and stale ids would otherwise route
            // updates to a view now showing a different sale.
            _marketShopItemLookup.Clear();
            
            // Repurpose inactive objects to minimize Instantiation overhead
            int i = 0;
            // j walks the sales while i counts views actually used. For example, with 5 pooled
            // views and 3 sales, views 0 to 2 are reused and 3 to 4 are hidden below. With 7
            // sales, 2 new views are created.
            for (int j = 0; j < marketShop.SaleList.Count; j++)
            {
                MarketShopItem currentItem;
                var sale = marketShop.SaleList[j];
                if (i < _cachedMarketShopItems.Count)
                {
                    currentItem = _cachedMarketShopItems[i];
                }
                else
                {
                    currentItem = Instantiate(_marketShopItemPrefab);
                    if (currentItem != null)
                    {
                        currentItem.SetParent(_marketShopItemParent, false);

                        _cachedMarketShopItems.Add(currentItem);
                    }
                }

                if (currentItem != null)
                {
                    currentItem.SetGameObjectActive(true);

                    _marketShopItemLookup[sale.SaleId] = currentItem;

                    if (!_priceFactors.TryGetValue(sale.SaleId, out var priceFactor))
                    {
                        priceFactor = 1f;
                    }
                    // currentItem and sale are declared inside the loop, so each closure captures
                    // its own pair, not the last iteration's.
                    currentItem.Setup(sale, marketShop, priceFactor, () => PurchaseItem(currentItem, sale, marketShop));
                    i++;
                }
            }

            // Hide remaining Stall Objects
            for (; i < _cachedMarketShopItems.Count; i++)
            {
                // Hidden views stay in the pool for the next setup.
                _cachedMarketShopItems[i].SetGameObjectActive(false);
            }

            // Make sure we only update the new Event
            _marketShop.SaleDataUpdated += OnSaleDataUpdated;
            _marketShop.EventSaleSlotPriceFactorReset += OnSaleSlotPriceFactorReset;
        }


        #region EVENT HANDLING

        /// <summary>
        /// The button stays disabled until the handler's callback runs. The callback then rebinds
        /// it to this same method, so every purchase is one request at a time per item.
        /// </summary>
        private void PurchaseItem(MarketShopItem item, SyncedSaleData saleData, MarketShopBuilding marketShop)
        {
            if (_buildingActionHandler == null)
            {
                _logger.Error("Unable to access Building Action Handler");
            }

            item.DisablePurchaseButton();

            _buildingActionHandler.PurchaseMarketShopItem(marketShop, saleData.SaleId, false, (successful, updatedPriceFactor, updatedPrice) =>
            {
                if (_priceFactors == null)
                {
                    _priceFactors = new Dictionary<int, float>();
                }
                // Later sale updates read this factor, so the price stays consistent with what the
                // handler returned.
                _priceFactors[saleData.SaleId] = updatedPriceFactor;
                item.UpdateCurrencyLabel(saleData, updatedPrice);
                // Re-enable button afterwards
                item.SetupPurchaseItemButton(() => PurchaseItem(item, saleData, marketShop));
            });
        }
        
        private void OnSaleDataUpdated(SyncedSaleData saleData)
        {
            // Updates for sales not shown in the current list are logged and ignored.
            if (_marketShopItemLookup == null || !_marketShopItemLookup.ContainsKey(saleData.SaleId))
            {
                _logger.Error("Sale Data not found from Market Shop Item Lookup");
                return;
            }

            // Perform item swap
            float priceFactor;
            if (_priceFactors == null || !_priceFactors.TryGetValue(saleData.SaleId, out priceFactor))
            {
                priceFactor = 1f;
            }
            _marketShopItemLookup[saleData.SaleId].UpdateData(saleData);
            // For example, a base amount of 80 with a stored factor of 1.5 shows 120.
            _marketShopItemLookup[saleData.SaleId].UpdateCurrencyLabel(saleData, Mathf.RoundToInt(saleData.CurrencyItemAmount * priceFactor));
        }

        private void OnSaleSlotPriceFactorReset(SyncedSaleData saleData)
        {
            if (_priceFactors == null)
            {
                _priceFactors = new Dictionary<int, float>();
            }
            // Resetting to 1 and then reusing the update path redraws the item at its base price.
            _priceFactors[saleData.SaleId] = 1f;

            // Update Item -- Refresh Currency Required amount
            OnSaleDataUpdated(saleData);
        }

        #endregion // EVENT HANDLING
    }
}

/*
 * Shows store products for one category at a time as a pooled list of item views, and starts
 * purchases from them. Setup subscribes to tab changes and gacha box events and loads the default
 * category the first time the panel opens. Each tab change goes through ChangeCategory, which
 * rebuilds the list from the store service. A purchase subscribes to the completion event for that
 * purchase only. Receiving a gacha box switches to the reward screen and comes back to the store
 * when that screen's callback runs, and Close removes the subscriptions that Setup and Purchase
 * added.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    public class StorePanel : BasePanel
    {
        [SerializeField]
        private TabContainer _tabs;

        [SerializeField]
        private Transform _storeItemParent;

        [SerializeField]
        private StoreItem _storeItemPrefab;

        [SerializeField]
        private ProductCategoryIdentifier _defaultCategory;

        [SerializeField]
        private GameObject _purchaseInProgressIndicator;

        /// <summary>
        /// Pool of every item view created so far; it only grows, and views beyond the current
        /// product count are hidden rather than destroyed.
        /// </summary>
        private List<StoreItem> _cachedStoreItems;

        /// <summary>
        /// NONE marks that no category has been loaded yet, so Setup applies the default only on
        /// the first open; later opens keep the last category without rebuilding the list.
        /// </summary>
        private ProductCategoryIdentifier _currentCategory = ProductCategoryIdentifier.NONE;

        /// <summary>
        /// Tabs are initialised once per instance here, while Setup only subscribes to their
        /// TabChanged event.
        /// </summary>
        private void Awake()
        {
            if (_tabs == null)
            {
                Debug.LogError("StorePanel -- No Tab Container has been assigned");
                return;
            }

            _tabs.Init();
        }

        public override void Setup()
        {
            base.Setup();

            if (_tabs != null)
            {
                _tabs.TabChanged += OnTabChanged;
            }

            _purchaseInProgressIndicator.SetGameObjectActive(false);

            if (_currentCategory == ProductCategoryIdentifier.NONE)
            {
                ChangeCategory((int)_defaultCategory);
            }

            PlayerDataService.GachaBoxReceived += OnGachaBoxReceived;
        }

        public override void Close()
        {
            base.Close();

            if (_tabs != null)
            {
                _tabs.TabChanged -= OnTabChanged;
            }

            if (_storeService != null)
            {
                _storeService.PurchaseComplete -= OnPurchaseComplete;
            }

            PlayerDataService.GachaBoxReceived -= OnGachaBoxReceived;
        }

        public void ChangeCategory(int categoryId)
        {
            // Selecting the current category again does nothing, so clicking the active tab does
            // not rebuild the list.
            if (categoryId == (int)_currentCategory)
            {
                return;
            }

            _currentCategory = (ProductCategoryIdentifier) categoryId;

            UpdateStoreItems();
        }

        private void UpdateStoreItems()
        {
            if (_storeService == null)
            {
                Debug.LogError("StorePanel -- Fatal Error, no access to Store Service");
                return;
            }

            if (_cachedStoreItems == null)
            {
                _cachedStoreItems = new List<StoreItem>();
            }

            // Walks the category's products and fills pool slots in order, reusing the cached view
            // at index activeStoreItems when it exists and instantiating a new one otherwise.
            List<ProductConfigData> categoryProducts = _storeService.GetProductsFromCategory(_currentCategory);
            int activeStoreItems = 0;
            {
                StoreItem storeItem = null;
                foreach (ProductConfigData product in categoryProducts)
                {
                    if (activeStoreItems < _cachedStoreItems.Count)
                    {
                        storeItem = _cachedStoreItems[activeStoreItems];
                    }
                    else
                    {
                        storeItem = Instantiate(_storeItemPrefab);
                        if (storeItem != null)
                        {
                            storeItem.SetParent(_storeItemParent, false);
                            _cachedStoreItems.Add(storeItem);
                        }
                    }

                    // A view counts as used only when its Setup accepts the product; a rejected
                    // view keeps its slot index, so the next product reuses it. With 3 products
                    // where the second is rejected, views 0 and 1 end up active and view 2 is
                    // hidden if it exists.
                    if (storeItem != null && storeItem.Setup(product, Purchase))
                    {
                        storeItem.SetGameObjectActive(true);
                        activeStoreItems++;
                    }
                }
            }

            // Hides every pooled view past the last used slot; switching from a 5-product category
            // to a 2-product one hides views 2 to 4.
            for (; activeStoreItems < _cachedStoreItems.Count; activeStoreItems++)
            {
                _cachedStoreItems[activeStoreItems].SetGameObjectActive(false);
            }
        }

        /// <summary>
        /// Passed to each item as its purchase callback; the completion handler is attached for
        /// each purchase and removed in OnPurchaseComplete or Close.
        /// </summary>
        private void Purchase(ProductConfigData product)
        {
            _storeService.PurchaseComplete += OnPurchaseComplete;
            _storeService.Purchase(product.PurchaseType, product.Id);
        }

        /// <summary>
        /// Runs for any purchase result and unsubscribes itself, so the panel reacts only once for
        /// each Purchase call.
        /// </summary>
        private void OnPurchaseComplete(int productId, PurchaseResult result)
        {
            _storeService.PurchaseComplete -= OnPurchaseComplete;
            _purchaseInProgressIndicator.SetGameObjectActive(false);
        }

        private void OnTabChanged(TabContainer.Tab tab, int tabIndex)
        {
            ChangeCategory(tab.TabId);
        }

        /// <summary>
        /// The reward screen's completion callback reopens the store panel, which brings the player
        /// back here after the box contents have been shown.
        /// </summary>
        private void OnGachaBoxReceived(GachaBoxConfigData gachaBox, List<ItemTuple> receivedItems)
        {
            if (_panelManager == null)
            {
                Debug.LogError("StorePanel -- No access to PanelManager");
                return;
            }

            RewardScreenPanel rewardScreenPanel = _panelManager.ShowPanel(PanelViewIdentifier.REWARD_SCREEN) as RewardScreenPanel;
            if (rewardScreenPanel == null)
            {
                Debug.LogError("StoreScreen -- No Reward Screen found");
                return;
            }

            rewardScreenPanel.ShowRewardBox(new RewardBoxContentTuple { RewardBoxType = gachaBox.BoxType, Contents = receivedItems }, delegate
            {
                _panelManager.ShowPanel(PanelViewIdentifier.STORE, false);
            });
        }
    }
}

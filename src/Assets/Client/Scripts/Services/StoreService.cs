/*
 * Runs the in-game store: it holds the product catalog and carries out purchases paid with virtual
 * currency, real-money IAP or watched ads. OnSessionInfoReceived rebuilds the catalog from
 * validated config data. While the service is not yet online, it also creates the IAP provider
 * with the IAP product ids. OnInitializationComplete then creates the receipt API client and sets
 * the status to ONLINE. Purchase dispatches on the purchase type. Virtual purchases are granted at
 * once, IAP results return through ValidateIAPPurchase and OnPurchaseComplete, and ad purchases
 * complete when the ad is watched. Every path grants through ProcessPurchase, which charges
 * currency, adds items through PlayerDataService and logs analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DraroZo.Avatar;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Rest.API.Api;
using DraroZo.Services.Rest.API.Model;
using DraroZo.Services.Shared;
using DraroZo.Services.Utils;

namespace DraroZo.Services.Client 
{
    public class StoreService : BaseService, IGameService, IRequireService<PlayerDataService>, IRequireService<IAnalyticsService>, IRequireService<IAdsService>, IRequireService<BaseGameConfigurationService>, IRequireSessionInfo
    {
        /// <summary>
        /// productId is the store product Id, or -1 when an IAP result could not be matched to any
        /// catalog entry.
        /// </summary>
        public delegate void PurchaseEventHandler(int productId, PurchaseResult result);
        public event PurchaseEventHandler PurchaseComplete;

        // Service Links
        private PlayerDataService _playerDataService;
        /// <summary>
        /// Created once, in the first OnSessionInfoReceived that runs while the status is OFFLINE
        /// or NOT_INITIALIZED; it stays null before that.
        /// </summary>
        private IIAPProvider _iapProvider;
        private IAnalyticsService _analytics;
        private IAdsService _adsService;
        /// <summary>
        /// Read only by GetProductData, to turn item ids into names and categories for analytics.
        /// </summary>
        private BaseGameConfigurationService _config;

        // Config Data
        private Dictionary<int, ProductConfigData> _products;

        // Ads Watching
        private AdEventHandler _adWatchedHandler;

        // Purchase API
        private PurchaseApi _purchaseApi;

        /// <summary>
        /// Static, so every StoreService instance writes through the same logger.
        /// </summary>
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(StoreService));

        public override void Initialize()
        {
            // Nothing for Now
        }

        public override void GoOnline()
        {
            // Nothing for Now
        }

        public override void GoOffline()
        {
            // Nothing for Now
        }

        public override Type GetIType()
        {
            return typeof(StoreService);
        }

        public void LinkService(PlayerDataService playerDataService)
        {
            _playerDataService = playerDataService;
        }

        public void LinkService(IAnalyticsService analytics)
        {
            _analytics = analytics;
        }

        public void LinkService(IAdsService adsService)
        {
            _adsService = adsService;
        }

        public void LinkService(BaseGameConfigurationService config)
        {
            _config = config;
        }

        /// <summary>
        /// An invalid session, or one without config, leaves the current catalog and IAP state
        /// untouched.
        /// </summary>
        public void OnSessionInfoReceived(SessionInfo sessionInfo, bool initial)
        {
            if (!sessionInfo.IsValid || sessionInfo.Config == null)
            {
                return;
            }

            if (_products == null)
            {
                _products = new Dictionary<int, ProductConfigData>();
            }

            // The snapshot lets a failure partway through restore the whole previous catalog
            // instead of a partial one. For example, with a catalog of ids {1, 2} and new data
            // containing id 7 twice, Add throws on the second 7, and the catalog reverts to {1,
            // 2}. A null StoreProductData list throws in the foreach and is restored the same way.
            var previousData = new Dictionary<int, ProductConfigData>(_products);
            try
            {
                var backupData = sessionInfo.Config.StoreProductData;

                _products.Clear();
                // Now we populate the list, if we find any errors we'll revert back to the previous data
                foreach (var product in backupData)
                {
                    // Entries that fail validation are skipped without a rollback. Unavailable
                    // products are dropped silently, and the other failures are logged.
                    if (!ValidateProductData(product))
                    {
                        continue;
                    }
                    _products.Add(product.Id, product);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("Unable to update Store Items - Exception {0}", ex.ToString());
                _products = previousData;
            }

            // initializing IAPs here
            if (_status == ServiceStatus.OFFLINE || _status == ServiceStatus.NOT_INITIALIZED)
            {
                _logger.Info("Initializing IAPs");
                var iapList = new List<string>();
                foreach (var product in _products.Values)
                {
                    if (product.PurchaseType != PurchaseTypeIdentifier.IAP)
                    {
                        continue;
                    }

                    iapList.Add(product.IAPProductId);
                }

                if (_iapProvider == null)
                {
                    // GOING_ONLINE marks the pending start that OnInitializationComplete checks
                    // before switching to ONLINE.
                    ChangeStatus(ServiceStatus.GOING_ONLINE);
                    _iapProvider = new UnityIAPProvider();
                    _iapProvider.PurchaseComplete += OnPurchaseComplete;
                    _iapProvider.InitializationComplete += OnInitializationComplete;
                    // Both handlers are attached before Initialize, so a completion raised during
                    // the call is still seen. ValidateIAPPurchase is handed over as the receipt
                    // check.
                    _iapProvider.Initialize(iapList.ToArray(), ValidateIAPPurchase, _analytics);
                }
            } else {
                _logger.Info("Already Online, no need to re-initialize IAPs");
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the catalog. _products is
        /// null until the first valid session info, so call this only after one has arrived.
        /// </summary>
        public List<ProductConfigData> GetAllProducts()
        {
            return new List<ProductConfigData>(_products.Values);
        }

        /// <summary>
        /// Linear scan over the catalog; the results follow the dictionary's value order.
        /// </summary>
        public List<ProductConfigData> GetProductsFromCategory(ProductCategoryIdentifier category)
        {
            // Temporary Brute Force Approach
            var products = new List<ProductConfigData>();
            foreach (var product in _products.Values)
            {
                if (product.Category == category)
                {
                    products.Add(product);
                }
            }

            return products;
        }

        /// <summary>
        /// Returns null both when the provider is not ready and when the id is unknown; only the
        /// log tells the two cases apart.
        /// </summary>
        public IAPData GetIAPData(string iapProductId)
        {
            if (_iapProvider == null || !_iapProvider.IsAvailable)
            {
                _logger.Error("Tried to get IAP Data but service doesn't have access to IAP Provider");
                return null;
            }

            var data = _iapProvider.RetrieveProduct(iapProductId);
            if (data == null)
            {
                _logger.ErrorFormat("No IAP Data found with IAP Product ID {0}", iapProductId);
            }

            return data;
        }

        /// <summary>
        /// An unknown id is reported as ERROR synchronously, before any purchase type is
        /// considered.
        /// </summary>
        public void Purchase(PurchaseTypeIdentifier purchaseType, int productId)
        {
            if (!_products.ContainsKey(productId))
            {
                _logger.ErrorFormat("Tried to make a purchase of type {0} with product ID {1}, but no store data found with that ID", purchaseType, productId);
                if (PurchaseComplete != null)
                {
                    PurchaseComplete.Invoke(productId, PurchaseResult.ERROR);
                }
                return;
            }

            var product = _products[productId];
            switch (purchaseType)
            {
                case PurchaseTypeIdentifier.VIRTUAL:
                    // Virtual purchases finish inside this call: the currency is charged, the
                    // product is granted and the result is raised at once.
                    var result = ProcessPurchase(productId) ? PurchaseResult.SUCCESSFUL : PurchaseResult.FAILED;
                    if (PurchaseComplete != null)
                    {
                        PurchaseComplete.Invoke(productId, result);
                    }
                    break;
                case PurchaseTypeIdentifier.IAP:
                    // IAP needs the ONLINE status, which only a successful
                    // OnInitializationComplete sets. The outcome arrives later through
                    // OnPurchaseComplete.
                    if (_status != ServiceStatus.ONLINE || _iapProvider == null || !_iapProvider.IsAvailable)
                    {
                        _logger.ErrorFormat("Fatal Error when doing an IAP, no access to IAP Provider - Status {0} - IAP Provider accessible {1} - IAP Provider available {2}", _status, (_iapProvider != null), _iapProvider != null ? _iapProvider.IsAvailable.ToString() : "N/A");
                        if (PurchaseComplete != null)
                        {
                            PurchaseComplete.Invoke(productId, PurchaseResult.ERROR);
                        }
                    } else {
                        _iapProvider.PurchaseProduct(product.IAPProductId);
                    }
                    break;
                case PurchaseTypeIdentifier.AD:
                    if (_adsService == null)
                    {
                        _logger.Error("Fatal Error when doing an Ad Purchase, no access to Ads Service");
                        if (PurchaseComplete != null)
                        {
                            PurchaseComplete.Invoke(productId, PurchaseResult.ERROR);
                        }
                    } else if (_adWatchedHandler != null) {
                        _logger.Warn("Trying to watch a duplicate ad, waiting for previous to complete");
                    } else {
                        // The handler removes itself before granting, so one ad result grants at
                        // most once. Clearing the field lets the next ad purchase start. Only a
                        // WATCHED status grants the product. On this path the grant result goes
                        // only to ProcessPurchase's logging, and PurchaseComplete is not raised.
                        _adWatchedHandler = (AdViewStatus status) => 
                        {
                            _adsService.AdWatched -= _adWatchedHandler;
                            if (status == AdViewStatus.WATCHED)
                            {
                                ProcessPurchase(productId);
                            }
                            _adWatchedHandler = null;
                        };
                        _adsService.AdWatched += _adWatchedHandler;
                        _adsService.ShowAd("store", "coinpack");
                    }
                    break;
                default:
                    _logger.ErrorFormat("Trying to perform a purchase of type {0} which doesn't have handling", purchaseType);
                    break;
            }
        }

        /// <summary>
        /// The server check is skipped when the service is not ONLINE or when running in the
        /// editor. In that case the purchase is finalized as valid on the main thread one frame
        /// later.
        /// </summary>
        private void ValidateIAPPurchase(string productId, string currency, decimal amount, string receipt, string signature, IIAPProvider provider)
        {
            if (_status != ServiceStatus.ONLINE || UnityEngine.Application.isEditor)
            {
                ThreadDispatcher.ExecuteCoroutineOnMainThread(FinalizeOfflinePurchaseRoutine(productId, provider));
                return;
            }

            PurchaseResponse response = null;
            Exception catchedException = null;
            // The HTTP call runs in the first action. The response and any exception are handed to
            // the completion action through the captured locals.
            ThreadDispatcher.ExecuteThreadedAction(() => {
                try 
                {
                    // The receipt is sent as Base64 of its UTF-8 bytes; for example, "ab" becomes
                    // bytes 0x61 0x62, which becomes "YWI=".
                    var receiptBytes = Encoding.UTF8.GetBytes(receipt);
                    var receiptStr = Convert.ToBase64String(receiptBytes);
                    response = _purchaseApi.PurchaseValidatePost(new PurchaseReceipt(productId, receiptStr, amount, currency, signature));
                } 
                catch (Exception ex)
                {
                    catchedException = ex;
                    response = null;
                }
            }, 
            () => {
                // An exception or an incomplete response (no ProductId or no Result) finalizes the
                // purchase as valid. Only a complete response can reject one: Result 0 accepts it,
                // and any other value rejects it. That branch finalizes under the product id the
                // server returned.
                if (catchedException != null)
                {
                    _logger.ErrorFormat("Failed to Validate Receipt due to an exception, allowing purchase to continue. Exception: {0}", catchedException.Message);
                    provider.FinalizePurchase(productId, true);
                } else if (response == null || string.IsNullOrEmpty(response.ProductId) || !response.Result.HasValue) {
                    _logger.ErrorFormat("Got a null response when trying to Validate Receipt (most likely our issue), allowing purchasing to continue, response: {0}", response);
                    provider.FinalizePurchase(productId, true);
                } else {
                    provider.FinalizePurchase(response.ProductId, response.Result.Value == 0);
                }
            });   
        }

        /// <summary>
        /// Unsubscribes itself, so it runs for one initialization only. On failure the status
        /// returns to OFFLINE while _iapProvider stays set, so later session info does not retry.
        /// </summary>
        private void OnInitializationComplete(InitializationResult result)
        {
            _logger.Info("IAP Initialization Complete");
            _iapProvider.InitializationComplete -= OnInitializationComplete;
            if (result == InitializationResult.SUCCESSFUL)
            {
                if (_status == ServiceStatus.GOING_ONLINE)
                {
                    // The API client is created only here, just before ONLINE.
                    // ValidateIAPPurchase's server path requires ONLINE, so the client exists
                    // whenever that path runs.
                    _purchaseApi = new PurchaseApi(GameConfig.PurchaseApiEndpoint);
                    ChangeStatus(ServiceStatus.ONLINE);
                }
            } else {
                _logger.ErrorFormat("Unable to Initialize IAP Provider, result: {0}", result.ToString());
                ChangeStatus(ServiceStatus.OFFLINE);
            }
        }

        /// <summary>
        /// Maps the provider's product id back to a catalog entry. If there is no match, the event
        /// is raised with -1 and ERROR and nothing is granted.
        /// </summary>
        private void OnPurchaseComplete(IAPData iap, IAPPurchaseResult result)
        {
            var product = GetProductFromIAPProductId(iap.ProductId);
            if (product == null)
            {
                if (PurchaseComplete != null)
                {
                    PurchaseComplete.Invoke(-1, PurchaseResult.ERROR);
                }
                return;
            }

            // Translate from IAPPurchaseResult to PurchaseResult
            var transResult = PurchaseResult.ERROR;
            // Any IAPPurchaseResult not listed here keeps the default ERROR.
            switch (result)
            {
                case IAPPurchaseResult.SUCCESSFUL:
                    transResult = PurchaseResult.SUCCESSFUL;
                    break;
                case IAPPurchaseResult.DEFERRED:
                    transResult = PurchaseResult.DEFERRED;
                    break;
                case IAPPurchaseResult.FAILED:
                    transResult = PurchaseResult.FAILED;
                    break;
            }

            // SUCCESSFUL is reported only after the grant itself succeeds; a failed grant is
            // reported as ERROR. DEFERRED and FAILED grant nothing.
            if (transResult == PurchaseResult.SUCCESSFUL)
            {
                if (!ProcessPurchase(product.Id))
                {
                    transResult = PurchaseResult.ERROR;
                }
            }

            if (PurchaseComplete != null)
            {
                PurchaseComplete.Invoke(product.Id, transResult);
            }
        }

        /// <summary>
        /// The yield delays the finalization by one frame before it runs on the main thread.
        /// </summary>
        private IEnumerator FinalizeOfflinePurchaseRoutine(string productId, IIAPProvider provider)
        {
            yield return null;
            provider.FinalizePurchase(productId, true);
        }

        /// <summary>
        /// Rules: unavailable products are rejected without a log, and every product needs a
        /// Product. IAP products also need an IAPProductId, and VIRTUAL products need Currency. Any
        /// other purchase type passes on the Product check alone.
        /// </summary>
        private bool ValidateProductData(ProductConfigData product)
        {
            if (!product.Available)
            {
                return false;
            }

            if (product.Product == null)
            {
                _logger.ErrorFormat("Store Item with ID {0} is missing product", product.Id);
                return false;
            }

            if (product.PurchaseType == PurchaseTypeIdentifier.IAP)
            {
                if (string.IsNullOrEmpty(product.IAPProductId))
                {
                    _logger.WarnFormat("Store Item with ID {0} has been marked as IAP but is missing IAP Product ID", product.Id);
                    return false;
                }
                return true;
            } else if (product.PurchaseType == PurchaseTypeIdentifier.VIRTUAL) {
                if (product.Currency == null)
                {
                    _logger.WarnFormat("Store Item with ID {0} has been marked as Virtual but is missing Currency Data", product.Id);
                    return false;
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns the first catalog entry with a matching IAP id, in dictionary order, or null
        /// after logging an error.
        /// </summary>
        private ProductConfigData GetProductFromIAPProductId(string productId)
        {
            ProductConfigData data = null;
            foreach (var product in _products.Values)
            {
                if (product.IAPProductId == productId)
                {
                    data = product;
                    break;
                }
            }

            if (data == null)
            {
                _logger.ErrorFormat("No Product data found with IAP ID {0}", productId);
            }

            return data;
        }

        /// <summary>
        /// The order is: check the prerequisites, charge currency for VIRTUAL products, grant by
        /// product type, then log analytics. If the currency cannot be removed, false is returned
        /// before anything is granted.
        /// </summary>
        private bool ProcessPurchase(int productId)
        {
            if (_playerDataService == null)
            {
                _logger.Error("Fatal Error when processing a purchase, no access to PDS");
                return false;
            }

            if (!_products.ContainsKey(productId))
            {
                _logger.ErrorFormat("Fatal Error when processing a purchase, no product data found with ID {0}", productId);
                return false;
            }

            var productData = _products[productId];
            // Holds what the player paid. It stays empty for IAP and AD purchases, and
            // GetProductData then turns it into null for analytics.
            var sourceProductDataTuple = new List<ItemTuple>();
            if (productData.PurchaseType == PurchaseTypeIdentifier.VIRTUAL)
            {
                // Take the coin off the player
                var removedCoins = _playerDataService.RemoveItem(productData.Currency.Key, productData.Currency.Value);
                if (!removedCoins)
                {
                    sourceProductDataTuple.Clear();
                    return false;
                }
                sourceProductDataTuple.Add(new ItemTuple() { Id = productData.Currency.Key, Value = productData.Currency.Value });
            }

            List<ItemTuple> acquiredProducts = null;
            // Give out the purchase
            switch (productData.ProductType)
            {
                // ITEM grants Product.Value units of item Product.Key, and the same pair is logged
                // as acquired.
                case ProductTypeIdentifier.ITEM:
                    _playerDataService.AddItem(productData.Product.Key, productData.Product.Value, true);
                    acquiredProducts = new List<ItemTuple>() { new ItemTuple() { Id = productData.Product.Key, Value = productData.Product.Value } };
                    break;
                case ProductTypeIdentifier.GACHA_BOX:
                    // The list returned from AddGachaBox is what gets logged as acquired; a null
                    // list makes the purchase return false.
                    acquiredProducts = _playerDataService.AddGachaBox(productData.Product.Key);
                    break;
                default:
                    _logger.ErrorFormat("Failed to Process Purchase with Product ID {0}, no handling has been setup for Product Type {1}", productId, productData.ProductType);
                    return false;
            }

            // Now Log an Analytics Event
            if (acquiredProducts == null)
            {
                _logger.Error("Received null items from a Store Transaction even though we've processed the purchase. Initiate Panic Mode");
                return false;
            }

            if (_analytics == null)
            {
                _logger.Warn("Failed to Log Store Transaction, no access to Analytics Service");
            } else {
                // Analytics receives the product Id, the mapped purchase type, what was received
                // and what was paid.
                _analytics.LogStoreTransaction(productData.Id, EventUtils.GetPurchaseType(productData.PurchaseType), GetProductData(acquiredProducts), GetProductData(sourceProductDataTuple));
            }

            return true;
        }

        /// <summary>
        /// Returns null when the config service is missing or the list is null or empty. Unknown
        /// item ids are logged with the name "unknown" and the type "-1". Known ones use
        /// InternalName and the Category enum name.
        /// </summary>
        private List<ProductDataTuple> GetProductData(List<ItemTuple> items)
        {
            if (_config == null)
            {
                _logger.Error("Unable to access GCS");
                return null;
            }

            if (items == null || items.Count == 0)
            {
                return null;
            }

            var data = new List<ProductDataTuple>();
            ItemConfigData itemData;
            string name, type;
            for (int i = 0; i < items.Count; i++)
            {
                // Get item details from GCS
                itemData = _config.GetItem(items[i].Id); 
                if (itemData == null)
                {
                    name = "unknown";
                    type = "-1";
                } else {
                    name = itemData.InternalName;
                    type = itemData.Category.ToString();
                }

                data.Add(new ProductDataTuple() {
                    ProductName = name,
                    ProductType = type,
                    ProductAmount = items[i].Value
                });
            }

            return data;
        }
    }
}

// Stand-in for Unity IAP (UnityEngine.Purchasing): a store on this machine that answers unpaid. UnityPurchasing.Initialize hands the
// listener, at the next frame, a controller whose products are the ConfigurationBuilder's (no store catalogue here: the title is the
// product id, the price 0 USD). Every purchase fails (OnPurchaseFailed, PurchasingUnavailable) unless a test has set
// StandardPurchasingModule.TestPayNextPurchase: then that one purchase is paid, with a test receipt, and goes to ProcessPurchase.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        // TEST HOOK, for tests only: when true, the next purchase is paid (and the flag goes back to false). Nothing else sets it.
        public static bool TestPayNextPurchase { get; set; }

        public static StandardPurchasingModule Instance()
        {
            return s_instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public IEnumerable<ProductDefinition> products => _products;

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // Both module arguments are ignored here, and each call returns a new, empty builder.
            // In Unity, the modules supply the stores that the builder configures.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (_products.All(p => p.id != id))
            {
                _products.Add(new ProductDefinition(id, type));
            }
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }

        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; }

        public string localizedTitle { get; }

        public string localizedDescription { get; }

        public string isoCurrencyCode { get; }

        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // This stub sets it to true for every product. In Unity, the value comes from the
            // store's answer for that product.
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        public bool availableToPurchase { get; }

        public string transactionID { get; internal set; }

        public string receipt { get; internal set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", definition.id, definition.type);
        }
    }

    public class ProductCollection
    {
        private readonly Product[] _products;

        internal ProductCollection(Product[] products)
        {
            _products = products;
        }

        public Product[] all => _products;

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products
                .Select(d => new Product(d, new ProductMetadata("$0.00", d.id, string.Empty, "USD", 0m)))
                .ToArray();
            PlayerLoop.Post(() =>
            {
                if (products.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                listener.OnInitialized(new StoreController(listener, products), new ExtensionProvider());
            });
        }

        private sealed class ExtensionProvider : IExtensionProvider
        {
            // No platform store on this machine, so no store extensions (Apple, Google Play...).
            public T GetExtension<T>() where T : IStoreExtension
            {
                return default;
            }
        }

        private sealed class StoreController : IStoreController
        {
            private readonly IStoreListener _listener;
            private readonly HashSet<Product> _pending = new HashSet<Product>();
            private Product _inFlight;

            public StoreController(IStoreListener listener, Product[] products)
            {
                _listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (product == null)
                {
                    Debug.LogError("UnityPurchasing -- Trying to purchase a null Product");
                    return;
                }
                // The flag is read and cleared before the pending check. A purchase refused with
                // ExistingPurchasePending therefore still uses up the test payment.
                bool pay = StandardPurchasingModule.TestPayNextPurchase;
                StandardPurchasingModule.TestPayNextPurchase = false;
                if (_inFlight != null || _pending.Contains(product))
                {
                    PlayerLoop.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                    return;
                }
                if (!pay)
                {
                    Debug.Log("UnityPurchasing -- no payment on this machine: purchase of " + product.definition.id + " fails");
                    PlayerLoop.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
                    return;
                }
                _inFlight = product;
                PlayerLoop.Post(() =>
                {
                    _inFlight = null;
                    product.transactionID = Guid.NewGuid().ToString();
                    product.receipt = "{\"Store\":\"TestStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"paid by a test\"}";
                    if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                    {
                        _pending.Add(product);
                    }
                });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product == null || !_pending.Remove(product))
                {
                    Debug.LogWarning("UnityPurchasing -- ConfirmPendingPurchase: no pending purchase of " + (product != null ? product.definition.id : "null"));
                }
            }
        }
    }

}

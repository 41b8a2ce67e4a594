/*
 * In-app purchase provider contract and its result types. Initialize takes the product ids, a
 * validation callback and the analytics service, and InitializationComplete reports one of five
 * outcomes. PurchaseProduct starts a purchase and PurchaseComplete reports its result.
 * FinalizePurchase takes a product id and a validity flag.
 */
using System.Collections.Generic;

namespace DraroZo.Services
{
    public delegate void InitializationEventHandler(InitializationResult result);
    public delegate void PurchaseResultHandler(IAPData product, IAPPurchaseResult result);
    /// <summary>
    /// The provider is passed in as well, so a handler can call back into it, for example
    /// FinalizePurchase.
    /// </summary>
    public delegate void PurchaseValidationHandler(string productId, string currency, decimal amount, string receipt, string signature, IIAPProvider provider);

    public interface IIAPProvider
    {
        event PurchaseResultHandler PurchaseComplete;
        event InitializationEventHandler InitializationComplete;

        void Initialize(string[] products, PurchaseValidationHandler validatePurchaseCallback, Client.Internal.IAnalyticsService analytics);
        bool IsAvailable { get; }
        void PurchaseProduct(string productId);
        List<IAPData> RetrieveProducts();
        IAPData RetrieveProduct(string productId);
        bool IsProductAvailable(string productId);
        void FinalizePurchase(string productId, bool isValid);
    }

    /// <summary>
    /// Handoff enum for initialization result.
    /// </summary>
    public enum InitializationResult
    {
        SUCCESSFUL = 0,
        NO_PRODUCTS = 1,
        UNKNOWN_APP = 2,
        PURCHASING_DISABLED = 3,
        UNKNOWN_ERROR = 4
    }

    /// <summary>
    /// Handoff enum for purchase result.
    /// </summary>
    public enum IAPPurchaseResult
    {
        SUCCESSFUL = 0,
        FAILED = 1,
        DEFERRED = 2
    }
}

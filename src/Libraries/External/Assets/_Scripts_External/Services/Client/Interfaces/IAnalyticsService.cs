/*
 * Declares the analytics contracts. IAnalyticsService logs events, session info, purchases and
 * transactions. IAnalyticsProvider has its own set of logging methods, plus a provider name and an
 * Upload step. Both transaction methods take the received and spent products as ProductDataTuple
 * lists. Delegates for chat channels and push notifications are also declared here.
 */
using System.Collections.Generic;
using DraroZo.Services.Client.Internal;

namespace DraroZo.Services.Client.Internal
{
    public delegate void ChannelCallback(Avatar.MessageChannel<Avatar.ChatMessageData> channel);
    public delegate void PushNotificationEventHandler(RemoteNotificationTuple notification);

    public interface IAnalyticsProvider
    {
        string ProviderName { get; }

        /// <summary>
        /// forceString appears in both this signature and the service's parameterised Log overload.
        /// </summary>
        void Log(string eventName, Dictionary<string, string> eventParameters, bool forceString);
        void LogIAPTransaction(string storeItemId, decimal price, string currency, string receipt, string signature, string status);
        void LogVirtualTransaction(string transactionName, string transactionId, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts);
        void LogStoreTransaction(int productId, string purchaseType, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts);
        void Upload();
    }

    public interface IAnalyticsService : IInternalService
    {
        string AnalyticsSessionId { get; }

        //--- Logging ---
        void Log(string eventLog);
        void Log(string eventLog, Dictionary<string, string> eventParameters, bool forceString);

        void LogSessionInfo();
        void LogPurchase(string storeItemId, decimal price, string currency, string receipt, string signature, string status);
        /// <summary>
        /// Parameter names differ from the provider's version: transactionType and productId here,
        /// transactionName and transactionId there.
        /// </summary>
        void LogVirtualTransaction(string transactionType, string productId, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts);
        void LogStoreTransaction(int productId, string purchaseType, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts);
    }
}

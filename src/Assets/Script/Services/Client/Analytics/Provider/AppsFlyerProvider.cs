/*
 * Sets up the AppsFlyer SDK when constructed and forwards only a narrow slice of analytics to it.
 * The constructor instantiates a callbacks prefab and renames the resulting object, because the
 * SDK's conversion-data and in-app validation callbacks are addressed by that object's name and
 * method names. It then applies the key, user ID, debug and sandbox flags and app ID, and requests
 * conversion data. Log forwards only "adEnd" events; Upload and the three transaction methods do
 * nothing.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Services.Client.Internal
{
    public sealed class AppsFlyerProvider: IAnalyticsProvider
    {
        private const string AF_TRACKER_CALLBACKS_PREFAB_PATH = "Prefabs/AppsFlyerTrackerCallbacks";
        /// <summary>
        /// Must match the object name passed to loadConversionData and createValidateInAppListener,
        /// otherwise those callbacks have no receiver.
        /// </summary>
        private const string AF_TRACKER_CALLBACKS_GO_NAME = "AppsFlyerTrackerCallbacks";

        public AppsFlyerProvider(string userId)
        {
            // make sure the Hierarchy name of this GameObject does not change

            GameObject afTrackerCallbacks = GameObjectUtils.InstantiateResource(AF_TRACKER_CALLBACKS_PREFAB_PATH, false);
            // A failed prefab load only logs an error; the SDK setup below still runs.
            if (afTrackerCallbacks == null)
            {
                Debug.LogError("Failed to insantiate AppsFlyer Tracker Callbacks, AF will not work properly");
            }
            else
            {
                afTrackerCallbacks.name = AF_TRACKER_CALLBACKS_GO_NAME;
            }

            AppsFlyer.setAppsFlyerKey(GameConfig.AppsFlyerDevKey);
            // An empty ID skips setCustomerUserID and logs an error, and setup carries on.
            // AnalyticsService already refuses to go online with a null or empty identifier.
            if (userId != string.Empty)
            {
                AppsFlyer.setCustomerUserID(userId);
            }
            else
            {
                Debug.LogError("AppsFlyerProvider.Initialize() called without a user ID.");
            }

            AppsFlyer.setIsDebug(GameConfig.AppsFlyerDebugMode);
            AppsFlyer.setIsSandbox(GameConfig.AppsFlyerSandboxMode);

            AppsFlyer.setAppID(GameConfig.AppsFlyerAndroidAppId);
            AppsFlyer.loadConversionData(AF_TRACKER_CALLBACKS_GO_NAME, "didReceiveConversionData", "didReceiveConversionDataWithError");
        }


        #region IAnalyticsProvider implementation

        public string ProviderName
        {
            get
            {
                return "AppsFlyer";
            }
        }

        public void Upload()
        {

        }

        /// <summary>
        /// The signature is passed in the transaction ID position, as the inline labels show. After
        /// sending, the callbacks object's onInAppBillingSuccess and onInAppBillingFailure methods
        /// are registered for the result.
        /// </summary>
        public void ReceiptValidation(
            string productIdentifier,
            string price,
            string currency,
            string signature, 
            Dictionary<string, string> additionalParameters, 
            string publicKey)
        {
            AppsFlyer.validateReceipt(
                publicKey,
                productIdentifier,       // productIdentifier
                signature,               // transactionId
                price,                   // price
                currency,                // currency
                additionalParameters     // additionalParams
            );

            AppsFlyer.createValidateInAppListener(AF_TRACKER_CALLBACKS_GO_NAME, "onInAppBillingSuccess", "onInAppBillingFailure");
        }

        public void Log(string eventName, Dictionary<string, string> eventParameters, bool forceString)
        {
            // Only "adEnd", which UnityAdsService raises with an adViewStatus parameter, is sent
            // as a rich event. Every other event name is ignored, and forceString has no effect
            // here.
            switch (eventName)
            {
                case "adEnd":
                    AppsFlyer.trackRichEvent(eventName, eventParameters);
                    break;
                default:
                    break;
            }
        }

        public void LogIAPTransaction(string storeItemId, decimal price, string currency, string receipt, string signature, string status)
        {
        }

        public void LogVirtualTransaction(string transactionName, string transactionId, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts)
        {
        }

        public void LogStoreTransaction(int productId, string purchaseType, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts)
        {
        }
        #endregion
    }
}

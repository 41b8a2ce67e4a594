/*
 * Sends game analytics to the DeltaDNA SDK through the IAnalyticsProvider contract. The
 * constructor sets the logging level, hash secret and client version, then starts the SDK with the
 * configured environment key, collect and engage URLs and the given user id, and the other methods
 * work through DDNA.Instance. Generic events go through Log, which types each string parameter by
 * trying parsers in turn. Purchases become Transaction events built from two Product objects, one
 * for what was received and one for what was spent. Push-notification handlers are attached per
 * platform and detached again in the finalizer.
 */
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;
using System;

namespace DraroZo.Services.Client.Internal
{
    public sealed class DeltaDNAProvider : IAnalyticsProvider
    {
        /// <summary>
        /// STORE and PURCHASE are passed to Transaction as event names, VIRTUAL and IAP as
        /// transaction types.
        /// </summary>
        private const string PURCHASE_EVENT_NAME_STORE = "STORE";
        private const string PURCHASE_EVENT_NAME_IAP = "PURCHASE";
        private const string PURCHASE_EVENT_TYPE_VIRTUAL = "VIRTUAL";
        private const string PURCHASE_EVENT_TYPE_IAP = "IAP";

        public DeltaDNAProvider(string userId)
        {
            // The numeric level is 0 when GameConfig.DebugAllFlag is set and 3 otherwise; it, the
            // hash secret and the client version are all set before StartSDK is called.
            var logLevel = (DeltaDNA.Logger.Level)(GameConfig.DebugAllFlag ? 0 : 3);
            DDNA.Instance.SetLoggingLevel(logLevel);

            DDNA.Instance.HashSecret = GameConfig.DeltaDNAHashSecret;
            DDNA.Instance.ClientVersion = Application.version;

            DDNA.Instance.StartSDK(GameConfig.DeltaDNAEnvKey, GameConfig.DeltaDNACollUrl, GameConfig.DeltaDNAEngUrl, userId);
        }

        #region IAnalyticsProvider
        public string ProviderName
        {
            get
            {
                return "DDNA";
            }
        }

        /// <summary>
        /// Mirrors RegisterForPushNotifications platform by platform, removing exactly the handlers
        /// added there; on any other platform nothing was attached, so nothing is removed.
        /// </summary>
        ~DeltaDNAProvider()
        {
            RemoveCallbacks();
        }

        /// <summary>
        /// Only Android and iPhone players subscribe and register. Android also gets a failure
        /// handler, while iOS instead gets a handler for received notifications.
        /// </summary>
        private void RegisterForPushNotifications()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    DDNA.Instance.AndroidNotifications.OnDidRegisterForPushNotifications += OnPushNotificationRegistered;
                    DDNA.Instance.AndroidNotifications.OnDidFailToRegisterForPushNotifications += OnPushNotificationRegisterFailed;
                    DDNA.Instance.AndroidNotifications.RegisterForPushNotifications(false);
                    break;
                case RuntimePlatform.IPhonePlayer:
                    DDNA.Instance.IosNotifications.OnDidRegisterForPushNotifications += OnPushNotificationRegistered;
                    DDNA.Instance.IosNotifications.OnDidReceivePushNotification += OnPushNotificationReceived;
                    DDNA.Instance.IosNotifications.RegisterForPushNotifications();
                    break;
            }
        }

        private void RemoveCallbacks()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    DDNA.Instance.AndroidNotifications.OnDidRegisterForPushNotifications -= OnPushNotificationRegistered;
                    DDNA.Instance.AndroidNotifications.OnDidFailToRegisterForPushNotifications -= OnPushNotificationRegisterFailed;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    DDNA.Instance.IosNotifications.OnDidRegisterForPushNotifications -= OnPushNotificationRegistered;
                    DDNA.Instance.IosNotifications.OnDidReceivePushNotification -= OnPushNotificationReceived;
                    break;
            }
        }

        private void OnPushNotificationRegistered(string token)
        {
            Debug.Log("Got a registration token: " + token);
        }

        private void OnPushNotificationRegisterFailed(string token)
        {
            Debug.Log("Failed getting an Android registration token: " + token);
        }

        private void OnPushNotificationReceived(string notification)
        {
            Debug.Log("Got an iOS push notification! " + notification);
        }


        /// <summary>
        /// Asks the SDK to send the events it has recorded.
        /// </summary>
        public void Upload()
        {
            DDNA.Instance.Upload();
        }

        /// <summary>
        /// Unless forceString is set, each value is tried as int, then bool, then float, then
        /// DateTime, and kept as a string if every parse fails. For example "7" becomes int 7, not
        /// float; "true" becomes bool; "3.5" fails int and bool and becomes float 3.5; "abc" stays
        /// a string.
        /// </summary>
        public void Log(string eventName, Dictionary<string, string> eventParameters, bool forceString)
        {
            var evnt = new GameEvent(eventName);
            foreach (KeyValuePair<string, string> pair in eventParameters)
            {
                if (forceString == true)
                {
                    evnt.AddParam(pair.Key, pair.Value);
                    continue;
                }

                int intValue;
                if (int.TryParse(pair.Value, out intValue))
                {
                    evnt.AddParam(pair.Key, intValue);
                    continue;
                }

                bool boolValue;
                if (bool.TryParse(pair.Value, out boolValue))
                {
                    evnt.AddParam(pair.Key, boolValue);
                    continue;
                }

                float floatValue;
                if(float.TryParse(pair.Value, out floatValue))
                {
                    evnt.AddParam(pair.Key, floatValue);
                    continue;
                }

                DateTime dateTimeValue;
                if (DateTime.TryParse(pair.Value, out dateTimeValue))
                {
                    evnt.AddParam(pair.Key, dateTimeValue);
                    continue;
                }

                evnt.AddParam(pair.Key, pair.Value);
            }

            // The event is built first, but it is discarded with an error log if no SDK instance
            // exists.
            if (DDNA.Instance == null)
            {
                Debug.LogError("DDNA not initialized");
                return;
            }

            DDNA.Instance.RecordEvent(evnt);
        }

        /// <summary>
        /// Records a real-money purchase with an empty virtual-currency product and the price in
        /// minor units. The signature serves as both transaction id and transactor id, and status
        /// is attached as the transactionStatus parameter.
        /// </summary>
        public void LogIAPTransaction(string storeItemId, decimal price, string currency, string receipt, string signature, string status)
        {
            Product virtualCurrency = new Product();
            Product iapInfo = new Product();
            // The cast truncates after scaling, so 4.99 gives 499 and 1.999 gives 199.
            iapInfo.SetRealCurrency(currency, (int)(price * 100));

            Transaction txn = new Transaction(PURCHASE_EVENT_NAME_IAP, PURCHASE_EVENT_TYPE_IAP, virtualCurrency, iapInfo)
                .SetTransactionId(signature)
                .SetTransactorId(signature)
                .SetProductId(storeItemId)
                .SetServer(GameConfig.DeltaDNATransactionServer)
                .SetReceipt(receipt)
                .AddParam("transactionStatus", status);
            DDNA.Instance.RecordEvent(txn);
        }

        /// <summary>
        /// The event name is the caller's transactionName with type VIRTUAL. Received entries are
        /// added as items and spent entries as virtual currency. Both lists are iterated without a
        /// null check, so they must be non-null.
        /// </summary>
        public void LogVirtualTransaction(string transactionName, string transactionId, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts)
        {
            Product receivedContents = new Product();
            foreach(ProductDataTuple p in receivedProducts)
            {
                receivedContents.AddItem(p.ProductName, p.ProductType, p.ProductAmount);
            }

            Product spentContents = new Product();
            foreach(ProductDataTuple p in spentProducts)
            {
                spentContents.AddVirtualCurrency(p.ProductName, p.ProductType, p.ProductAmount);
            }

            Transaction txn = new Transaction(transactionName, PURCHASE_EVENT_TYPE_VIRTUAL, receivedContents, spentContents)
                .SetTransactionId(transactionId);
            DDNA.Instance.RecordEvent(txn);
        }

        /// <summary>
        /// Uses the fixed STORE event name with the caller's purchaseType as the transaction type.
        /// Received entries are added as items and spent entries as virtual currency. A null
        /// spentProducts is allowed and yields an empty spent product, but receivedProducts must be
        /// non-null.
        /// </summary>
        public void LogStoreTransaction(int productId, string purchaseType, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts)
        {
            Product receivedContents = new Product();
            foreach (ProductDataTuple p in receivedProducts)
            {
                receivedContents.AddItem(p.ProductName, p.ProductType, p.ProductAmount);
            }

            Product spentContents = new Product();
            if(spentProducts != null)
            {
                foreach (ProductDataTuple p in spentProducts)
                {
                    spentContents.AddVirtualCurrency(p.ProductName, p.ProductType, p.ProductAmount);
                }
            }

            Transaction txn = new Transaction(PURCHASE_EVENT_NAME_STORE, purchaseType, receivedContents, spentContents)
                .SetProductId(productId.ToString());
            DDNA.Instance.RecordEvent(txn);
        }

        /// <summary>
        /// Returns the session id of the running SDK instance.
        /// </summary>
        public string GetSessionId()
        {
            return DDNA.Instance.SessionID;
        }
        #endregion

    }
}

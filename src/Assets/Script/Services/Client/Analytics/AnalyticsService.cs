/*
 * Fans analytics calls out to a list of providers once the service is online. Initialize creates
 * the empty provider list, and LinkService must supply the identity service before GoOnline reads
 * its Identifier. GoOnline then builds the DeltaDNA provider (copying its session ID) and the
 * AppsFlyer provider, switches status to ONLINE and logs a sessionInfo event. Until then every Log
 * method warns and returns; afterwards each one calls every provider in turn, catching and logging
 * any exception so a failing provider does not stop the rest. Pausing and quitting ask each
 * provider to upload.
 */
using System;
using System.Collections.Generic;
using DraroZo.Services.Shared.Core;
using DraroZo.Services.Utils;
using UnityEngine;

namespace DraroZo.Services.Client.Internal
{
    public class AnalyticsService : BaseService, IAnalyticsService, IRequireService<CognitoIDService>, IRequireAppStateUpdate
    {
        /// <summary>
        /// Created empty by Initialize and filled by GoOnline; every loop in this class relies on
        /// Initialize having run first.
        /// </summary>
        private List<IAnalyticsProvider> _providers = null;
        private CognitoIDService _cognitoIDService = null;
        /// <summary>
        /// Stays "unknown" until GoOnline copies the DeltaDNA session ID into it.
        /// </summary>
        string _sessionId = "unknown";

        public string AnalyticsSessionId
        {
            get { return _sessionId; }
        }

        /// <summary>
        /// Only the pause transition (isPaused true) triggers uploads; resuming does nothing.
        /// </summary>
        public void OnApplicationPaused(bool isPaused)
        {
            if(isPaused)
            {
                for(int i = 0; i < _providers.Count; i++)
                {
                    _providers[i].Upload();
                }
            }
        }

        public void OnApplicationQuit()
        {
            for (int i = 0; i < _providers.Count; i++)
            {
                _providers[i].Upload();
            }
        }

        #region External Dependencies
        public void LinkService(CognitoIDService cognito)
        {
            _cognitoIDService = cognito;
        }
        #endregion

        #region IAnalyticEvents
        /// <summary>
        /// Shorthand for an event with no parameters: each provider gets an empty dictionary with
        /// forceString true.
        /// </summary>
        public void Log(string eventName)
        {
            Log(eventName, new Dictionary<string, string>(), true);
        }

        /// <summary>
        /// Events arriving before the status is ONLINE are dropped, not queued, so anything logged
        /// before GoOnline succeeds is lost.
        /// </summary>
        public void Log(string eventName, Dictionary<string, string> eventParameters, bool forceString)
        {
            if(_status != ServiceStatus.ONLINE)
            {
                Debug.LogWarning("AnalyticsService -- Tried to Log events too early, service is not yet online");
                return;
            }
            for (int i = 0; i < _providers.Count; i++ )
            {
                try
                {
                    _providers[i].Log(eventName, eventParameters, forceString);
                }
                catch(Exception ex)
                {
                    Debug.LogError(string.Format("Failed to Log event -- Provider {0}, Event Name {1}, Exception {2}", _providers[i].ProviderName, eventName, ex.Message));
                }
            }
        }

        /// <summary>
        /// All three values go out as strings because forceString is true. GoOnline calls this
        /// right after switching status, which is why the ONLINE check passes there.
        /// </summary>
        public void LogSessionInfo()
        {
            if (_status != ServiceStatus.ONLINE)
            {
                Debug.LogWarning("AnalyticsService -- Tried to Log Session Info too early, service is not yet online");
                return;
            }
            Dictionary<string, string> eventParams = new Dictionary<string, string>();
            eventParams.Add("releaseVersion", GameConfig.Version);
            eventParams.Add("buildNumber", NativeVersion.GetBuildNumber());
            eventParams.Add("configVersion", GameConfig.ConfigVersion);
            Log("sessionInfo", eventParams, true);
        }

        /// <summary>
        /// AppsFlyer's implementation is empty, so in practice only DeltaDNA records this.
        /// </summary>
        public void LogPurchase(string storeItemId, decimal price, string currency, string receipt, string signature, string status)
        {
            if (_status != ServiceStatus.ONLINE)
            {
                Debug.LogWarning("AnalyticsService -- Tried to Log Purchase events too early, service is not yet online");
                return;
            }
            for (int i = 0; i < _providers.Count; i++)
            {
                try
                {
                    _providers[i].LogIAPTransaction(storeItemId, price, currency, receipt, signature, status);
                }
                catch (Exception ex)
                {
                    Debug.LogError(string.Format("Failed to Log IAP Transaction -- Provider {0}, Exception: {1}", _providers[i].ProviderName, ex.Message));
                }
            }
        }

        public void LogVirtualTransaction(string transactionName, string transactionId, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts)
        {
            if (_status != ServiceStatus.ONLINE)
            {
                Debug.LogWarning("AnalyticsService -- Tried to Log Virtual Purchase events too early, service is not yet online");
                return;
            }
            for (int i = 0; i < _providers.Count; i++)
            {
                try
                {
                    _providers[i].LogVirtualTransaction(transactionName, transactionId, receivedProducts, spentProducts);
                }
                catch (Exception ex)
                {
                    Debug.LogError(string.Format("Failed to Log Virtual Transaction -- Provider {0}, Transaction Name {1}, Transaction ID {2}, Exception {3}", _providers[i].ProviderName, transactionName, transactionId, ex.Message));
                }
            }
        }

        /// <summary>
        /// Unlike the other methods, the error message uses ex.ToString(), so the stack trace is
        /// included.
        /// </summary>
        public void LogStoreTransaction(int productId, string purchaseType, List<ProductDataTuple> receivedProducts, List<ProductDataTuple> spentProducts)
        {
            if (_status != ServiceStatus.ONLINE)
            {
                Debug.LogWarning("AnalyticsService -- Tried to Log Store Purchase events too early, service not yet online");
                return;
            }
            for (int i = 0; i < _providers.Count; i++)
            {
                try
                {
                    _providers[i].LogStoreTransaction(productId, purchaseType, receivedProducts, spentProducts);
                }
                catch (Exception ex)
                {
                    Debug.LogError(string.Format("Failed to Log Store Transaction -- Provider {0}, Product ID {1}, Purchase Type {2}, Exception {3}", _providers[i].ProviderName, productId, purchaseType, ex.ToString()));
                }
            }
        }
        #endregion


        #region BaseService
        /// <summary>
        /// Any providers from an earlier run are discarded with the old list.
        /// </summary>
        public override void Initialize()
        {
            _providers = new List<IAnalyticsProvider>();
        }

        /// <summary>
        /// The early return keeps a second call from adding duplicate providers.
        /// </summary>
        public override void GoOnline()
        {
            if(_status == ServiceStatus.ONLINE)
            {
                return;
            }

            // On a missing or empty Identifier the status is left unchanged, so the service stays
            // offline and a later GoOnline can try again.
            if (_cognitoIDService == null || 
                string.IsNullOrEmpty(_cognitoIDService.Identifier))
            {
                Debug.LogError("AnalyticsService Fatal Error -- Unable to access Cognito ID when going online");
                return;
            }

            DeltaDNAProvider deltaDNAProvider = new DeltaDNAProvider(_cognitoIDService.Identifier);

            // Read immediately after the DeltaDNA constructor has started its SDK.
            _sessionId = deltaDNAProvider.GetSessionId();

            _providers.Add(deltaDNAProvider);
            _providers.Add(new AppsFlyerProvider(_cognitoIDService.Identifier));

            // Providers must be in the list before this, and the status must be ONLINE before
            // LogSessionInfo, or the session event would be rejected by its own check.
            ChangeStatus(ServiceStatus.ONLINE);

            LogSessionInfo();
        }

        public override void GoOffline()
        {

        }

        public override Type GetIType()
        {
            return typeof(IAnalyticsService);
        }
        #endregion
    }
}

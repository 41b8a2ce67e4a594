/*
 * Shows rewarded Unity video ads and reports their outcome. Initialize starts the Ads SDK when it
 * is supported and not yet initialized, and marks the service online directly. ShowAd checks that
 * the "rewardedVideo" placement is ready, logs adStart through analytics and shows the ad with
 * HandleShowResult as its callback. That callback maps the SDK result to an AdViewStatus, raises
 * AdWatched and logs adEnd. Without LinkService, the two recording methods only warn and skip
 * logging.
 */
using DraroZo.Services.Client.Internal;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;

namespace DraroZo.Services.Client
{
    public class UnityAdsService : BaseService, IAdsService, IRequireService<IAnalyticsService>
    {
        private IAnalyticsService _analytics = null;

        public event AdEventHandler AdWatched;

        #region IService
        public override void Initialize()
        {
            if (Advertisement.isSupported && !Advertisement.isInitialized)
            {
                Advertisement.Initialize(GameConfig.UnityAdsGameId, GameConfig.UnityAdsTestMode);
            }
            // Status becomes ONLINE whether or not the SDK was initialized here, because GoOnline
            // and GoOffline do nothing for this service.
            _status = ServiceStatus.ONLINE;
        }
        #endregion
        #region BaseService
        public override Type GetIType()
        {
            return typeof(IAdsService);
        }

        public override void GoOnline()
        {
        }

        public override void GoOffline()
        {
        }
        #endregion

        #region IRequireService
        public void LinkService(IAnalyticsService analytics)
        {
            _analytics = analytics;
        }
        #endregion

        #region IAdsService
        /// <summary>
        /// The return value only reflects readiness; the viewing outcome arrives later through
        /// AdWatched. When the placement is not ready, nothing is shown or logged to analytics and
        /// false is returned.
        /// </summary>
        public bool ShowAd(string adEntryPoint, string adReward)
        {
            bool isReady = Advertisement.IsReady("rewardedVideo");

            if (isReady)
            {
                var options = new ShowOptions { resultCallback = HandleShowResult };
                // Logged before Show, so adStart is recorded even if the ad later fails.
                RecordAdStarted(adEntryPoint, adReward);
                Advertisement.Show("rewardedVideo", options);
            }

            Debug.Log("Ad requested with status : " + isReady);
            return isReady;
        }
        #endregion

        /// <summary>
        /// Finished, Skipped and Failed each map to their own status; any other result falls back
        /// to UNKNOWN. Subscribers are notified before adEnd is logged, and they receive failures
        /// as well as completed views.
        /// </summary>
        void HandleShowResult(ShowResult result)
        {
            AdViewStatus status = AdViewStatus.UNKNOWN;
            switch (result)
            {
                case ShowResult.Finished:
                    status = AdViewStatus.WATCHED;
                    break;
                case ShowResult.Skipped:
                    status = AdViewStatus.SKIPPED;
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    status = AdViewStatus.FAILED;
                    break;
                default:
                    Debug.LogError("Ad show result is unknown");
                    status = AdViewStatus.UNKNOWN;
                    break;
            }

            if (AdWatched != null)
            {
                AdWatched(status);
            }
            RecordAdEnded(status);
        }

        public void RecordAdStarted(string screenId, string adReward)
        {
            if(_analytics == null)
            {
                Debug.LogWarning("UnityAdsService -- Unable to Record Ad Started, no access to Analytics Service");
                return;
            }
            var eventParams = new Dictionary<string, string>();
            eventParams.Add("adEntryPoint", screenId);
            eventParams.Add("adReward", adReward);
            _analytics.Log("adStart", eventParams, true);
        }

        public void RecordAdEnded(AdViewStatus status)
        {
            if (_analytics == null)
            {
                Debug.LogWarning("UnityAdsService -- Unable to Record Ad Ended, no access to Analytics Service");
                return;
            }
            var eventParams = new Dictionary<string, string>();
            // The enum name is sent, for example "WATCHED" or "SKIPPED".
            eventParams.Add("adViewStatus", status.ToString());
            _analytics.Log("adEnd", eventParams, true);
        }
    }
}

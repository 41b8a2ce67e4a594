/*
 * Checks at startup whether this build is still allowed, and whether the saved API stage and
 * config version suit the current game config. Initialize resets the status and runs
 * VersionCheckRoutine on the main thread. The routine sends the build number and application id to
 * a version-check endpoint and maps the reply to ONLINE or OFFLINE. It then calls
 * CheckCompatability, which raises CompatabilityCheckComplete before saving the current API stage
 * and before changing status. As a result, listeners see a comparison against the stage saved by
 * the previous run.
 */
using System;
using DraroZo.Services;
using UnityEngine;
using DraroZo.Services.Utils;
using System.Collections;
using Newtonsoft.Json;

namespace DraroZo.Services.Client.Core
{
    public class ForceUpdateService : BaseService, ICoreService
    {
        public delegate void CompatabilityEventHandler (bool isApiCompatible, bool isConfigCompatible);

        public event CompatabilityEventHandler CompatabilityCheckComplete;

        public override Type GetIType ()
        {
            return typeof (ForceUpdateService);
        }

        public override void GoOffline ()
        {

        }

        public override void GoOnline ()
        {

        }

        public override void Initialize ()
        {
            _status = ServiceStatus.NOT_INITIALIZED;
            ThreadDispatcher.ExecuteCoroutineOnMainThread (VersionCheckRoutine ());
        }

        private IEnumerator VersionCheckRoutine ()
        {
            yield return null; //Just to put this again on the next frame
            string applicationId = (Application.identifier);
            if (String.IsNullOrEmpty (applicationId))
            {
                // Keeps the URL's last path segment non-empty when the platform gives no
                // identifier.
                applicationId = "unknown";
            }
            WWW versionCheckRequest = new WWW(string.Format("https://version-check.example/{0}/{1}", NativeVersion.GetBuildNumber (), applicationId));
            yield return versionCheckRequest;
            ServiceStatus targetStatus;
            try
            {
                // Only a reply whose status is exactly 1 allows the app online; for example
                // {"status":0} yields OFFLINE.
                VersionCheckResponse versionCheckResponse = JsonConvert.DeserializeObject<VersionCheckResponse> (versionCheckRequest.text);
                if (versionCheckResponse.status == 1)
                {
                    targetStatus = ServiceStatus.ONLINE;
                }
                else
                {
                    targetStatus = ServiceStatus.OFFLINE;
                }
            }
            catch
            {
                // Any exception while parsing lands here and lets startup go on as ONLINE.
                Debug.LogError ("Invalid Response for version check, allowing the initialization to continue");
                targetStatus = ServiceStatus.ONLINE;
            }

            // The default config version is passed as the minimum, so when no ConfigVersion was
            // ever saved the default is compared with itself and passes.
            CheckCompatability (GameConfig.DefaultConfigVersion, targetStatus);
        }

        private void CheckCompatability (int minConfigVersion, ServiceStatus targetStatus)
        {
            bool isApiCompatible = false;
            // On a first run no stage is saved yet, so the API counts as incompatible.
            if (PlayerPrefs.HasKey ("ApiEndpointStage"))
            {
                isApiCompatible = PlayerPrefs.GetString ("ApiEndpointStage") == GameConfig.CurrentApiEndpointStage;
            }

            // Example: a saved version of 3 against a minimum of 4 gives false.
            bool isConfigCompatible = PlayerPrefs.GetInt ("ConfigVersion", GameConfig.DefaultConfigVersion) >= minConfigVersion;

            if (CompatabilityCheckComplete != null)
            {
                CompatabilityCheckComplete (isApiCompatible, isConfigCompatible);
            }

            // Saved only after listeners are told, so the next run compares against this build's
            // stage.
            PlayerPrefs.SetString ("ApiEndpointStage", GameConfig.CurrentApiEndpointStage);

            ChangeStatus (targetStatus);
        }

        /// <summary>
        /// Field name matches the "status" key of the JSON reply.
        /// </summary>
        private struct VersionCheckResponse
        {
            public int status;
        }
    }
}

/*
 * Moves the client from a loading scene into the scene named by the server's session info, with a
 * loading screen that shows progress text and fades in and out. LinkService registers each
 * required dependency and subscribes to its status. OnStatusChanged drops a dependency once it
 * reports ONLINE and records the force-update result, while OnSessionInfoReceived stores the
 * session info. GoOnline starts SceneLoadRoutine on the main thread, and a lost session starts it
 * again; it waits in turn for the update check, all dependencies and the session info, then loads
 * the scene. CalculateLoadingProgress folds those states into one value, and _loadingLevel keeps a
 * single run active.
 */
using System;
using System.Collections;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client.Core;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Shared.Core;
using DraroZo.Services.Utils;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// Client side service for dealing with scene management
    /// </summary>
    public class SceneControlService : BaseService, IDependencyLinkedGameService, IRequireService<CognitoIDService>, IRequireService<ForceUpdateService>,
        IRequireService<ServerProxyService>, IRequireSessionInfo
    {
        /// <summary>
        /// Set only at the end of a successful load, so it keeps the previous name while a load
        /// runs or after one stops early.
        /// </summary>
        public static string ActiveSceneName = string.Empty;

        private enum UpdateStatusIdentifier
        {
            NOT_RECEIVED,
            OK,
            REQUIRES_UPDATE
        }

        /// <summary>
        /// Seconds SceneLoadRoutine waits for session info, counted from when every dependency is
        /// ready, before it shows the reconnect dialog.
        /// </summary>
        private const float SESSION_INFO_WAIT_THRESHOLD = 40f;

        private const string LOADING_SCREEN_HANDLER_PREFAB_PATH = "Prefabs/UI/LoadingScreenHandler";

        public delegate void SceneEventHandler(string sceneName);

        public static event SceneEventHandler SceneLoaded;
        public static event SceneEventHandler SceneLoadBegan;

        GameObject _runtimeAttachable;

        ServerProxyService _serverProxy;
        bool _loadingLevel;
        bool _isFading;

        Canvas _overlayCanvas;
        Image _fadeOverlay;
        Color _fadeColor;

        /// <summary>
        /// Counts of dependencies linked and of those that have reported ONLINE; they feed
        /// CalculateLoadingProgress, while _requiredServices shrinks as each becomes ready.
        /// </summary>
        private int _requiredServicesCount;
        private int _servicesReadyCount;
        private string _currentBlockingServiceName;
        private Dictionary<Type, IService> _requiredServices;

        /// <summary>
        /// Stays NOT_RECEIVED until the force-update service reports a status, and the routine
        /// waits on it before the other checks.
        /// </summary>
        UpdateStatusIdentifier _updateStatus;
        private LoadingScreenHandler _loadingScreenHandler;

        private SessionInfo? _sessionInfo;

        public bool LoadingLevel { get { return _loadingLevel; } }

        public SceneControlService()
        {
            _requiredServices = new Dictionary<Type, IService>();
            _requiredServicesCount = 0;
            _servicesReadyCount = 0;
            // NOT_INITIALIZED lets the guard in Initialize pass the first time only.
            _status = ServiceStatus.NOT_INITIALIZED;
        }

        public void AttachToGameObject(GameObject runtimeAttachable)
        {
            _runtimeAttachable = runtimeAttachable;
        }

        public override void Initialize()
        {
            if (_status != ServiceStatus.NOT_INITIALIZED)
            {
                return;
            }

            _status = ServiceStatus.OFFLINE;
            _updateStatus = UpdateStatusIdentifier.NOT_RECEIVED;

            _sessionInfo = null;

            SceneManager.LoadScene("LoadingScene");
        }

        public override void GoOnline()
        {
            if (_status == ServiceStatus.ONLINE)
            {
                return;
            }

            // A load that is already running is not restarted: SceneLoadRoutine returns at once
            // while _loadingLevel is set.
            ThreadDispatcher.ExecuteCoroutineOnMainThread(SceneLoadRoutine());
        }

        public override void GoOffline()
        {
        }

        public override Type GetIType()
        {
            return typeof(SceneControlService);
        }

        public void LinkService(CognitoIDService cognito)
        {
            cognito.StatusChanged += OnStatusChanged;
            // Dictionary.Add throws if the same dependency type is linked twice.
            _requiredServices.Add(typeof(CognitoIDService), cognito);
            _requiredServicesCount++;

            SetBlockingServiceName();
        }

        public void LinkService(ForceUpdateService forceUpdateService)
        {
            forceUpdateService.StatusChanged += OnStatusChanged;
            _requiredServices.Add(typeof(ForceUpdateService), forceUpdateService);
            _requiredServicesCount++;

            SetBlockingServiceName();
        }

        public void LinkService(ServerProxyService serverProxy)
        {
            _serverProxy = serverProxy;
            _serverProxy.StatusChanged += OnStatusChanged;
            _serverProxy.SessionStatusChanged += OnSessionStatusChanged;
            // Keyed by the proxy's GetIType rather than its class, so OnStatusChanged removes it
            // only when the type sent with the event equals that key.
            _requiredServices.Add(_serverProxy.GetIType(), _serverProxy);
            _requiredServicesCount++;

            SetBlockingServiceName();
        }

        private void OnStatusChanged(ServiceStatus status, Type type)
        {
            if (type == typeof(ForceUpdateService))
            {
                // Any status from the force-update service other than ONLINE marks an update as
                // required; after ONLINE the handler is unsubscribed below, so that result stays.
                _updateStatus = status == ServiceStatus.ONLINE ? UpdateStatusIdentifier.OK : UpdateStatusIdentifier.REQUIRES_UPDATE;
            }

            if (status == ServiceStatus.ONLINE &&
                _requiredServices.ContainsKey(type))
            {
                // Unsubscribing keeps a later ONLINE from the same service from being counted
                // twice.
                _requiredServices[type].StatusChanged -= OnStatusChanged;
                _requiredServices.Remove(type);

                _servicesReadyCount++;

                SetBlockingServiceName();
            }
        }

        private void OnSessionStatusChanged(bool sessionActive)
        {
            // If we are loading the level, and the session becomes inactive, then
            // reload the scene go back to waiting for the first session Status update.
            if (!sessionActive)
            {
                // Clearing the info makes the routine wait for new session info; if a load is
                // already running, the new routine exits at its guard and the running one sees the
                // cleared value at its next check.
                _sessionInfo = null;
                ThreadDispatcher.ExecuteCoroutineOnMainThread(SceneLoadRoutine());
            }
        }

        public void OnSessionInfoReceived(SessionInfo sessionInfo, bool initial)
        {
            _sessionInfo = sessionInfo;
        }

        private void SetBlockingServiceName()
        {
            if (_requiredServices.Count == 0)
            {
                _currentBlockingServiceName = string.Empty;
            }
            else
            {
                // Labels the wait with the first key in the dictionary's enumeration order;
                // SceneLoadRoutine shows it while dependencies are pending.
                _currentBlockingServiceName = string.Format("Waiting for {0}", _requiredServices.Keys.First().Name.ToString());
            }
        }

        IEnumerator SceneLoadRoutine()
        {
            if (_loadingLevel)
            {
                yield break;
            }

            _loadingLevel = true;

            float fadeTimer = 0f;

            if (_loadingScreenHandler == null)
            {
                // Created only when no handler remains. A successful run destroys it at the end,
                // while an early exit for an update or reconnect keeps it, so the next run takes
                // the else branch and hides both dialogs.
                _loadingScreenHandler = GameObjectUtils.InstantiateResource<LoadingScreenHandler>(LOADING_SCREEN_HANDLER_PREFAB_PATH, false);
                UnityEngine.Object.DontDestroyOnLoad(_loadingScreenHandler);

                if (_loadingScreenHandler == null)
                {
                    Debug.LogError("Fatal Error -- No Loading Screen Handler found");
                    yield break;
                }

                Canvas loadingCanvas = _loadingScreenHandler.GetComponentInChildren<Canvas>();
                if (loadingCanvas != null)
                {
                    loadingCanvas.sortingOrder = 200;
                }

                _loadingScreenHandler.SetProxyService(_serverProxy);

                _loadingScreenHandler.ToggleUpdateGameDialog(false);
                _loadingScreenHandler.ToggleReconnectDialog(false);

                string initialInfo = _updateStatus == UpdateStatusIdentifier.NOT_RECEIVED ? "Waiting for Compatibility check" : "Waiting for Session Info";
                _loadingScreenHandler.UpdateLoadingScreen(0, initialInfo);

                fadeTimer = 0f;
                // Fades in over FadeDuration: with 0.5 seconds and 0.1-second frames the value
                // steps 0.2, 0.4 and so on up to 1. The do-while runs at least one frame.
                do
                {
                    yield return null;

                    fadeTimer += Time.deltaTime;
                    _loadingScreenHandler.UpdateFade(Mathf.Lerp(0f, 1f, Mathf.Clamp01(fadeTimer / _loadingScreenHandler.FadeDuration)));
                }
                while (fadeTimer < _loadingScreenHandler.FadeDuration);
            }
            else
            {
                _loadingScreenHandler.ToggleUpdateGameDialog(false);
                _loadingScreenHandler.ToggleReconnectDialog(false);
            }

            // Replaces the current scene with an empty one while the loading screen, marked
            // DontDestroyOnLoad, stays up; the pauses below space out the sprite lookup clear and
            // the forced collection.
            SceneManager.LoadScene("EmptyScene");

            WaitForSeconds waitInterval = new WaitForSeconds(0.2f);
            yield return waitInterval;

            UIUtils.ClearSpriteLookup();

            yield return waitInterval;

            GC.Collect();

            yield return waitInterval;

            while (_updateStatus == UpdateStatusIdentifier.NOT_RECEIVED)
            {
                _loadingScreenHandler.UpdateLoadingScreen(CalculateLoadingProgress(0, false), "Waiting for Compatibility check");
                yield return waitInterval;
            }

            // An update requirement ends the run with the update dialog and clears _loadingLevel,
            // so a later GoOnline or session loss can start again.
            if (_updateStatus == UpdateStatusIdentifier.REQUIRES_UPDATE)
            {
                _loadingScreenHandler.ToggleUpdateGameDialog(true);
                _loadingLevel = false;
                yield break;
            }

            while (_requiredServices.Count > 0)
            {
                _loadingScreenHandler.UpdateLoadingScreen(
                    CalculateLoadingProgress(0, false),
                    _currentBlockingServiceName);
                yield return waitInterval;
            }

            DateTime bailoutTime = DateTime.UtcNow.AddSeconds(SESSION_INFO_WAIT_THRESHOLD);
            while (_sessionInfo == null &&
                   DateTime.UtcNow < bailoutTime)
            {
                _loadingScreenHandler.UpdateLoadingScreen(CalculateLoadingProgress(0, false), "Waiting for Session Info");
                yield return waitInterval;
            }

            // A missing session or an empty scene name ends the run with the reconnect dialog.
            if (_sessionInfo == null ||
                string.IsNullOrEmpty(_sessionInfo.Value.SceneName))
            {
                _loadingScreenHandler.ToggleReconnectDialog(true);
                _loadingLevel = false;
                yield break;
            }

            if (SceneLoadBegan != null)
            {
                SceneLoadBegan(_sessionInfo.Value.SceneName);
            }

            AsyncOperation sceneLoadOp = SceneManager.LoadSceneAsync(_sessionInfo.Value.SceneName);
            // With activation held back, Unity stops reporting progress at 0.9, which is why the
            // loop below waits for that value rather than 1.
            sceneLoadOp.allowSceneActivation = false;

            var sceneLoadInfo = string.Format("Loading Scene {0}", _sessionInfo.Value.SceneName);
            while (sceneLoadOp.progress < 0.9f)
            {
                _loadingScreenHandler.UpdateLoadingScreen(CalculateLoadingProgress(sceneLoadOp.progress, false), sceneLoadInfo);
                yield return waitInterval;
            }

            if (_updateStatus != UpdateStatusIdentifier.OK)
            {
                Debug.LogError("You've done goofed -- All the required services have gone online, however we're still not cleared to continue. Oh well, let's continue anyway");
            }

            // The service reports ONLINE once the scene has loaded but before it activates; the
            // message above is only logged and the load carries on.
            ChangeStatus(ServiceStatus.ONLINE);

            sceneLoadOp.allowSceneActivation = true;

            while (sceneLoadOp.progress < 1)
            {
                yield return null;
                _loadingScreenHandler.UpdateLoadingScreen(CalculateLoadingProgress(sceneLoadOp.progress, ClientScene.objects != null && ClientScene.objects.Count > 0),
                    "Finalizing scene load");
            }

            DateTime bailOutTimeForObjectCheck = DateTime.UtcNow.AddSeconds(10);
            // Waits up to 10 seconds for networked objects; the load completes either way and the
            // final text says whether they arrived.
            while ((ClientScene.objects == null || ClientScene.objects.Count < 1) &&
                DateTime.UtcNow < bailOutTimeForObjectCheck)
            {
                yield return waitInterval;
                _loadingScreenHandler.UpdateLoadingScreen(CalculateLoadingProgress(1, false), "Waiting for Networked Objects");
            }

            // Final loading wrap up
            var finalText = string.Format("Loading complete (Objects {0})", ClientScene.objects != null && ClientScene.objects.Count > 0 ? "ready" : "not ready");
            _loadingScreenHandler.UpdateLoadingScreen(1, finalText);

            yield return waitInterval;

            // Reverse fade from 1 down to 0, stepping the same way as the fade-in.
            fadeTimer = 0f;
            do
            {
                yield return null;

                fadeTimer += Time.deltaTime;
                _loadingScreenHandler.UpdateFade(Mathf.Lerp(1f, 0f, Mathf.Clamp01(fadeTimer / _loadingScreenHandler.FadeDuration)));
            }
            while (fadeTimer < _loadingScreenHandler.FadeDuration);

            if (SceneLoaded != null)
            {
                SceneLoaded(_sessionInfo.Value.SceneName);
            }

            _loadingLevel = false;
            ActiveSceneName = _sessionInfo.Value.SceneName;

            // With the handler destroyed, the next run builds a new loading screen and fades it in
            // from 0.
            UnityEngine.Object.Destroy(_loadingScreenHandler.gameObject);
        }

        private float CalculateLoadingProgress(float sceneLoadProgress, bool objectsSpawned)
        {
            // Splits 1 into 4 + n equal shares for n linked dependencies: one each for scene load,
            // session info, update status and spawned objects, and n for the dependencies in
            // proportion to how many are ready. With n = 3 a share is 1/7; with the update status
            // received, 2 of 3 dependencies ready and nothing else, the value is 1/7 + (2/3)(3/7)
            // = 3/7, about 0.43. With everything done the shares add up to 1.
            float progressPerLoadType = 1.0f / (4 + _requiredServicesCount);
            return Mathf.Lerp(0f, progressPerLoadType, sceneLoadProgress / 1f) + // Scene Async Load
                   Mathf.Lerp(0f, progressPerLoadType * _requiredServicesCount, Mathf.Clamp01((float)_servicesReadyCount / _requiredServicesCount)) + // Services
                   (_sessionInfo != null ? progressPerLoadType : 0) + // Session Info
                   (_updateStatus != UpdateStatusIdentifier.NOT_RECEIVED ? progressPerLoadType : 0) + // Update Info
                   (objectsSpawned ? progressPerLoadType : 0); // Objects spawned
        }
    }
}

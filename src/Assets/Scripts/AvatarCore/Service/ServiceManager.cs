/*
 * Builds three service containers (core, internal and game), wires their dependencies and event
 * subscriptions, and brings them online in a fixed sequence driven by callbacks. Init creates
 * every container, links dependencies across all three, initializes core, then starts the scene
 * control service and waits for the force-update compatibility check. When that check completes,
 * the internal group is initialized and core goes online; the identity service reaching ONLINE
 * brings internal online. The first valid session info initializes the game group. OnStatusChanged
 * then chains scene control, player data and messaging before the whole game group goes online.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DraroZo.Services;
using DraroZo.Services.Utils;
using DraroZo.Services.Shared;
using DraroZo.Services.Shared.Core;
using DraroZo.Services.Client;
using DraroZo.Services.Client.Core;
using DraroZo.Services.Client.Internal;

namespace DraroZo.Avatar
{
public class ServiceManager
{
    /// <summary>
    /// Set to true at the end of the first HandleSessionInfo call, whether or not that session info
    /// was valid; it gates game-group initialization and the version merge.
    /// </summary>
    private bool _initialSessionInfoReceived;
    private ServiceContainer _coreServices;
    private ServiceContainer _gameServices;
    private ServiceContainer _internalServices;
    /// <summary>
    /// Filled by CheckOtherRequirements with every service implementing IRequireServerAccess, in
    /// the order the containers list them, and exposed unchanged through ServerAccessorList.
    /// </summary>
    private readonly List<IRequireServerAccess> _serverAccessorList = new List<IRequireServerAccess>();
    /// <summary>
    /// Created in Init; it must exist before MessagingService reports ONLINE, because that branch
    /// of OnStatusChanged subscribes to its ConnectivityChanged event.
    /// </summary>
    private NetworkManager _networkManager;

    private CliArgs _cliArgs;
    private EnvArgs _envArgs;

    public ServiceManager(CliArgs args, EnvArgs envArgs)
    {
        _cliArgs = args;
        _envArgs = envArgs;
    }

    #region Create Service Containers

    void CreateCoreServices()
    {
        _coreServices = new ServiceContainer();

        // core services here, order matters.
        _coreServices.AddService(new CognitoIDService());
        _coreServices.AddService(new ForceUpdateService());
        _coreServices.AddService(new PlayerPrefsCacheService());
        _coreServices.AddService(new CloudDataService());
    }

    void CreateInternalServices()
    {
        _internalServices = new ServiceContainer();
        
        _internalServices.AddService(new AnalyticsService());
        // ServerProxyService gets this manager and the command-line arguments passed to the
        // constructor.
        _internalServices.AddService(new ServerProxyService(this, _cliArgs));
    }

    #region Create Game Services

    /// <summary>
    /// The GameObject is the same one Init attaches its runtime helpers to; SceneControlService is
    /// attached to it before being added to the container.
    /// </summary>
    void CreateGameServices(GameObject runtimeAttachable)
    {
        _gameServices = new ServiceContainer();

        _gameServices.AddService(new PlayerDataService());
        _gameServices.AddService(new MessagingService());
        _gameServices.AddService(new ClientGameConfigurationService(this));
        _gameServices.AddService(new PlayerPresenceService());
        _gameServices.AddService(new LevelInstanceService());
        _gameServices.AddService(new ChatService());
        _gameServices.AddService(new FriendsService());
        _gameServices.AddService(new GameEventService());
        _gameServices.AddService(new NativeService());
        _gameServices.AddService(new SocialService());

        _gameServices.AddService(new UNETService());
        _gameServices.AddService(new StoreService());
        _gameServices.AddService(new UnityAdsService());
        _gameServices.AddService(new NotificationService());
        _gameServices.AddService(new PlayerRelationshipService());
        _gameServices.AddService(new FeedService());

        SceneControlService sceneControlService = new SceneControlService();
        sceneControlService.AttachToGameObject(runtimeAttachable);
        _gameServices.AddService(sceneControlService);
    }
    #endregion
    #endregion

    /// <summary>
    /// Runs after the core group is initialized. It subscribes to the compatibility check before
    /// starting scene control, so the completion callback is in place first.
    /// </summary>
    private void OnInit()
    {
        _initialSessionInfoReceived = false;

        ForceUpdateService updateService = GetService<ForceUpdateService>();
        updateService.CompatabilityCheckComplete += OnCompatabilityCheckComplete;

        SceneControlService sceneControlService = _gameServices.GetService<SceneControlService>();
        sceneControlService.Initialize();

        sceneControlService.GoOnline();
    }

    #region Linking and Adding Service Dependencies

    /// <summary>
    /// Checks each marker interface independently, so a service needing several dependencies gets
    /// each one linked. Every lookup goes through GetService, which picks the container from the
    /// requested type, so a game service can receive a core or internal dependency.
    /// </summary>
    void LinkRequiredServices(IService service)
    {
        if (service is IRequireService<CognitoIDService>)
        {
            (service as IRequireService<CognitoIDService>).LinkService(GetService<CognitoIDService>());
        }
        if (service is IRequireService<IAnalyticsService>)
        {
            (service as IRequireService<IAnalyticsService>).LinkService(GetService<IAnalyticsService>());
        }
        if (service is IRequireService<PlayerDataService>)
        {
            (service as IRequireService<PlayerDataService>).LinkService(GetService<PlayerDataService>());
        }
        if (service is IRequireService<BaseGameConfigurationService>)
        {
            (service as IRequireService<BaseGameConfigurationService>).LinkService(GetService<BaseGameConfigurationService>());
        }
        if (service is IRequireService<MessagingService>)
        {
            (service as IRequireService<MessagingService>).LinkService(GetService<MessagingService>());
        }
        if (service is IRequireService<IPlayerPresenceService>)
        {
            (service as IRequireService<IPlayerPresenceService>).LinkService(GetService<IPlayerPresenceService>());
        }
        if (service is IRequireService<SceneControlService>)
        {
            (service as IRequireService<SceneControlService>).LinkService(GetService<SceneControlService>());
        }
        if (service is IRequireService<ForceUpdateService>)
        {
            (service as IRequireService<ForceUpdateService>).LinkService(GetService<ForceUpdateService>());
        }
        if (service is IRequireService<IFriendsService>)
        {
            (service as IRequireService<IFriendsService>).LinkService(GetService<IFriendsService>());
        }
        if (service is IRequireService<SocialService>)
        {
            (service as IRequireService<SocialService>).LinkService(GetService<SocialService>());
        }
        if (service is IRequireService<IMultiplayerService>)
        {
            (service as IRequireService<IMultiplayerService>).LinkService(GetService<IMultiplayerService>());
        }
        if (service is IRequireService<GameEventService>)
        {
            (service as IRequireService<GameEventService>).LinkService(GetService<GameEventService>());
        }
        if (service is IRequireService<IAdsService>)
        {
            (service as IRequireService<IAdsService>).LinkService(GetService<IAdsService>());
        }
        if (service is IRequireService<INotificationService>)
        {
            (service as IRequireService<INotificationService>).LinkService(GetService<INotificationService>());
        }
        if (service is IRequireService<ICacheService>)
        {
            (service as IRequireService<ICacheService>).LinkService(GetService<ICacheService>());
        }
        if (service is IRequireService<CloudDataService>)
        {
            (service as IRequireService<CloudDataService>).LinkService(GetService<CloudDataService>());
        }
        if (service is IRequireService<ServerProxyService>)
        {
            (service as IRequireService<ServerProxyService>).LinkService(GetService<ServerProxyService>());
        }
        if (service is IRequireService<IInstanceService>)
        {
            (service as IRequireService<IInstanceService>).LinkService(GetService<IInstanceService>());
        }
        if (service is IRequireService<PlayerRelationshipService>)
        {
            (service as IRequireService<PlayerRelationshipService>).LinkService(GetService<PlayerRelationshipService>());
        }
        if (service is IRequireService<FeedService>)
        {
            (service as IRequireService<FeedService>).LinkService(GetService<FeedService>());
        }
    }

    /// <summary>
    /// Subscribes the service to this manager's app-state, reset, version-merge and session-info
    /// events and records server accessors. Each call adds handlers again, so calling it twice for
    /// one service would deliver every event to that service twice.
    /// </summary>
    void CheckOtherRequirements(IService service)
    {
        if (service is IRequireAppStateUpdate)
        {
            ApplicationPaused += (service as IRequireAppStateUpdate).OnApplicationPaused;
            ApplicationQuit += (service as IRequireAppStateUpdate).OnApplicationQuit;
        }

        if (service is IRequireReset)
        {
            ResetData += (service as IRequireReset).OnResetData;
        }

        if (service is IRequireGameVersionMerge)
        {
            MergeGameVersions += (service as IRequireGameVersionMerge).OnMergeGameVersions;
        }
        
        if(service is IRequireServerAccess)
        {
            _serverAccessorList.Add(service as IRequireServerAccess);
        }
        
        if (service is IRequireSessionInfo)
        {
            SessionInfoReceived += (service as IRequireSessionInfo).OnSessionInfoReceived;
        }

    }

    #endregion

    /// <summary>
    /// One-shot: it unsubscribes itself first. When the API is incompatible, all PlayerPrefs and
    /// the cache are wiped, which also removes the stored "GameVersion" key. The identity status
    /// handler is attached before core goes online so its ONLINE transition cannot be missed.
    /// </summary>
    void OnCompatabilityCheckComplete(bool isApiCompatible, bool isVersionCompatible)
    {
        ForceUpdateService updateService = GetService<ForceUpdateService>();
        updateService.CompatabilityCheckComplete -= OnCompatabilityCheckComplete;

        ICacheService cacheService = GetService<ICacheService>();

        if (!isApiCompatible)
        {
            PlayerPrefs.DeleteAll();
            cacheService.ClearCache();
        }

        CognitoIDService identityService = GetService<CognitoIDService>();
        identityService.StatusChanged += OnStatusChanged;

        InitializeServices(ServiceGroupIdentifier.INTERNAL);
        _coreServices.GoOnline();
    }

    /// <summary>
    /// Compares only the second dot-separated field. Example: stored "1.4.2" and current "1.5.0"
    /// give 4 and 5; 5 &lt;= 4 is false, so it is incompatible. With no stored key the current
    /// version is the default, so both fields match and the result is true. The current version is
    /// saved only after both parses succeed.
    /// </summary>
    private bool CheckGameVersionCompatability(out string previousGameVersionString)
    {
        try
        {
            previousGameVersionString = PlayerPrefs.GetString("GameVersion", GameConfig.Version);
            
            int previousVersionMinorNumber = int.Parse(previousGameVersionString.Split('.')[1]);
            int currentVersionMinorNumber = int.Parse(GameConfig.Version.Split('.')[1]);
            PlayerPrefs.SetString("GameVersion", GameConfig.Version);

            return currentVersionMinorNumber <= previousVersionMinorNumber;
        }
        catch (Exception e)
        {
            // A version with no second field (for example "1") makes Split return one element and
            // indexing [1] throws; parse errors land here too. The result is then treated as
            // compatible with a null previous version, so no merge runs.
            Debug.LogError(string.Format("ServiceManager -- Unable to verify Version Compatability, exception: {0}", e.ToString()));
            previousGameVersionString = null;
            return true;
        }
        
    }

    /// <summary>
    /// Matching is by exact Type equality, so each branch fires only when the service reports
    /// exactly that type; the IMultiplayerService branch needs the interface type itself. Each
    /// branch detaches this handler once its service is ONLINE, so later status changes of that
    /// service are not handled here.
    /// </summary>
    void OnStatusChanged(ServiceStatus serviceStatus, Type serviceType)
    {
        if(GameConfig.DebugAllFlag)
        {
            Debug.Log(string.Format("Service {0} changed to {1}", serviceType, serviceStatus));
        }

        // Identity ONLINE is the step that brings the internal group online; the subscription
        // comes from OnCompatabilityCheckComplete.
        if (serviceType == typeof(CognitoIDService))
        { 
            if(serviceStatus == ServiceStatus.ONLINE)
            {
                CognitoIDService cognitoService = GetService<CognitoIDService>();
                cognitoService.StatusChanged -= OnStatusChanged;

                if (GameConfig.DebugAllFlag)
                {
                    Debug.Log("ServiceManager -- InternalServices GoOnline");
                }

                _internalServices.GoOnline();
            }
        }
        else if(serviceType == typeof(SceneControlService))
        {
            // Scene control ONLINE starts player data (unless it has already left OFFLINE) and the
            // multiplayer service in parallel.
            if(serviceStatus == ServiceStatus.ONLINE)
            {
                SceneControlService sceneControlService = GetGameService<SceneControlService>();
                sceneControlService.StatusChanged -= OnStatusChanged;
                
                if(GameConfig.DebugAllFlag)
                {
                    Debug.Log("SequentialOnlineForGameServices - SceneControlService = ONLINE");
                }

                PlayerDataService playerDataService = GetGameService<PlayerDataService>();
                if (playerDataService.Status == ServiceStatus.OFFLINE)
                {
                    playerDataService.GoOnline();
                }

                IMultiplayerService multiplayerService = GetGameService<IMultiplayerService>();
                multiplayerService.GoOnline();
            }
        }
        else if (serviceType == typeof(PlayerDataService))
        {
            PlayerDataService playerDataService = GetGameService<PlayerDataService>();

            // OFFLINE triggers another GoOnline attempt on every report, with no retry limit,
            // until ONLINE arrives.
            if (serviceStatus == ServiceStatus.OFFLINE)
            {
                playerDataService.GoOnline();
            }
            else if(serviceStatus == ServiceStatus.ONLINE)
            {
                playerDataService.StatusChanged -= OnStatusChanged;
                if(GameConfig.DebugAllFlag)
                {
                    Debug.Log("SequentialOnlineForGameServices - PlayerDataService = ONLINE");
                }

                // Messaging is brought online only after player data is ONLINE, giving the order
                // scene control, then player data, then messaging.
                MessagingService messageService = GetGameService<MessagingService>();
                messageService.GoOnline();
            }
        }
        else if (serviceType == typeof(MessagingService))
        {
            if(serviceStatus == ServiceStatus.ONLINE)
            {
                MessagingService messageService = GetGameService<MessagingService>();
                messageService.StatusChanged -= OnStatusChanged;

                if(GameConfig.DebugAllFlag)
                {
                    Debug.Log("SequentialOnlineForGameServices - MessagingService = ONLINE");
                    Debug.Log("SequentialOnlineForGameServices -- GameServices going ONLINE");
                }

                // Connectivity is watched only from here on; changes reported before messaging is
                // ONLINE are not acted on.
                _networkManager.ConnectivityChanged += OnConnectivityChanged;
                _gameServices.GoOnline();
            }
        }
        else if (serviceType == typeof(IMultiplayerService))
        {
            IMultiplayerService multiplayerService = GetGameService<IMultiplayerService>();
            if(serviceStatus == ServiceStatus.ONLINE)
            {
                multiplayerService.StatusChanged -= OnStatusChanged;

                if (GameConfig.DebugAllFlag)
                {
                    Debug.Log("SequentialOnlineForGameServices - IMultiplayerService = ONLINE");
                }
            }
            else if(serviceStatus == ServiceStatus.OFFLINE)
            {
                // Like player data, each OFFLINE report triggers an immediate new GoOnline
                // attempt.
                multiplayerService.GoOnline();
                if (GameConfig.DebugAllFlag)
                {
                    Debug.Log("SequentialOnlineForGameServices - IMultiplayerService re-trying to GoOnline");
                }
            }
        }
    }

    /// <summary>
    /// On the first call, a valid session initializes the game group. Every call then notifies
    /// session-info subscribers, and the first call may also run the version merge. Because the
    /// flag is set at the end regardless of validity, only the first call can initialize the game
    /// group.
    /// </summary>
    public void HandleSessionInfo(SessionInfo sessionInfo)
    {
        if (!_initialSessionInfoReceived && sessionInfo.IsValid)
        {
            // we only want to initialize game services once to avoid instancing problems in objects that are Service dependents. 
            InitializeServices(ServiceGroupIdentifier.GAME);
        }
        if(SessionInfoReceived != null)
        {
            // The second argument is true only on the first call, letting subscribers tell the
            // initial session from later ones.
            SessionInfoReceived(sessionInfo, !_initialSessionInfoReceived);
        }

        string previousGameVersionString;
        // The version check runs only on the first call, and it is skipped entirely on later
        // calls, so the stored "GameVersion" is updated at most once per manager.
        if (!_initialSessionInfoReceived && !CheckGameVersionCompatability(out previousGameVersionString))
        {
            // An empty or null previous version means nothing to merge from; null comes from the
            // exception path in CheckGameVersionCompatability.
            if (!string.IsNullOrEmpty(previousGameVersionString))
            {
                if (MergeGameVersions != null)
                {
                    MergeGameVersions(previousGameVersionString, GameConfig.Version);
                }
            }
        }

        _initialSessionInfoReceived = true;
    }

    #region Events

    public delegate void ServiceGroupEventHandler(ServiceGroupIdentifier group);

    /// <summary>
    /// The bool is true only for the first session info this manager handles.
    /// </summary>
    public delegate void SessionInfoEventHandler(SessionInfo sessionInfo, bool initial);

    private delegate void ApplicationPauseEventHandler(bool isPaused);

    private delegate void ApplicationQuitEventHandler();

    private delegate void GameVersionMergeHandler(string previousVersion, string currentVersion);
    /// <summary>
    /// Returns the live list, so callers see and can modify the same instance this manager fills.
    /// </summary>
    public List<IRequireServerAccess> ServerAccessorList
    {
        get
        {
            return _serverAccessorList;
        }
    }

    /// <summary>
    /// Raised by InitializeServices after the named group's Initialize returns.
    /// </summary>
    public event ServiceGroupEventHandler ServiceGroupInitialized;

    public delegate void ResetEventHandler();

    public event ResetEventHandler ResetData;

    private event ApplicationPauseEventHandler ApplicationPaused;

    private event ApplicationQuitEventHandler ApplicationQuit;

    private event GameVersionMergeHandler MergeGameVersions;

    private event SessionInfoEventHandler SessionInfoReceived;

    #endregion

    #region Public methods

    /// <summary>
    /// Order matters: every container must exist before HandleServiceDependencies, because linking
    /// looks up services across all three. The network manager must exist before messaging goes
    /// online. Core is initialized before OnInit starts scene control and listens for the
    /// compatibility check.
    /// </summary>
    public void Init(GameObject runtimeAttachable)
    {
        _logger.Info("Initializing");

        Amazon.UnityInitializer.AttachToGameObject(runtimeAttachable);
        // Switches the AWS SDK's HTTP client to UnityWebRequest.
        Amazon.AWSConfigs.HttpClient = Amazon.AWSConfigs.HttpClientOption.UnityWebRequest;
        NativeEvents.AttachToGameObject(runtimeAttachable);
        ThreadDispatcher.AttachToGameObject(runtimeAttachable);

        CreateCoreServices();
        CreateInternalServices();
        CreateGameServices(runtimeAttachable);
        _networkManager = new NetworkManager();

        HandleServiceDependencies();

        InitializeServices(ServiceGroupIdentifier.CORE);
        OnInit();
    }

    /// <summary>
    /// Static, so one logger is shared by every ServiceManager instance.
    /// </summary>
    private static LanroraLogger _logger = new LanroraLogger(typeof(ServiceManager));

    /// <summary>
    /// Only internal and game groups follow connectivity; core services are neither taken offline
    /// nor restarted here.
    /// </summary>
    private void OnConnectivityChanged(bool hasConnectivity)
    {
        if(hasConnectivity)
        {
            _logger.Info("ServiceManager -- Services going back online");
            _internalServices.GoOnline();
            _gameServices.GoOnline();
        }
        else
        {
            _logger.Info("ServiceManager -- Services going offline");
            _internalServices.GoOffline();
            _gameServices.GoOffline();
        }
    }

    #region App State Events
    /// <summary>
    /// Forwards to every service implementing IRequireAppStateUpdate; the null check covers the
    /// case where none subscribed.
    /// </summary>
    public void HandleApplicationPause(bool isPaused)
    {
        if (ApplicationPaused != null)
        {
            ApplicationPaused(isPaused);
        }
    }

    /// <summary>
    /// Same forwarding as HandleApplicationPause, for the quit notification.
    /// </summary>
    public void HandleApplicationQuit()
    {
        if (ApplicationQuit != null)
        {
            ApplicationQuit();
        }
    }

    #endregion
    #region Data Handlers
    public void HandleResetData()
    {

    }


    #endregion

    #endregion

    #region Private methods

    /// <summary>
    /// Initializes exactly one group per call and then raises ServiceGroupInitialized with that
    /// group. CORE runs from Init, INTERNAL from the compatibility callback, and GAME from the
    /// first valid session info.
    /// </summary>
    private void InitializeServices(ServiceGroupIdentifier group)
    {
        switch (group)
        {
            case ServiceGroupIdentifier.CORE:
                _coreServices.Initialize();
                break;
            case ServiceGroupIdentifier.INTERNAL:
                _internalServices.Initialize();
                break;
            case ServiceGroupIdentifier.GAME:
                _gameServices.Initialize();
                break;
        }

        if(ServiceGroupInitialized != null)
        {
            ServiceGroupInitialized(group);
        }

    }

    /// <summary>
    /// Core services are never given dependencies through LinkRequiredServices; they only get event
    /// subscriptions. Internal and game services get both.
    /// </summary>
    private void HandleServiceDependencies()
    {
        // we need to handle the reset data method for all the services:
        foreach (IService service in _coreServices.GetServices())
        {
            CheckOtherRequirements(service);
        }

        foreach (IService service in _internalServices.GetServices())
        {
            LinkRequiredServices(service);
            CheckOtherRequirements(service);
        }

        foreach (IService service in _gameServices.GetServices())
        {
            LinkRequiredServices(service);
            CheckOtherRequirements(service);

            // Only game services marked IDependencyLinkedGameService feed OnStatusChanged, which
            // drives the sequential online chain.
            if (service is IDependencyLinkedGameService)
            {
                // inject status changed events for dependency linked services
                service.StatusChanged += OnStatusChanged;
            }
        }
    }

    /// <summary>
    /// Picks the container from the requested type: anything assignable to ICoreService goes to
    /// core, otherwise anything assignable to IInternalService goes to internal, and all other
    /// types go to game. Requesting an interface looks in the container that interface's hierarchy
    /// selects.
    /// </summary>
    private ServiceType GetService<ServiceType>() where ServiceType : IService
    {
        ServiceContainer serviceLocation;
        if (typeof(ICoreService).IsAssignableFrom(typeof(ServiceType)))
        {
            serviceLocation = _coreServices;
        }
        else if (typeof(IInternalService).IsAssignableFrom(typeof(ServiceType)))
        {
            serviceLocation = _internalServices;
        }
        else
        {
            serviceLocation = _gameServices;
        }

        return serviceLocation.GetService<ServiceType>();
    }

    /// <summary>
    /// Always looks in the game container; unlike GetService, it does not route by type. It is
    /// public, so callers outside this class can reach game services.
    /// </summary>
    public ServiceType GetGameService<ServiceType>() where ServiceType : IGameService
    {
        if (typeof(IGameService).IsAssignableFrom(typeof(ServiceType)))
        {
            return _gameServices.GetService<ServiceType>();
        }

        _logger.ErrorFormat("Requested Service ({0}) is not a GameService", typeof(ServiceType).ToString());
        throw new ServiceUnavailableException("Requested Service is not a GameService");
    }

    #endregion
}
}

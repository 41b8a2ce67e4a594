/*
 * Gives every derived component one-line access to the game's managers and client services, all
 * reached through the AvatarInitializer singleton. There are two access patterns. Manager
 * properties go through GameManager on every read and store nothing. Service properties ask
 * ServiceManager.GetGameService once and keep the first non-null answer in a private backing field
 * on this component. Every getter returns null (or false for _isServer) while the initializer or
 * GameManager is absent, so derived code must null-check results when it may run before startup
 * has finished. ResetData is the one member that dereferences the singleton without a check.
 */
using UnityEngine;
using DraroZo.Avatar;
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.Events;
using DraroZo.Avatar.UI;
using DraroZo.Services;

namespace DraroZo.Avatar {
    /// <summary>
    /// Base class for scene components that need shared game systems; subclasses inherit these
    /// protected shortcuts instead of holding their own serialized references or finding objects at
    /// runtime.
    /// </summary>
    public class AvatarMonoBehaviour : MonoBehaviour {
        /// <summary>
        /// Reports false rather than throwing when AvatarInitializer.Instance is null, so a
        /// component that runs before initialization, or in a scene without the initializer, takes
        /// the client path.
        /// </summary>
        protected bool _isServer {
            get {
                return AvatarInitializer.Instance != null ? AvatarInitializer.Instance.IsServer : false;
            }
        }

        /// <summary>
        /// Private and uncached, so derived classes cannot reach ServiceManager directly. Every
        /// service property below reads the current Instance through this getter at the moment of
        /// its lookup.
        /// </summary>
        private ServiceManager _serviceManager {
            get {
                return AvatarInitializer.Instance != null ? AvatarInitializer.Instance.ServiceManager : null;
            }
        }

        /// <summary>
        /// Every manager property depends on this getter. Each manager read costs two property
        /// calls here (the null test and the member access), and each call re-reads
        /// AvatarInitializer.Instance.
        /// </summary>
        private GameManager _gameManager {
            get {
                return AvatarInitializer.Instance != null ? AvatarInitializer.Instance.GameManager : null;
            }
        }

        /// <summary>
        /// Like the manager properties that follow, this holds no cache. If GameManager swaps its
        /// TileMap, the next read already returns the new object. A null result means either that
        /// GameManager is missing or that it has no controller assigned.
        /// </summary>
        protected TileMapController _tileMapController {
            get {
                return _gameManager != null ? _gameManager.TileMap : null;
            }
        }

        protected TilePaintingController _tilePaintingController {
            get {
                return _gameManager != null ? _gameManager.TilePaintingController : null;
            }
        }

        protected MusicController _musicController {
            get {
                return _gameManager != null ? _gameManager.MusicController : null;
            }
        }

        protected SoundEffectController _soundEffectController {
            get {
                return _gameManager != null ? _gameManager.SoundEffectController : null;
            }
        }

        /// <summary>
        /// Typed as BaseAudioController and read from its own GameManager member. Whether it is the
        /// same object as _musicController or _soundEffectController depends on how GameManager
        /// fills those members.
        /// </summary>
        protected BaseAudioController _audioController {
            get {
                return _gameManager != null ? _gameManager.AudioController : null;
            }
        }

        protected EventManager _eventManager {
            get {
                return _gameManager != null ? _gameManager.EventManager : null;
            }
        }

        protected PanelManager _panelManager {
            get {
                return _gameManager != null ? _gameManager.PanelManager : null;
            }
        }

        protected InputController _inputController {
            get {
                return _gameManager != null ? _gameManager.InputController : null;
            }
        }

        protected CameraManager _cameraManager {
            get {
                return _gameManager != null ? _gameManager.CameraManager : null;
            }
        }

        protected QualitySettingsController _qualitySettingsController {
            get {
                return _gameManager != null ? _gameManager.QualitySettingsController : null;
            }
        }


        /// <summary>
        /// Same pattern as the other managers. A derived class that blocks clicks through this
        /// value reaches the single instance stored on GameManager, so any state it changes is
        /// visible to every other component.
        /// </summary>
        protected ClickBlockerController _clickBlockerController {
            get {
                return _gameManager != null ? _gameManager.ClickBlockerController :  null;
            }
        }

        protected NPCManager _npcManager {
            get {
                return _gameManager != null ? _gameManager.NPCManager : null;
            }
        }

        protected NPCChatController _npcChatController {
            get {
                return _gameManager != null ? _gameManager.NPCChatController : null;
            }
        }

        protected ActivityFeedManager _activityFeedManager {
            get {
                return _gameManager != null ? _gameManager.ActivityFeedManager : null;
            }
        }

        protected OnboardingManager _onboardingManager {
            get {
                return _gameManager != null ? _gameManager.OnboardingManager : null;
            }
        }


        protected QuestManager _questManager {
            get {
                return _gameManager != null ? _gameManager.QuestManager : null;
            }
        }

        protected UIFXManager _uifxManager {
            get {
                return _gameManager != null ? _gameManager.UIFXManager : null;
            }
        }

        protected BattleManager _battleManager {
            get {
                return _gameManager != null ? _gameManager.BattleManager : null;
            }
        }

        /// <summary>
        /// Returns whatever Character3DView GameManager holds at the moment of the call, so a view
        /// created after this component started is still found without re-fetching.
        /// </summary>
        protected Character3DView _character3DView {
            get {
                return _gameManager != null ? _gameManager.Character3DView : null;
            }
        }

        protected FloatingUIManager _floatingUIManager
        {
            get
            {
                return _gameManager != null ? _gameManager.FloatingUIManager : null;
            }
        }

        protected PlayerSpawner _playerSpawner {
            get {
                return _gameManager != null ? _gameManager.PlayerSpawner : null;
            }
        }

        protected FeatureManager _featureManager
        {
            get
            {
                return _gameManager != null ? _gameManager.FeatureManager : null;
            }
        }

        protected BuildingUIManager _buildingUIManager
        {
            get
            {
                return _gameManager != null ? _gameManager.BuildingUIManager : null;
            }
        }

        /// <summary>
        /// The read-write handler properties store their value on GameManager, not on this
        /// component. A handler assigned by one subclass is therefore seen by every other
        /// AvatarMonoBehaviour. While GameManager is null, the assignment is dropped without error
        /// and a later get still returns null.
        /// </summary>
        protected BuildingActionHandler _buildingActionHandler
        {
            get
            {
                return _gameManager != null ? _gameManager.BuildingActionHandler : null;
            }
            set
            {
                if (_gameManager != null)
                {
                     _gameManager.BuildingActionHandler = value;
                }
            }
        }

        /// <summary>
        /// Write-through like _buildingActionHandler. Assigning null clears the shared handler for
        /// all components, not just this one.
        /// </summary>
        protected NPCActionHandler _npcActionHandler
        {
            get
            {
                return _gameManager != null ? _gameManager.NPCActionHandler : null;
            }
            set
            {
                if (_gameManager != null)
                {
                    _gameManager.NPCActionHandler = value;
                }
            }
        }

        protected OnboardingActionHandler _onboardingActionHandler
        {
            get
            {
                return _gameManager != null ? _gameManager.OnboardingActionHandler : null;
            }
            set
            {
                if (_gameManager != null)
                {
                    _gameManager.OnboardingActionHandler = value;
                }
            }
        }

        /// <summary>
        /// Shared, write-through slot on GameManager. Whichever component assigns last replaces the
        /// handler that other components read.
        /// </summary>
        protected GameStateActionHandler _gameStateActionHandler
        {
            get
            {
                return _gameManager != null ? _gameManager.GameStateActionHandler : null;
            }
            set
            {
                if (_gameManager != null)
                {
                    _gameManager.GameStateActionHandler = value;
                }
            }
        }

        protected MinigameActionHandler _minigameActionHandler
        {
            get
            {
                return _gameManager != null ? _gameManager.MinigameActionHandler : null;
            }
            set
            {
                if (_gameManager != null)
                {
                    _gameManager.MinigameActionHandler = value;
                }
            }
        }

        /// <summary>
        /// Last of the write-through handler slots. The rules are the same: the value lives on
        /// GameManager, and the assignment is ignored when there is no GameManager.
        /// </summary>
        protected FishingActionHandler _fishingActionHandler
        {
            get
            {
                return _gameManager != null ? _gameManager.FishingActionHandler : null;
            }
            set
            {
                if (_gameManager != null)
                {
                    _gameManager.FishingActionHandler = value;
                }
            }
        }

        /// <summary>
        /// Per-component cache. Ten components using this property each resolve and hold their own
        /// reference, even though they get the same object from ServiceManager.
        /// </summary>
        private DraroZo.Services.Client.PlayerDataService _playerDataServiceReference;
        protected DraroZo.Services.Client.PlayerDataService _playerDataService
        {
            get
            {
                // The cache is tested for null rather than with a "looked up" flag. A lookup that
                // returned null (no ServiceManager yet, or service not registered) is therefore
                // tried again on the next read, while a found service is kept for the rest of the
                // component's life.
                if (_playerDataServiceReference == null)
                {
                    // The lookup runs only when ServiceManager exists. Otherwise null is stored,
                    // which leaves the cache empty and allows a retry on the next access.
                    _playerDataServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.PlayerDataService>() : null;
                }

                return _playerDataServiceReference;
            }
        }

        private DraroZo.Services.Shared.BaseGameConfigurationService _configReference;
        /// <summary>
        /// Resolved by the type BaseGameConfigurationService from the Shared namespace, so the
        /// lookup depends on the service having been registered under that type with
        /// ServiceManager.
        /// </summary>
        protected DraroZo.Services.Shared.BaseGameConfigurationService _config
        {
            get
            {
                if (_configReference == null)
                {
                    // After the first success, a configuration service that ServiceManager later
                    // replaces is not seen here. This property keeps returning the object it first
                    // found.
                    _configReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Shared.BaseGameConfigurationService>() : null;
                }

                return _configReference;
            }
        }

        private DraroZo.Services.Shared.IInstanceService _levelInstanceServiceReference;
        /// <summary>
        /// Requested by interface, so the concrete instance service is whatever ServiceManager
        /// returns for IInstanceService. Code using this property sees only the interface members.
        /// </summary>
        protected DraroZo.Services.Shared.IInstanceService _levelInstanceService {
            get {
                if (_levelInstanceServiceReference == null) {
                    _levelInstanceServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Shared.IInstanceService>() : null;
                }

                return _levelInstanceServiceReference;
            }
        }

        private DraroZo.Services.Client.SceneControlService _sceneControllerReference;
        protected DraroZo.Services.Client.SceneControlService _sceneController {
            get {
                // Same lazy, retry-until-found caching as the other services. Scene code that
                // reads this in Awake, before services exist, gets null but can succeed on a later
                // frame.
                if (_sceneControllerReference == null) {
                    _sceneControllerReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.SceneControlService>() : null;
                }

                return _sceneControllerReference;
            }
        }

        private DraroZo.Services.Client.IPlayerPresenceService _playerPresenceServiceReference;
        protected DraroZo.Services.Client.IPlayerPresenceService _playerPresenceService {
            get
            {
                if (_playerPresenceServiceReference == null)
                {
                    // Interface lookup through the shared lazy-cache pattern. A null result here
                    // means the presence service was not available when this component first
                    // asked, and the lookup will be repeated.
                    _playerPresenceServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.IPlayerPresenceService>() : null;
                }

                return _playerPresenceServiceReference;
            }
        }

        private DraroZo.Services.Client.IFriendsService _friendsServiceReference;
        protected DraroZo.Services.Client.IFriendsService _friendsService
        {
            get
            {
                if (_friendsServiceReference == null)
                {
                    _friendsServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.IFriendsService>() : null;
                }

                return _friendsServiceReference;
            }
        }

        private DraroZo.Services.IThirdPartyMessageService _thirdPartyMessageServiceReference;
        protected DraroZo.Services.IThirdPartyMessageService _thirdPartyMessageService
        {
            get
            {
                if (_thirdPartyMessageServiceReference == null)
                {
                    // Resolved by the IThirdPartyMessageService interface in the DraroZo.Services
                    // namespace rather than the Client namespace. The lookup key is that interface
                    // type, not a concrete class.
                    _thirdPartyMessageServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.IThirdPartyMessageService>() : null;
                }

                return _thirdPartyMessageServiceReference;
            }
        }

        private DraroZo.Services.Client.ChatService _chatServiceReference;
        protected DraroZo.Services.Client.ChatService _chatService {
            get {
                if (_chatServiceReference == null) {
                    // Cached per component like the others. Once found, the same ChatService
                    // reference is returned even if the initializer later holds a different
                    // ServiceManager.
                    _chatServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.ChatService>() : null;
                }

                return _chatServiceReference;
            }
        }

        private DraroZo.Services.Client.NativeService _nativeServiceReference;
        protected DraroZo.Services.Client.NativeService _nativeService {
            get {
                if (_nativeServiceReference == null) {
                    _nativeServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.NativeService>() : null;
                }

                return _nativeServiceReference;
            }
        }

        private DraroZo.Services.Client.SocialService _socialServiceReference;
        protected DraroZo.Services.Client.SocialService _socialService {
            get {
                if (_socialServiceReference == null) {
                    _socialServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.SocialService>() : null;
                }

                return _socialServiceReference;
            }
        }

        private DraroZo.Services.IMultiplayerService _multiplayerServiceReference;
        protected DraroZo.Services.IMultiplayerService _multiplayerService {
            get {
                if (_multiplayerServiceReference == null) {
                    // Multiplayer lookup by the IMultiplayerService interface. Because only
                    // non-null results stick, calls made before the service is registered keep
                    // querying ServiceManager on each access.
                    _multiplayerServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.IMultiplayerService>() : null;
                }

                return _multiplayerServiceReference;
            }
        }

        /// <summary>
        /// The property name _events differs from its type; it returns the cached GameEventService
        /// and has nothing to do with the EventManager exposed through _eventManager.
        /// </summary>
        private DraroZo.Services.Client.GameEventService _eventsReference;
        protected DraroZo.Services.Client.GameEventService _events
        {
            get
            {
                if (_eventsReference == null)
                {
                    // Resolved only on first successful access, so an event subscription made
                    // through this property binds to the instance found at that moment.
                    _eventsReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.GameEventService>() : null;
                }

                return _eventsReference;
            }
        }

        private DraroZo.Services.Client.StoreService _storeServiceReference;
        protected DraroZo.Services.Client.StoreService _storeService
        {
            get
            {
                if (_storeServiceReference == null)
                {
                    // StoreService is fetched and kept lazily. Components that never touch the
                    // store never trigger this lookup.
                    _storeServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.StoreService>() : null;
                }

                return _storeServiceReference;
            }
        }

        private DraroZo.Services.Client.IAdsService _adsServiceReference;
        protected DraroZo.Services.Client.IAdsService _adsService
        {
            get
            {
                if (_adsServiceReference == null)
                {
                    // Ads service requested by the IAdsService interface. A null result while no
                    // implementation is registered is retried on each access.
                    _adsServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.IAdsService>() : null;
                }

                return _adsServiceReference;
            }
        }

        private DraroZo.Services.INotificationService _notificationServiceReference;
        protected DraroZo.Services.INotificationService _notificationService
        {
            get
            {
                if (_notificationServiceReference == null)
                {
                    // The notification service is looked up by the DraroZo.Services interface
                    // INotificationService and cached once found.
                    _notificationServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.INotificationService>() : null;
                }

                return _notificationServiceReference;
            }
        }

        private DraroZo.Services.Client.PlayerRelationshipService _playerRelationshipServiceReference;
        protected DraroZo.Services.Client.PlayerRelationshipService _playerRelationshipService
        {
            get
            {
                if (_playerRelationshipServiceReference == null)
                {
                    // Same cache-on-first-success rule. Each component keeps its own copy of the
                    // PlayerRelationshipService reference.
                    _playerRelationshipServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.PlayerRelationshipService>() : null;
                }

                return _playerRelationshipServiceReference;
            }
        }

        private DraroZo.Services.Client.FeedService _feedServiceReference;
        protected DraroZo.Services.Client.FeedService _feedService
        {
            get
            {
                if (_feedServiceReference == null)
                {
                    // Last service accessor. It behaves like the rest: null until ServiceManager
                    // can supply a FeedService, then fixed for this component.
                    _feedServiceReference = _serviceManager != null ? _serviceManager.GetGameService<DraroZo.Services.Client.FeedService>() : null;
                }

                return _feedServiceReference;
            }
        }

        /// <summary>
        /// Forwards straight to AvatarInitializer.Instance.ResetData with no null check, unlike
        /// every property above. It must only be called once the initializer singleton exists, or
        /// it throws a NullReferenceException. The service references this component has already
        /// cached are not cleared by this call.
        /// </summary>
        protected void ResetData() {
            AvatarInitializer.Instance.ResetData();
        }
    }
}

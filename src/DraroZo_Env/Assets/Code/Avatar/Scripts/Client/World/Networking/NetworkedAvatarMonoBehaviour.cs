/*
 * Base for networked components. It gives subclasses null-safe shortcuts to game managers and
 * lazily cached services, both reached through the AvatarInitializer singleton. It also routes
 * each frame's Update to a server, local-player or remote-client handler. The networking start
 * callbacks choose that handler: OnStartClient installs the remote handler and runs client setup
 * with the current ready flag. OnStartLocalPlayer swaps in the local handler, runs local setup and
 * sends a command to the server, which then sets the synchronised ready flag so other clients
 * receive it. The serialization, registration and dispatch members at the end keep that single
 * flag and single command in step across the network.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using DraroZo.Services;
using UnityEngine.Networking;
using DraroZo.Services.Client;
using UnityEngine.EventSystems;
using DraroZo.Services.Shared;
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Subclasses implement the three setup hooks and the two update hooks. The required
    /// NetworkIdentity is the component that _networkIdentity and the outgoing command message look
    /// up.
    /// </summary>
    [RequireComponent(typeof(NetworkIdentity))]
    [RequireComponent(typeof(NetworkedObjectTracker))]
    public abstract class NetworkedAvatarMonoBehaviour : NetworkBehaviour
    {
        #region Service References

        /// <summary>
        /// Caches for service lookups. Each is filled on the first successful access through its
        /// matching protected property below.
        /// </summary>
        private PlayerDataService _playerDataServiceReference = null;
        private BaseGameConfigurationService _configReference = null;
        private IInstanceService _levelInstanceServiceReference = null;
        private SceneControlService _sceneControllerReference = null;
        private IPlayerPresenceService _playerPresenceServiceReference = null;
        private IFriendsService _friendsServiceReference = null;
        private IThirdPartyMessageService _thirdPartyMessageServiceReference = null;
        private ChatService _chatServiceReference = null;
        private NativeService _nativeServiceReference = null;
        private SocialService _socialServiceReference = null;
        private IMultiplayerService _multiplayerServiceReference = null;
        private GameEventService _eventsReference = null;
        private StoreService _storeServiceReference = null;
        private IAdsService _adsServiceReference = null;
        private INotificationService _notificationServiceReference = null;
        private PlayerRelationshipService _playerRelationshipServiceReference = null;
        private FeedService _feedServiceReference = null;

        #endregion

        /// <summary>
        /// Cache for the _networkIdentity property.
        /// </summary>
        private NetworkIdentity _networkIdentityReference = null;

        /// <summary>
        /// Per-frame handler chosen by the start callbacks. Update calls whatever is assigned, and
        /// does nothing while it is null, before any start callback has run.
        /// </summary>
        private delegate void UpdateHandler();
        private UpdateHandler OnUpdate = null;

        /// <summary>
        /// Set to true on the server once the owning client reports ready. It reaches clients
        /// through dirty bit 1 in OnSerialize and OnDeserialize.
        /// </summary>
        [SyncVar] private bool _localClientReady = false;

        #region Abstract Functions

        /// <summary>
        ///  Does any set up needed for this object only on remote clients
        /// </summary>
        protected abstract void SetupAsClient(bool localClientReady);

        /// <summary>
        /// Does any set up needed for this object only on owning local clients
        /// </summary>
        protected abstract void SetupAsLocalClient();

        /// <summary>
        /// Does any set up needed for this object only on server
        /// </summary>
        protected abstract void SetupAsServer();

        /// <summary>
        /// Called to update local clients and remote clients
        /// </summary>
        protected abstract void OnClientUpdate();

        /// <summary>
        /// Called to update server
        /// </summary>
        protected abstract void OnServerUpdate();

        #endregion

        #region Shortcut Properties

        /// <summary>
        /// Every shortcut below returns null, or false for _isServer, while the AvatarInitializer
        /// instance or its GameManager is missing. Callers must therefore handle null during
        /// startup and teardown.
        /// </summary>
        private ServiceManager _serviceManager
        {
            get { return AvatarInitializer.Instance != null ? AvatarInitializer.Instance.ServiceManager : null; }
        }

        private GameManager _gameManager
        {
            get { return AvatarInitializer.Instance != null ? AvatarInitializer.Instance.GameManager : null; }
        }

        /// <summary>
        /// Reads the initializer's flag, not this behaviour's own network isServer, and is false
        /// whenever the initializer is missing.
        /// </summary>
        protected bool _isServer
        {
            get { return AvatarInitializer.Instance != null ? AvatarInitializer.Instance.IsServer : false; }
        }

        protected TileMapController _tileMapController
        {
            get { return _gameManager != null ? _gameManager.TileMap : null; }
        }

        protected TilePaintingController _tilePaintingController
        {
            get { return _gameManager != null ? _gameManager.TilePaintingController : null; }
        }

        protected MusicController _musicController
        {
            get { return _gameManager != null ? _gameManager.MusicController : null; }
        }

        protected SoundEffectController _soundEffectController
        {
            get { return _gameManager != null ? _gameManager.SoundEffectController : null; }
        }

        protected BaseAudioController _audioController
        {
            get { return _gameManager != null ? _gameManager.AudioController : null; }
        }

        protected Avatar.Events.EventManager _eventManager
        {
            get { return _gameManager != null ? _gameManager.EventManager : null; }
        }

        protected PanelManager _panelManager
        {
            get { return _gameManager != null ? _gameManager.PanelManager : null; }
        }

        protected InputController _inputController
        {
            get { return _gameManager != null ? _gameManager.InputController : null; }
        }

        protected CameraManager _cameraManager
        {
            get { return _gameManager != null ? _gameManager.CameraManager : null; }
        }

        protected ClickBlockerController _clickBlockerController
        {
            get { return _gameManager != null ? _gameManager.ClickBlockerController : null; }
        }

        protected NPCManager _npcManager
        {
            get { return _gameManager != null ? _gameManager.NPCManager : null; }
        }

        protected NPCChatController _npcChatController
        {
            get { return _gameManager != null ? _gameManager.NPCChatController : null; }
        }

        protected ActivityFeedManager _activityFeedManager
        {
            get { return _gameManager != null ? _gameManager.ActivityFeedManager : null; }
        }

        protected OnboardingManager _onboardingManager
        {
            get { return _gameManager != null ? _gameManager.OnboardingManager : null; }
        }

        protected QuestManager _questManager
        {
            get { return _gameManager != null ? _gameManager.QuestManager : null; }
        }

        protected UIFXManager _uifxManager
        {
            get { return _gameManager != null ? _gameManager.UIFXManager : null; }
        }

        protected BattleManager _battleManager
        {
            get { return _gameManager != null ? _gameManager.BattleManager : null; }
        }

        protected Character3DView _character3DView
        {
            get { return _gameManager != null ? _gameManager.Character3DView : null; }
        }

        protected FloatingUIManager _floatingUIManager
        {
            get { return _gameManager != null ? _gameManager.FloatingUIManager : null; }
        }

        protected PlayerSpawner _playerSpawner
        {
            get{ return _gameManager != null ? _gameManager.PlayerSpawner : null; }
        }

        protected FeatureManager _featureManager
        {
            get { return _gameManager != null ? _gameManager.FeatureManager : null; }
        }

        protected BuildingUIManager _buildingUIManager
        {
            get { return _gameManager != null ? _gameManager.BuildingUIManager : null; }
        }

        protected MinigameManager _minigameManager
        {
            get { return _gameManager != null ? _gameManager.MinigameManager : null; }
        }

        /// <summary>
        /// These setters write through to the shared GameManager, so an assignment here replaces
        /// the handler for every other user of it. When there is no GameManager the assignment is
        /// silently dropped.
        /// </summary>
        protected BuildingActionHandler _buildingActionHandler
        {
            get { return _gameManager != null ? _gameManager.BuildingActionHandler : null; }
            set { if (_gameManager != null) _gameManager.BuildingActionHandler = value; }
        }

        protected NPCActionHandler _npcActionHandler
        {
            get { return _gameManager != null ? _gameManager.NPCActionHandler : null; }
            set { if (_gameManager != null) _gameManager.NPCActionHandler = value; }
        }

        protected OnboardingActionHandler _onboardingActionHandler
        {
            get { return _gameManager != null ? _gameManager.OnboardingActionHandler : null; }
            set { if (_gameManager != null) _gameManager.OnboardingActionHandler = value; }
        }

        protected GameStateActionHandler _gameStateActionHandler
        {
            get { return _gameManager != null ? _gameManager.GameStateActionHandler : null; }
            set { if (_gameManager != null) _gameManager.GameStateActionHandler = value; }
        }

        protected MinigameActionHandler _minigameActionHandler
        {
            get { return _gameManager != null ? _gameManager.MinigameActionHandler : null; }
            set { if (_gameManager != null) _gameManager.MinigameActionHandler = value; }
        }
        protected FishingActionHandler _fishingActionHandler
        {
            get { return _gameManager != null ? _gameManager.FishingActionHandler : null; }
            set { if (_gameManager != null) _gameManager.FishingActionHandler = value; }
        }

        /// <summary>
        /// Lazy lookup: the first non-null result is cached. A null result is not cached, so the
        /// lookup is retried on every access until the service manager can supply the service. Each
        /// service property below follows the same pattern.
        /// </summary>
        protected PlayerDataService _playerDataService
        {
            get
            {
                if (_playerDataServiceReference == null)
                {
                    _playerDataServiceReference = _serviceManager != null ? _serviceManager.GetGameService<PlayerDataService>() : null;
                }
                return _playerDataServiceReference;
            }
        }

        protected BaseGameConfigurationService _config
        {
            get
            {
                if (_configReference == null)
                {
                    _configReference = _serviceManager != null ? _serviceManager.GetGameService<BaseGameConfigurationService>() : null;
                }
                return _configReference;
            }
        }

        protected IInstanceService _levelInstanceService
        {
            get
            {
                if (_levelInstanceServiceReference == null)
                {
                    _levelInstanceServiceReference = _serviceManager != null ? _serviceManager.GetGameService<IInstanceService>() : null;
                }
                return _levelInstanceServiceReference;
            }
        }

        protected SceneControlService _sceneController
        {
            get
            {
                if (_sceneControllerReference == null)
                {
                    _sceneControllerReference = _serviceManager != null ? _serviceManager.GetGameService<SceneControlService>() : null;
                }
                return _sceneControllerReference;
            }
        }
        
        protected IPlayerPresenceService _playerPresenceService
        {
            get
            {
                if (_playerPresenceServiceReference == null)
                {
                    _playerPresenceServiceReference = _serviceManager != null ? _serviceManager.GetGameService<IPlayerPresenceService>() : null;
                }
                return _playerPresenceServiceReference;
            }
        }

        protected IFriendsService _friendsService
        {
            get
            {
                if(_friendsServiceReference == null)
                {
                    _friendsServiceReference = _serviceManager != null ? _serviceManager.GetGameService<IFriendsService>() : null;
                }
                return _friendsServiceReference;
            }
        }

        protected IThirdPartyMessageService _thirdPartyMessageService
        {
            get
            {
                if (_thirdPartyMessageServiceReference == null)
                {
                    _thirdPartyMessageServiceReference = _serviceManager != null ? _serviceManager.GetGameService<IThirdPartyMessageService>() : null;
                }
                return _thirdPartyMessageServiceReference;
            }
        }

        protected ChatService _chatService
        {
            get
            {
                if (_chatServiceReference == null)
                {
                    _chatServiceReference = _serviceManager != null ? _serviceManager.GetGameService<ChatService>() : null;
                }
                return _chatServiceReference;
            }
        }

        protected NativeService _nativeService
        {
            get
            {
                if (_nativeServiceReference == null)
                {
                    _nativeServiceReference = _serviceManager != null ? _serviceManager.GetGameService<NativeService>() : null;
                }
                return _nativeServiceReference;
            }
        }

        protected SocialService _socialService
        {
            get
            {
                if (_socialServiceReference == null)
                {
                    _socialServiceReference = _serviceManager != null ? _serviceManager.GetGameService<SocialService>() : null;
                }
                return _socialServiceReference;
            }
        }

        protected IMultiplayerService _multiplayerService
        {
            get
            {
                if (_multiplayerServiceReference == null)
                {
                    _multiplayerServiceReference = _serviceManager != null ? _serviceManager.GetGameService<IMultiplayerService>() : null;
                }
                return _multiplayerServiceReference;
            }
        }

        protected GameEventService _events
        {
            get
            {
                if (_eventsReference == null)
                {
                    _eventsReference = _serviceManager != null ? _serviceManager.GetGameService<GameEventService>() : null;
                }
                return _eventsReference;
            }
        }

        protected StoreService _storeService
        {
            get
            {
                if (_storeServiceReference == null)
                {
                    _storeServiceReference = _serviceManager != null ? _serviceManager.GetGameService<StoreService>() : null;
                }
                return _storeServiceReference;
            }
        }

        protected IAdsService _adsService
        {
            get
            {
                if (_adsServiceReference == null)
                {
                    _adsServiceReference = _serviceManager != null ? _serviceManager.GetGameService<IAdsService>() : null;
                }
                return _adsServiceReference;
            }
        }

        protected INotificationService _notificationService
        {
            get
            {
                if (_notificationServiceReference == null)
                {
                    _notificationServiceReference = _serviceManager != null ? _serviceManager.GetGameService<INotificationService>() : null;
                }
                return _notificationServiceReference;
            }
        }

        protected PlayerRelationshipService _playerRelationshipService
        {
            get
            {
                if (_playerRelationshipServiceReference == null)
                {
                    _playerRelationshipServiceReference = _serviceManager != null ? _serviceManager.GetGameService<PlayerRelationshipService>() : null;
                }
                return _playerRelationshipServiceReference;
            }
        }

        protected FeedService _feedService
        {
            get
            {
                if (_feedServiceReference == null)
                {
                    _feedServiceReference = _serviceManager != null ? _serviceManager.GetGameService<FeedService>() : null;
                }
                return _feedServiceReference;
            }
        }

        /// <summary>
        /// `this != null` uses Unity's overloaded comparison, which is false for a destroyed
        /// component, so GetComponent is never called on a destroyed object.
        /// </summary>
        protected NetworkIdentity _networkIdentity
        {
            get
            {
                if(_networkIdentityReference == null && this != null)
                {
                    _networkIdentityReference = GetComponent<NetworkIdentity>();
                }
                return _networkIdentityReference;
            }
        }

        #endregion

        /// <summary>
        /// Adds the remote handler with +=, so a later local-player callback can swap it out.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            OnUpdate += OnRemoteClientUpdate;
            // Passes the ready flag as received in the initial sync, which may still be false if
            // the owner has not reported yet. Later changes arrive only through OnDeserialize, and
            // no hook here tells the subclass about them.
            SetupAsClient(_localClientReady);
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            // Removes the remote handler added in OnStartClient before adding the local one.
            // Without the removal, both handlers would run every frame on the owning client.
            OnUpdate -= OnRemoteClientUpdate;
            OnUpdate += OnLocalClientUpdate;
            SetupAsLocalClient();

            // Reports to the server that local setup has finished, so the server can set the
            // synchronised flag.
            CallCmdSetLocalClientReady();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Uses assignment rather than +=, so any handlers already in the delegate are replaced
            // and only the server update runs afterwards on this instance.
            OnUpdate = OnServerUpdate;
            SetupAsServer();
        }

        /// <summary>
        /// Each frame runs the handler chosen by the start callbacks. The null check covers objects
        /// not yet started on the network.
        /// </summary>
        private void Update()
        {
            if (OnUpdate != null)
            {
                OnUpdate();
            }
        }

        /// <summary>
        /// Virtual function to handle anything that should be done on update for the local client
        /// </summary>
        protected virtual void OnLocalClientUpdate()
        {
            // By default the local player runs the same shared client update as remote copies.
            // Override this or OnRemoteClientUpdate to make the two differ.
            OnClientUpdate();
        }

        /// <summary>
        /// Virtual function to handle anything that should be done on update for the remote client
        /// </summary>
        protected virtual void OnRemoteClientUpdate()
        {
            OnClientUpdate();
        }

        /// <summary>
        /// Server-side body of the command. It runs either from network dispatch in
        /// InvokeCmdCmdSetLocalClientReady or directly on a host through
        /// CallCmdSetLocalClientReady.
        /// </summary>
        [Command]
        private void CmdSetLocalClientReady()
        {
            HandleCmdSetLocalClientReady();
        }

        /// <summary>
        /// ServerCallback makes this return without effect when no server is running. The
        /// NetworkServer.active check repeats the same guard inside the body.
        /// </summary>
        [ServerCallback]
        private void HandleCmdSetLocalClientReady()
        {
            if (NetworkServer.active)
            {
                Network_localClientReady = true;
            }
        }

        /// <summary>
        /// Setting through SetSyncVar records dirty bit 1, so the next OnSerialize sends the value.
        /// Writing _localClientReady directly would change it locally only.
        /// </summary>
        public bool Network_localClientReady
        {
            get { return _localClientReady; }
            [param: In]
            set { SetSyncVar(value, ref _localClientReady, 1u); }
        }

        /// <summary>
        /// Runs once for the type. It registers the dispatcher under the command id, so incoming
        /// command messages for this type reach InvokeCmdCmdSetLocalClientReady. It also registers
        /// the behaviour with the network CRC check.
        /// </summary>
        static NetworkedAvatarMonoBehaviour()
        {
            RegisterCommandDelegate(typeof(NetworkedAvatarMonoBehaviour), kCmdCmdSetLocalClientReady, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetLocalClientReady));
            NetworkCRC.RegisterBehaviour("NetworkedAvatarMonoBehaviour", 0);
        }

        /// <summary>
        /// An initial sync (forceAll) writes only the bool, with no mask. A delta sync writes the
        /// packed dirty mask and then the bool when bit 1 is set. For example, mask 1 writes 1
        /// followed by the flag and returns true. With no dirty bits it still writes the mask but
        /// returns false. The order here must match OnDeserialize exactly.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_localClientReady);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    // The mask is written once, before the first dirty field, so the reader knows
                    // which fields follow.
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(_localClientReady);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return flag;
        }

        /// <summary>
        /// Mirrors OnSerialize: the initial state reads the bool directly. A delta reads the mask
        /// and reads the bool only when bit 1 is set, otherwise the current value is kept.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                _localClientReady = reader.ReadBoolean();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            // Bit 1 is the same bit passed to SetSyncVar in Network_localClientReady. A new synced
            // field would need its own bit, handled in both methods.
            if ((num & 1) != 0)
            {
                _localClientReady = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Network entry point for the command. It refuses and logs when no server is running,
        /// otherwise it casts the target to this type and runs the command body.
        /// </summary>
        protected static void InvokeCmdCmdSetLocalClientReady(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSetLocalClientReady called on client.");
                return;
            }
            ((NetworkedAvatarMonoBehaviour)obj).CmdSetLocalClientReady();
        }

        /// <summary>
        /// Client-side entry point. With no active client it logs and stops. When this object also
        /// lives on the server it runs the command directly, without a message, and otherwise it
        /// builds and sends one.
        /// </summary>
        public void CallCmdSetLocalClientReady()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSetLocalClientReady called on server.");
                return;
            }
            // On a host the client and server share this object, so sending over the network is
            // skipped.
            if (base.isServer)
            {
                CmdSetLocalClientReady();
                return;
            }
            // The message holds two header shorts, then the command id, then the netId that tells
            // the server which object to run the command on.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSetLocalClientReady);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdSetLocalClientReady");
        }

        /// <summary>
        /// Command id shared by the static registration, the dispatcher and the outgoing message.
        /// All three must use the same value for incoming commands to be dispatched.
        /// </summary>
        static int kCmdCmdSetLocalClientReady = -1183807749;
    }
}

/*
 * Acts as a central lookup for scene-wide controllers and managers, and runs a one-time startup of
 * the audio, quality and progression subsystems. Most properties find their target the first time
 * they are read and keep it in a private field. Audio controllers come from GetComponent on this
 * GameObject; the rest come from a scene-wide FindObjectOfType. Because Unity's null check treats
 * destroyed objects as null, a reference lost on a scene change is looked up again on the next
 * read. MilestoneManager, FeatureManager and ActivityFeedManager exist only after Init has added
 * them. A static flag lets Init take effect once for all instances.
 */
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.Config;
using DraroZo.Avatar.State;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.Events;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DraroZo.Avatar
{
    public class GameManager : MonoBehaviour
    {
        private const int NORMAL_TARGET_FRAME_RATE = 30;
        private const int HIGHEND_TARGET_FRAME_RATE = 60;

        #region Props
        private TileMapController _tileMapController;
        public TileMapController TileMap
        {
            get
            {
                // A null field covers both a reference never found and one destroyed with its
                // scene, so the search runs again whenever the controller is missing. In a scene
                // without one, every read repeats the full scene search and, with DebugAllFlag on,
                // logs the warning again.
                if (_tileMapController == null)
                {
                    // FindObjectOfType without the includeInactive argument skips inactive
                    // objects, so a controller on a disabled GameObject reads as absent. The same
                    // holds for every getter below that uses it.
                    _tileMapController = GameObject.FindObjectOfType<TileMapController>();
                    if (_tileMapController == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("Something's trying to access TileMapController in a scene that doesn't have one available");
                    }
                }

                return _tileMapController;
            }
        }

        private TilePaintingController _tilePaintingController;
        public TilePaintingController TilePaintingController
        {
            get
            {
                if (_tilePaintingController == null)
                {
                    // No warning is logged when this controller is absent; callers receive null
                    // and must check for it.
                    _tilePaintingController = GameObject.FindObjectOfType<TilePaintingController>();
                }

                return _tilePaintingController;
            }
        }

        private MusicController _musicController;
        public MusicController MusicController
        {
            get
            {
                if (_musicController == null)
                {
                    // Resolved with GetComponent, so the music controller has to sit on the same
                    // GameObject as this manager rather than anywhere in the scene.
                    _musicController = GetComponent<DraroZo.Avatar.Audio.MusicController>();
                }
                return _musicController;
            }
        }

        private SoundEffectController _soundEffectController;
        public SoundEffectController SoundEffectController
        {
            get
            {
                if (_soundEffectController == null)
                {
                    _soundEffectController = GetComponent<SoundEffectController>();
                }
                return _soundEffectController;
            }
        }

        private BaseAudioController _audioController;
        public BaseAudioController AudioController
        {
            get
            {
                if (_audioController == null)
                {
                    // Looked up by the base audio type on this GameObject. GetComponent returns a
                    // component of that type or of any type derived from it, so the result depends
                    // on which audio components are attached here.
                    _audioController = GetComponent<DraroZo.Avatar.Audio.BaseAudioController>();
                }
                return _audioController;
            }
        }

        private PanelManager _panelManager;
        public PanelManager PanelManager
        {
            get
            {
                if (_panelManager == null)
                {
                    _panelManager = GameObject.FindObjectOfType<PanelManager>();

                    if (_panelManager == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("Something's trying to access PanelManager in a scene that doesn't have one available");
                    }
                }

                return _panelManager;
            }
        }

        private FloatingUIManager _floatingUIManager;
        public FloatingUIManager FloatingUIManager
        {
            get
            {
                if (_floatingUIManager == null)
                {
                    _floatingUIManager = GameObject.FindObjectOfType<FloatingUIManager>();
                    if (_floatingUIManager == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("FloatingUIManager not found from the scene");
                    }
                }

                return _floatingUIManager;
            }
        }
        
        private InputController _inputController;
        public InputController InputController
        {
            get
            {
                if (_inputController == null)
                {
                    _inputController = GameObject.FindObjectOfType<InputController>();
                    if (_inputController == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("Input Controller not found from the scene");
                    }
                }
                return _inputController;
            }
        }

        private CameraManager _cameraManager;
        public CameraManager CameraManager
        {
            get
            {
                if (_cameraManager == null)
                {
                    _cameraManager = GameObject.FindObjectOfType<CameraManager>();
                    if (_cameraManager == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("Camera Manager not found from the scene");
                    }
                }
                return _cameraManager;
            }
        }

        private QualitySettingsController _qualitySettingsController;
        public QualitySettingsController QualitySettingsController
        {
            get
            {
                if (_qualitySettingsController == null)
                {
                    // Unlike the audio controllers, this one is searched for across the whole
                    // scene; Init depends on this getter to find it.
                    _qualitySettingsController = GameObject.FindObjectOfType<QualitySettingsController>();
                }
                return _qualitySettingsController;
            }
        }

        private ClickBlockerController _clickBlockerController = null;
        public ClickBlockerController ClickBlockerController
        {
            get
            {
                if (_clickBlockerController == null)
                {
                    _clickBlockerController = GameObject.FindObjectOfType<ClickBlockerController>();
                    if (_clickBlockerController == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("Click Blocker Controller not found from the scene");
                    }
                }
                return _clickBlockerController;
            }
        }

        private NPCManager _npcManager;
        public NPCManager NPCManager
        {
            get
            {
                if (_npcManager == null)
                {
                    _npcManager = GameObject.FindObjectOfType<NPCManager>();
                }
                return _npcManager;
            }
        }

        private NPCChatController _npcChatController;
        public NPCChatController NPCChatController
        {
            get
            {
                if (_npcChatController == null)
                {
                    _npcChatController = GameObject.FindObjectOfType<NPCChatController>();
                }
                return _npcChatController;
            }
        }

        /// <summary>
        /// Set only by Init and null until Init has run on this instance.
        /// </summary>
        public ActivityFeedManager ActivityFeedManager { get; private set; }

        private OnboardingManager _onboardingManager = null;
        public OnboardingManager OnboardingManager
        {
            get
            {
                if (_onboardingManager == null)
                {
                    _onboardingManager = GameObject.FindObjectOfType<OnboardingManager>();
                    if (_onboardingManager == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("OnBoardingManager not found from the scene");
                    }
                }

                return _onboardingManager;
            }
        }

        private QuestManager _questManager = null;
        public QuestManager QuestManager
        {
            get
            {
                if (_questManager == null)
                {
                    _questManager = GameObject.FindObjectOfType<QuestManager>();
                }
                return _questManager;
            }
        }

        private UIFXManager _uifxManager = null;
        public UIFXManager UIFXManager
        {
            get
            {
                if (_uifxManager == null)
                {
                    _uifxManager = GameObject.FindObjectOfType<UIFXManager>();

                    if (_uifxManager == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("UIFXManager not found from the scene");
                    }
                }
                return _uifxManager;
            }
        }

        private BattleManager _battleManager = null;
        public BattleManager BattleManager
        {
            get
            {
                if (_battleManager == null)
                {
                    _battleManager = GameObject.FindObjectOfType<BattleManager>();

                    if (_battleManager == null && GameConfig.DebugAllFlag)
                    {
                        Debug.LogWarning("BattleManager not found from the scene");
                    }
                }

                return _battleManager;
            }
        }

        private Character3DView _character3DView = null;
        public Character3DView Character3DView
        {
            get
            {
                if (_character3DView == null)
                {
                    _character3DView = GameObject.FindObjectOfType<Character3DView>();
                    // When the scene has no view, one is created from the Resources prefab path,
                    // so reading this property can add an object to the scene.
                    if (_character3DView == null)
                    {
                        _character3DView = GameObjectUtils.InstantiateResource<Character3DView>("Prefabs/Character3DView");
                        if (_character3DView == null && GameConfig.DebugAllFlag)
                        {
                            Debug.LogWarning("No Character3DView object was found");
                        }
                    }

                    // Init runs on every newly acquired view, whether it was found or created. If
                    // the cached view is destroyed, the next read finds or creates another one and
                    // calls Init on it.
                    if (_character3DView != null)
                    {
                        _character3DView.Init();
                    }
                }

                return _character3DView;
            }
        }

        private PlayerSpawner _playerSpawner;
        public PlayerSpawner PlayerSpawner
        {
            get
            {
                if (_playerSpawner == null)
                {
                    _playerSpawner = GameObject.FindObjectOfType<PlayerSpawner>();
                }
                return _playerSpawner;
            }
        }

        /// <summary>
        /// Like ActivityFeedManager, these are added as components by Init and stay null before it.
        /// </summary>
        public MilestoneManager MilestoneManager { get; private set; }
        public FeatureManager FeatureManager { get; private set; }

        private EventManager _eventManager = null;
        public EventManager EventManager
        {
            get
            {
                if (_eventManager == null)
                {
                    _eventManager = GameObject.FindObjectOfType<EventManager>();
                }

                return _eventManager;
            }
        }

        private BuildingUIManager _buildingUIManager;
        public BuildingUIManager BuildingUIManager
        {
            get
            {
                if (_buildingUIManager == null)
                {
                    _buildingUIManager = GameObject.FindObjectOfType<BuildingUIManager>();
                    // Init is called only when the reference is freshly resolved, not on every
                    // read. A manager that is destroyed and replaced therefore gets Init once per
                    // replacement.
                    if (_buildingUIManager != null)
                    {
                        _buildingUIManager.Init();
                    }
                }

                return _buildingUIManager;
            }
        }

        private MinigameManager _minigameManager;
        public MinigameManager MinigameManager
        {
            get
            {
                if (_minigameManager == null)
                {
                    _minigameManager = GameObject.FindObjectOfType<MinigameManager>();
                    if (_minigameManager != null)
                    {
                        _minigameManager.Init();
                    }
                }

                return _minigameManager;
            }
        }
        #endregion

        #region ActionHandlers
        /// <summary>
        /// Public fields that nothing in this class assigns. Their values come from outside the
        /// class, so each may be null.
        /// </summary>
        public BuildingActionHandler BuildingActionHandler;
        public NPCActionHandler NPCActionHandler;
        public OnboardingActionHandler OnboardingActionHandler;
        public GameStateActionHandler GameStateActionHandler;
        public MinigameActionHandler MinigameActionHandler;
        public FishingActionHandler FishingActionHandler;
        #endregion

        #region Lifecycle
        /// <summary>
        /// Static, so all GameManager instances share it and a scene reload does not reset it. A
        /// second GameManager's Init returns early and never adds its own MilestoneManager,
        /// FeatureManager or ActivityFeedManager, leaving those properties null on it.
        /// </summary>
        private static bool _isInitialized = false;

        public void HandleApplicationPause(bool isPaused)
        {
            // Avoid reinitializing on resume
            if (!_isInitialized)
            {
                return;
            }
        }

        public void HandleApplicationQuit()
        {
            // Avoid uninitializing when a new world is loaded
            if (!_isInitialized)
            {
                return;
            }
        }

        public void HandleResetData()
        {
            // FeatureManager is the only subsystem reset here. The null check covers calls made
            // before Init has added it.
            if (FeatureManager != null)
            {
                FeatureManager.HandleResetData();
            }
        }

        public void Init()
        {
            if (_isInitialized)
            {
                return;
            }

            // With vSyncCount at 0, frame pacing no longer follows the display refresh and is
            // governed by Application.targetFrameRate instead.
            QualitySettings.vSyncCount = 0;

            // The flag is raised before any subsystem is set up. A call back into Init from one of
            // their Init methods therefore returns at once instead of running the sequence twice.
            // It also means that if a subsystem Init throws, the flag stays set and later calls do
            // not retry.
            _isInitialized = true;

            // Each audio and quality controller is optional: a missing one is skipped and the rest
            // of the sequence still runs.
            if (AudioController != null)
            {
                AudioController.Init();
            }

            if (MusicController != null)
            {
                MusicController.Init();
            }

            if (SoundEffectController != null)
            {
                SoundEffectController.Init();
            }

            if (QualitySettingsController != null)
            {
                QualitySettingsController.Init();
            }

            // AddComponent puts a new component on this GameObject, and its Init follows at once.
            // MilestoneManager is ready before FeatureManager is created, and FeatureManager
            // before ActivityFeedManager.
            MilestoneManager = gameObject.AddComponent<MilestoneManager>();
            MilestoneManager.Init();

            FeatureManager = gameObject.AddComponent<FeatureManager>();
            FeatureManager.Init();

            ActivityFeedManager = gameObject.AddComponent<ActivityFeedManager>();
            ActivityFeedManager.Init();
        }
        #endregion
    }
}

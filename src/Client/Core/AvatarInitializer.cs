using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DraroZo.Services
{
    public class AvatarInitializer : MonoBehaviour
    {
        private const string AVATAR_INITIALZER_GO_NAME = "AvatarInitializer";
        private const string AVATAR_INITIALIZER_PREFAB_PATH = "Prefabs/AvatarInitializer";
        static bool _isQuitting = false;
        static bool _isInitialized = false;
        static AvatarInitializer _instance;

        private static CliArgs _args = new CliArgs ();
        private static EnvArgs _envArgs = new EnvArgs ();

        private GameManager _gameManager;
        private ServiceManager _serviceManager;
        private bool _gameServicesInitialized;

        public bool IsServer
        {
            get
            {
                #if UNITY_SERVER
                return true;
                #else
                return false;
                #endif
            }
        }

        void AdditionalSetup ()
        {

        }

        void OnQuit ()
        {
            if (_gameManager != null)
            {
                _gameManager.HandleApplicationQuit ();
            }
        }

        public static AvatarInitializer Instance
        {
            get
            {
                if (_instance == null && !_isQuitting)
                {
                    _instance = FindObjectOfType<AvatarInitializer> ();
                    if (_instance == null)
                    {
                        _instance = GameObjectUtils.InstantiateResource<AvatarInitializer> (AVATAR_INITIALIZER_PREFAB_PATH, false);
                    }

                    _instance.Init ();
                }

                return _instance;
            }
        }
        public GameManager GameManager { get { return _gameServicesInitialized ? _gameManager : null; } }
        public ServiceManager ServiceManager { get { return _gameServicesInitialized ? _serviceManager : null; } }

        void Start ()
        {
            if (_instance != null && _instance != this)
            {
                Destroy (gameObject);
            }

            _instance = this;
            Init ();
        }

        public void Init ()
        {
            if (_isInitialized)
            {
                return;
            }

            LanroraLogger.path = Application.dataPath;

            gameObject.AddComponent<EventSystem> ();
            gameObject.AddComponent<StandaloneInputModule> ();

            _isInitialized = true;
            name = AVATAR_INITIALZER_GO_NAME;
            DontDestroyOnLoad (gameObject);

            _gameServicesInitialized = false;

            _serviceManager = new ServiceManager (_args, _envArgs);
            _serviceManager.ServiceGroupInitialized += OnServiceGroupInitialized;
            _serviceManager.Init (gameObject);
            _serviceManager.ResetData += OnResetData;

            AdditionalSetup ();
        }

        public void ResetData ()
        {

        }

        void OnApplicationPause (bool isPaused)
        {
            if (!_isInitialized)
            {
                return;
            }

            if (ServiceManager != null)
            {
                ServiceManager.HandleApplicationPause (isPaused);
            }

            if (_gameManager != null)
            {
                _gameManager.HandleApplicationPause (isPaused);
            }
        }

        void OnApplicationQuit ()
        {
            _isQuitting = true;
            if (!_isInitialized)
            {
                return;
            }

            if (ServiceManager != null)
            {
                ServiceManager.HandleApplicationQuit ();
            }

            OnQuit ();
        }

        void OnServiceGroupInitialized (ServiceGroupIdentifier group)
        {
            if (group == ServiceGroupIdentifier.GAME)
            {
                _serviceManager.ServiceGroupInitialized -= OnServiceGroupInitialized;
                _gameServicesInitialized = true;
                if (_gameManager == null)
                {
                    _gameManager = GetComponentInChildren<GameManager> ();
                    if (_gameManager == null)
                    {
                        _gameManager = gameObject.AddComponent<GameManager> ();
                    }
                }
                _gameManager.Init ();
            }
        }

        private void OnResetData ()
        {
            if (_gameManager != null)
            {
                _gameManager.HandleResetData ();
            }
        }
    }
}

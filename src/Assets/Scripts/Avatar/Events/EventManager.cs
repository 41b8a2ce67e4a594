/*
 * Keeps two registries of event handlers keyed by event type: active handlers are ticked through
 * Process on every client and server update, while passive handlers are only looked up. Handlers
 * are components on the same GameObject, resolved and initialized by GetEventHandler the first
 * time a type is registered in a registry. Setup empties both registries and sets the flag that
 * gates the update loops. Event state data is created, removed and queried through the level
 * instance service, and event coroutines run on this component. HandleResetData cleans up every
 * registered handler, deletes the stored onboarding data from PlayerPrefs and runs Setup again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DraroZo.Services.Client;
using DraroZo.Avatar.UI;
using DraroZo.Services;
using DraroZo.Services.Shared;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Pairs an event type with a string payload for that event.
    /// </summary>
    public class StoredEventStateData
    {
        public AvatarEventType EventType;
        public string StoredData;
    }
    
	/// <summary>
	/// Component with references for all events
	/// </summary>
	public class EventManager : NetworkedAvatarMonoBehaviour
    {
        #region Private Properties

        private bool            _isInitialized;
		/// <summary>
		/// Handlers here have Process called on each client and server update once Setup has run.
		/// </summary>
		private readonly Dictionary<AvatarEventType, BaseAvatarEventHandler>  _activeEventHandlers = new Dictionary<AvatarEventType, BaseAvatarEventHandler>();
		/// <summary>
		/// Handlers here serve RegisterEventHandler and IsEventActive lookups but are never
		/// processed by the update loops.
		/// </summary>
		private readonly Dictionary<AvatarEventType, BaseAvatarEventHandler>  _passiveEventHandlers = new Dictionary<AvatarEventType, BaseAvatarEventHandler>();

		#endregion

		#region Public Properties
        /// <summary>
        /// Falls back to UNKNOWN when no level instance service is set, so callers can test the
        /// type without a null check.
        /// </summary>
        public InstanceType             CurrentInstanceType         => _levelInstanceService != null ? _levelInstanceService.CurrentInstanceType : InstanceType.UNKNOWN;
        public PlayerSpawner            PlayerSpawner               => _playerSpawner;
        public FloatingUIManager        FloatingUIManager           => _floatingUIManager;
        public PlayerDataService        PlayerDataService           => _playerDataService;
        public IInstanceService         LevelInstanceService        => _levelInstanceService;
        public OnboardingManager        OnboardingManager           => _onboardingManager;
        public PanelManager             PanelManager                => _panelManager;
        public TileMapController        TileMapController           => _tileMapController;
        public INotificationService     NotificationService         => _notificationService;
		public NPCManager				NpcManager					=> _npcManager;
        public GameEventService         Events                      => _events;
        public BaseGameConfigurationService   Config                      => _config;
        public QuestManager             QuestManager                => _questManager;
        public NPCActionHandler         NPCActionHandler            => _npcActionHandler;
        public NPCChatController        NPCChatController           => _npcChatController;
        public OnboardingActionHandler  OnboardingActionHandler     => _onboardingActionHandler;
        
        #endregion
        
        #region Setup/Init

		/// <summary>
		/// Setup for Network OUTSIDE of object -- For Client Clean Up Only
		/// </summary>
		protected override void SetupAsClient(bool localClientReady)
		{
			// Setup clears both registries, so any handler registered before network setup is
			// dropped.
			Setup();
		}
        
        protected override void SetupAsLocalClient() {}

        protected override void SetupAsServer()
        {
            Setup();
            
	        // Only home and player instances get the town battle handler. It is registered as
	        // passive, so the server update loop does not process it.
	        if (_levelInstanceService != null && (_levelInstanceService.CurrentInstanceType == InstanceType.HOME || _levelInstanceService.CurrentInstanceType == InstanceType.PLAYER))
	        {
	            RegisterEventHandler(AvatarEventType.PLAYER_TOWN_BATTLE, false);
	        }
        }

        #endregion
        
		protected override void OnClientUpdate()
		{
			// Updates do nothing until Setup has set the initialized flag.
			if (!_isInitialized)
			{
				return;
			}

            // Process must not add or remove active handlers, because changing the dictionary
            // during this loop makes the enumeration throw.
            foreach (var eventHandler in _activeEventHandlers.Values)
            {
                eventHandler.Process();
            }
		}

        protected override void OnServerUpdate()
        {
            if (!_isInitialized)
            {
                return; 
            }
            
            foreach (var eventHandler in _activeEventHandlers.Values)
            {
                eventHandler.Process();
            }
        }

		#region Event handler specific public

		/// <summary>
		/// RegisterEventHandler - Call to get the event handler, will instantiate on the event manager if needed
		/// </summary>
		public BaseAvatarEventHandler RegisterEventHandler(AvatarEventType eventType, bool registerAsActiveHandler)
		{
            // Each registry is searched separately, so one type can be resolved once as active and
            // once as passive. GetComponent then yields the same component, and Init runs on it
            // again.
            if (registerAsActiveHandler)
            {
                BaseAvatarEventHandler result;

                if (_activeEventHandlers.TryGetValue(eventType, out result))
                {
                    return result;
                }

                result = GetEventHandler(eventType);
                // A null handler is not stored, so a later call for that type looks it up again.
                if (result != null)
                {
                    _activeEventHandlers.Add(eventType, result);
                }

                return result;
            }

		    BaseAvatarEventHandler result1;

		    if (_passiveEventHandlers.TryGetValue(eventType, out result1))
		    {
		        return result1;
		    }

		    result1 = GetEventHandler(eventType);
		    if (result1 != null)
		    {
		        _passiveEventHandlers.Add(eventType, result1);
		    }

		    return result1;
		}
        
        /// <summary>
        /// Stores the given handler directly. Any existing entry for the type is replaced without
        /// Cleanup, and Init is not called.
        /// </summary>
        public void RegisterEventHandler(AvatarEventType eventType, BaseAvatarEventHandler eventHandler, bool registerAsActiveHandler)
        {
            if (registerAsActiveHandler)
            {
                _activeEventHandlers[eventType] = eventHandler;
            }
            else
            {
                _passiveEventHandlers[eventType] = eventHandler;
            }
        }

	    /// <summary>
	    /// Cleanup runs before removal in each registry where the type is found. With both flags
	    /// false, nothing happens.
	    /// </summary>
	    public void UnregisterEventHandler(AvatarEventType eventType, bool checkPassiveHandlers = true, bool checkActiveHandlers = true)
	    {
            BaseAvatarEventHandler eventHandler;

	        if (checkPassiveHandlers)
	        {
	            if (_passiveEventHandlers.TryGetValue(eventType, out eventHandler))
	            {
	                eventHandler.Cleanup();
	                _passiveEventHandlers.Remove(eventType);
	            }
	        }
            
	        if (checkActiveHandlers)
	        {
	            if (_activeEventHandlers.TryGetValue(eventType, out eventHandler))
	            {
	                eventHandler.Cleanup();
	                _activeEventHandlers.Remove(eventType);
	            }
	        }
	    }

	    /// <summary>
	    /// AddEventData - Add new event for tracking progress / possibly restarting later if failed
	    /// </summary>
	    public T AddEventData<T>(AvatarEventType eventType, AvatarEventState initialState = AvatarEventState.PREWARM)
			where T : BaseEventStateData
	    {
	        // T must have a public constructor taking (Guid, AvatarEventType, AvatarEventState,
	        // DateTime) in that order, or Activator throws. Each call gets a fresh Guid and the
	        // current UTC time.
	        T eventData = (T)Activator.CreateInstance(typeof(T), new object[] { Guid.NewGuid(), eventType, initialState, DateTime.UtcNow });
            
            // Add to manager instanceService
	        _levelInstanceService.AddEvent(eventData);

	        return eventData;
	    }

	    public void RemoveEventData(AvatarEventType eventType, Guid uniqueId)
	    {
            _levelInstanceService.RemoveEvent(eventType, uniqueId);
	    }

		/// <summary>
		/// Gets a list of all event data of type
		/// </summary>
	    public List<T> GetEventData<T>(AvatarEventType eventType) where T : BaseEventStateData
	    {
            return _levelInstanceService.GetEventData<T>(eventType);
	    }

	    public bool IsEventActive(AvatarEventType eventType)
	    {
		    BaseAvatarEventHandler eventHandler;

		    // The active registry is checked first and the passive one only when the type is
		    // missing there, so a type in both reports the active handler's state.
		    if (!_activeEventHandlers.TryGetValue(eventType, out eventHandler) && !_passiveEventHandlers.TryGetValue(eventType, out eventHandler))
			{
				return false;
			}

			return eventHandler.IsEventActive();
		}

        public Coroutine StartEventProcessing(IEnumerator processingRoutine)
        {
            // Coroutines run on this component and stop when its GameObject is deactivated or
            // destroyed.
            return StartCoroutine(processingRoutine);
        }

        public void StopEventProcessing(Coroutine coroutine)
        {
            StopCoroutine(coroutine);
        }

        #endregion

		#region Setup

		private void Setup()
		{
		    _activeEventHandlers.Clear();
		    _passiveEventHandlers.Clear();
			// Setting this flag turns on the client and server update loops.
			_isInitialized = true;
		}

		#endregion

        #region Handle Reset

        public void HandleResetData()
        {
            // Each enum value is unregistered from both registries. The try keeps a failing
            // Cleanup from skipping the clearing below, though the types after it then get no
            // Cleanup.
            try
            {
                AvatarEventType[] values = ((AvatarEventType[])Enum.GetValues(typeof(AvatarEventType))).Cast<AvatarEventType>().ToArray();

                int length = values.Length;

                for (int i = 0; i < length; ++i)
                {
                    UnregisterEventHandler(values[i]);    
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("EventManager -- Failed to cleanup existing Event Handlers. Exception: {0}", ex.ToString());
            }
            
            // Clears again so that handlers left over after an exception are still dropped.
            _activeEventHandlers.Clear();
            _passiveEventHandlers.Clear();
            
            // Clear out stored events for onboarding
            if (PlayerPrefs.HasKey("StoredEventData"))
            {
                PlayerPrefs.DeleteKey("StoredEventData");
            }

            // Running Setup again leaves the manager initialized with empty registries.
            Setup();
        }

        #endregion
        
        private BaseAvatarEventHandler GetEventHandler( AvatarEventType eventType )
        {
            BaseAvatarEventHandler eventHandler = null;

            // Nine onboarding types share the one OnboardingEventHandler component, so resolving
            // any of them returns the same instance.
            switch (eventType)
            {
                case AvatarEventType.PLAYER_TOWN_NPC_QUEST:
                    eventHandler = GetComponent<NPCQuestEventHandler>();
                    break;
                case AvatarEventType.PLAYER_TOWN_BATTLE:
                    eventHandler = GetComponent<PlayerTownBattleEventHandler>();
                    break;
                case AvatarEventType.ONBOARDING_SAVE_NPC:
                case AvatarEventType.ONBOARDING_ASK_NAME:
                case AvatarEventType.ONBOARDING_INTERACT:
                case AvatarEventType.ONBOARDING_SPAWN_NPC:
                case AvatarEventType.ONBOARDING_TRIGGER_QUEST:
                case AvatarEventType.ONBOARDING_ROCK_HARVEST:
                case AvatarEventType.ONBOARDING_SHOW_POPUP:
                case AvatarEventType.ONBOARDING_TILE_PAINTING:
                case AvatarEventType.ONBOARDING_SHOW_CUTSCENE:
                    eventHandler = GetComponent<OnboardingEventHandler>();
                    break;
                default:
                    // Unmapped types return here, before the missing-component check below.
                    Debug.LogErrorFormat("EventManager -- No Event Handler available for EventType {0}", eventType);
                    return null;
            }

            if (eventHandler == null)
            {
                Debug.LogErrorFormat("EventManager -- No Event Handler found for Avatar Event Type {0}", eventType);
            }
            else
            {
                // Init runs on every successful resolve, including each further onboarding type
                // that maps to the same component.
                eventHandler.Init();
            }

            return eventHandler;
        }
    }
}

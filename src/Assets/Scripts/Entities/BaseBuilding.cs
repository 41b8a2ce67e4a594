/*
 * Defines the shared base for placeable buildings: a server-authoritative object whose state
 * record (a BuildingStateData with active states, start times, tiles, rotation and level) is
 * mirrored to clients. Each enabled building joins a static registry that the static lookup
 * helpers scan. On client setup the building fetches its state record from the level instance
 * service by its synced unique id, resolves config and level data, spawns its canvas and replays
 * its current state through HandleBuildingStateChange so animators, audio and listeners match.
 * Server-side mutators change the local record, and paired ClientRpc methods apply the same change
 * on every client, while TargetRpc methods drive one player's UI, popups and analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using JetBrains.Annotations;
using Network;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
  /// <summary>
  /// Subclasses must supply HandleAdditionalInitialization, which SetupBuilding calls last, after
  /// the initial state has been replayed.
  /// </summary>
  public abstract class BaseBuilding : NetworkedAvatarMonoBehaviour, INetworkInteractable,IRequireServerOperation, IDragAndDroppable, IRequireMissingMaterialHandling, IInteractable
	{
		// Constants
		private const float SPEED_UP_ROUTINE_DURATION = 1f;

		/// <summary>
		/// Raised from UpdateBuildingProgress on every client update with the synced progress,
		/// elapsed and remaining time.
		/// </summary>
		public event BuildingUpdateHandler BuildingProgressUpdate;
		public event GhostIndicatorDragEvent DragAndDropBegun;
		public event GhostIndicatorDragEvent DragAndDropUpdated;
		public event GhostIndicatorDragEvent DragAndDropEnded;
		/// <summary>
		/// These are static delegate fields, not events, so one subscriber hears completions from
		/// every building, and any code can assign or invoke them.
		/// </summary>
		public static BuildingEventHandler BuildingConstructionComplete;
		public static BuildingEventHandler BuildingUpgradeComplete;

		/// <summary>
		/// Raised at the end of HandleBuildingStateChange with the unique id, new state,
		/// StateDuration and the time already elapsed in that state.
		/// </summary>
		public static BuildingStateChangedEventHandler BuildingStateChanged;

		private const float BUILDING_UPDATE_INTERVAL = 0.5f;

		[SerializeField]
		protected float _dragInputHoldTime = 0.5f;
		[SerializeField] protected bool _allowRepositioning = true;

		/// <summary>
		/// Set and cleared by the tile painting events; while true the canvas stays hidden, and
		/// OnEnable and SetFrozenStatus both respect it.
		/// </summary>
		private bool _isTilePainting;

		/// <summary>
		/// Registry behind the static lookups: OnEnable adds and OnDisable removes, so disabled
		/// buildings are never found. Order is registration order.
		/// </summary>
		private static List<BaseBuilding> _allBuildings = new List<BaseBuilding>();

		// Serialized Fields
		[SerializeField] private int _interactablePriority;
		[SerializeField] private Transform _interactionPoint;
		[SerializeField] private GameObject _buildingObject;
		[SerializeField] private GameObject _constructionPlaceholder;
		[SerializeField] protected Transform _buildingCanvasPoint;
		[SerializeField] private BaseBuildingCanvas _buildingCanvasPrefab;
		[SerializeField] protected Animator _animator;
		[SerializeField] private GameObject _upgradesAvailableIndicatorPrefab;
		[SerializeField] private Transform _upgradesAvailableIndicatorParent;

		/// <summary>
		/// Created in SetupAsClient from the prefab when both prefab and parent are set.
		/// </summary>
		private GameObject _upgradesAvailableIndicator;
	
		// Protected Fields
		protected BuildingAudioHandler _audioHandler;
		protected Animator _buildingMeshAnimator;
		protected Animator _constructionMeshAnimator;
		/// <summary>
		/// Gathered once in Awake from this object and its children.
		/// </summary>
		private NavMeshObstacle[] _navMeshObstacles;

		protected BuildingConfigData _configData;
		protected BuildingLevelConfigData _levelData;
		protected BuildingStateData _stateData;

		private float _updateTimer;

		/// <summary>
		/// SyncVars are written on the server and replicated to clients; _constructionTime becomes
		/// StateDuration while constructing or upgrading.
		/// </summary>
		[SyncVar]
		protected float _constructionTime;
		[SyncVar]
		protected float _currentProgress;

		/// <summary>
		/// Durations are synced as raw tick counts and wrapped into TimeSpan by the properties
		/// below; one second is 10,000,000 ticks.
		/// </summary>
		[SyncVar]
		private long _timeElapsedTicks;
		[SyncVar]
		private long _timeRemainingTicks;
		
		protected bool _ownedByPlayer;

	
		protected bool _initialized;
		protected bool _isInteractionTarget;

		/// <summary>
		/// Checked with a bitwise AND in HandleTargetHandleInteraction, so any one overlapping
		/// permission bit is enough to open the full building UI.
		/// </summary>
		protected virtual PermissionsType _requiredPermissionsForBuildingUI { get { return PermissionsType.OWN; } }
		
		/// <summary>
		/// Key used to fetch this building's state record in SetupAsClient and sent with every
		/// BuildingStateChanged notification.
		/// </summary>
		[SyncVar]
		protected long _uniqueId;

		/// <summary>
		/// When set, SetupBuilding fires the Build animation trigger and passes the flag to
		/// HandleAdditionalInitialization.
		/// </summary>
		[SyncVar]
		protected bool _isNewBuilding;
	
		/// <summary>
		/// Cleared in EndInteraction only when the interaction being ended comes from the identity
		/// with the same netId.
		/// </summary>
		protected NetworkIdentity _ownerIdentity;

		private bool _blockBuildingUpdate;

		protected abstract void HandleAdditionalInitialization(bool isNewBuilding);

		public static List<BaseBuilding> AllBuildings { get { return _allBuildings; } }

		/// <summary>
		/// Returns element 0 of GetAllBuildingsOfType, so the earliest registered match wins; null
		/// when nothing matches.
		/// </summary>
		public static T GetFirstBuildingOfType<T>(BuildingIdentifier buildingId) where T : BaseBuilding
		{
			var foundBuildings = GetAllBuildingsOfType<T>(buildingId);
			if (foundBuildings != null && foundBuildings.Count > 0)
			{
				return foundBuildings[0];
			}

			return null;
		}
		
		/// <summary>
		/// Linear scan comparing BuildingId with the identifier's int value; always returns a new
		/// list, empty rather than null when nothing matches.
		/// </summary>
		public static List<T> GetAllBuildingsOfType<T>(BuildingIdentifier buildingId) where T : BaseBuilding
		{
			var buildingList = new List<T>();

			for (var i = 0; i < _allBuildings.Count; i++)
			{
				if (_allBuildings[i].BuildingId == (int) buildingId)
				{
					buildingList.Add(_allBuildings[i] as T);
				}
			}
			
			return buildingList;
		}
		
		/// <summary>
		/// Filters on the runtime type, so subclasses of T are included; building ids are ignored.
		/// </summary>
		public static List<T> GetAllBuildings<T>() where T : BaseBuilding
		{
			var buildingList = new List<T>();

			for (var i = 0; i < _allBuildings.Count; i++)
			{
				if (typeof(T).IsAssignableFrom(_allBuildings[i].GetType()))
				{
					buildingList.Add(_allBuildings[i] as T);
				}
			}
			
			return buildingList;
		}
		
		/// <summary>
		/// Squared distances keep the same ordering without a square root, for example 3 and 4
		/// units compare as 9 and 16. Strict less-than keeps the earlier registered building on a
		/// tie; null when no building has the id.
		/// </summary>
		public static T GetClosestBuildingOfType<T>(BuildingIdentifier buildingId, Vector3 position) where T : BaseBuilding
		{
			var distance = float.PositiveInfinity;
			T closestBuilding = null;
			for (var i = 0; i < _allBuildings.Count; i++)
			{
				if (_allBuildings[i].BuildingId == (int) buildingId)
				{
					var currentDistance = Vector3.SqrMagnitude(_allBuildings[i].transform.position - position);
					if (currentDistance < distance)
					{
						distance = currentDistance;
						closestBuilding = _allBuildings[i] as T;
					}
				}
			}
			
			return closestBuilding;
		}

		/// <summary>
		/// Buildings not yet set up have no state record and are skipped. The match is against
		/// StateData.UniqueId, not the synced _uniqueId field.
		/// </summary>
		public static BaseBuilding GetBuildingWithUniqueId(long uniqueId)
		{
			for (var i = 0; i < _allBuildings.Count; i++)
			{
				if (_allBuildings[i].StateData == null)
				{
					continue;
				}
				
				if (_allBuildings[i].StateData.UniqueId == uniqueId)
				{
					return _allBuildings[i];
				}
			}

			return null;
		}

		protected virtual bool AllowUpgrading { get { return false; } }

		public virtual bool RequireMovement { get { return false; } }

		#region Interaction Properties
		public int Priority { get { return _interactablePriority; } }
		public bool AllowChainedInteractions { get { return true; } }
		public bool EndPreviousInteractionOnChainedInteractions { get { return false; } }
		#endregion
		
		#region Building Properties
		/// <summary>
		/// Reports 0 until a state record is attached, so unset buildings match only an identifier
		/// whose int value is 0.
		/// </summary>
		public int BuildingId { get { return _stateData != null ? _stateData.BuildingId : 0; } }
		public GameObject BuildingObject { get { return _buildingObject; } }
		/// <summary>
		/// Falls back to the building's own transform when no canvas point is assigned.
		/// </summary>
		public Transform BuildingCanvasPoint { get { return _buildingCanvasPoint != null ? _buildingCanvasPoint : transform; } }
		protected virtual BaseBuildingCanvas _buildingCanvas { get; set; }
		public NetworkIdentity NetworkIdentity { get { return _networkIdentity; } }
		public BuildingConfigData ConfigData { get { return _configData; } }
		public BuildingLevelConfigData LevelData { get { return _levelData; } }
		public BuildingStateData StateData { get { return _stateData; } }
		public float StateDuration { get; protected set; }
		
		public float CurrentProgress { get { return _currentProgress; } }
		
		protected TimeSpan _timeElapsed 
		{ 
			get { return new TimeSpan(_timeElapsedTicks); }
			set
			{
				_timeElapsedTicks = value.Ticks;
			}
		}
		public TimeSpan TimeElapsed { get { return _timeElapsed; } }
		
		protected TimeSpan _timeRemaining 
		{ 
			get { return new TimeSpan(_timeRemainingTicks); }
			set
			{
				_timeRemainingTicks = value.Ticks;
			}
		}

		public TimeSpan TimeRemaining { get { return _timeRemaining; } }

		/// <summary>
		/// Prefers the building mesh position because the root transform may not sit at the visual
		/// centre; also used as the panning point.
		/// </summary>
		public Vector3 CenterPoint { get { return _buildingObject != null ? _buildingObject.transform.position : transform.position; } }

		protected virtual bool AllowOtherStatesDuringUpgrade { get { return false; } }
		protected virtual TransactionTarget _speedUpTransactionTargetWhenConstructing { get { return TransactionTarget.BUILDING_CONSTRUCTION; } }

		public virtual Animator DragAndDropAnimator { get { return null; } }

		#endregion

		public virtual float DragInputHoldTime { get { return -1; } }
		
		public virtual bool AllowWorldViewScrolling { get { return true; } }
		public virtual Vector2 DragInputDirectionality { get { return Vector2.zero; } }
		
		/// <summary>
		/// Blocked when repositioning is disabled, before a state record exists, or while either
		/// upgrading or under construction is active.
		/// </summary>
		public bool BlockDragAndDrop { get {
			return !_allowRepositioning || (_stateData == null || _stateData.IsStateActive(BuildingStateIdentifier.UPGRADING, BuildingStateIdentifier.UNDER_CONSTRUCTION));
		}}

		public long UniqueId { get { return _uniqueId; } }

		/// <summary>
		/// The state-record check limits the canvas and animator refresh to buildings that were
		/// already set up and are being re-enabled; the canvas stays hidden during tile painting.
		/// </summary>
		protected virtual void OnEnable()
		{
			_allBuildings.Add(this);

			if (_stateData != null)
			{
				_buildingCanvas.SetGameObjectActive(!_isTilePainting);
				UpdateAnimators();
			}
		}

		/// <summary>
		/// Primes the update timer and caches components before any setup runs.
		/// </summary>
		protected virtual void Awake()
		{
			_updateTimer = BUILDING_UPDATE_INTERVAL;

			_blockBuildingUpdate = false;
			_navMeshObstacles = GetComponentsInChildren<NavMeshObstacle>();

			_audioHandler = GetComponent<BuildingAudioHandler>();
		}

		/// <summary>
		/// Leaving the registry here keeps the static lookups from returning inactive buildings.
		/// </summary>
		protected virtual void OnDisable()
		{
			_allBuildings.Remove(this);

			_buildingCanvas.SetGameObjectActive(false);
		}

		/// <summary>
		/// The canvas is instantiated as its own object, so it is destroyed explicitly; the static
		/// subscriptions made in SetupAsClient are dropped so no callback reaches a destroyed
		/// building.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (_buildingCanvas != null)
			{
				Destroy(_buildingCanvas.gameObject);
			}
			
			PlayerDataService.PlayerLevelUpdated -= OnPlayerLevelUpdated;
			TilePaintingController.TilePaintingBegun -= OnTilePaintingBegun;
			TilePaintingController.TilePaintingEnded -= OnTilePaintingEnded;
		}


		/// <summary>
		/// Order matters: SetupBuilding replays the state before the indicator exists, so its
		/// visibility is computed again once the indicator has been instantiated. The static
		/// subscriptions come last, after setup has finished.
		/// </summary>
		protected override void SetupAsClient(bool localClientReady)
		{
			_isInteractionTarget = false;

			if (_levelInstanceService == null)
			{
				Debug.LogError("BaseBuilding -- Unable to Access LIS");
				return;
			}
			
			SetupBuilding(_levelInstanceService.GetBuilding(_uniqueId, false));

			UpdateBuildingProgress();

			if (_upgradesAvailableIndicatorPrefab != null && _upgradesAvailableIndicatorParent != null)
			{
				_upgradesAvailableIndicator = Instantiate(_upgradesAvailableIndicatorPrefab,
					_upgradesAvailableIndicatorParent.position, _upgradesAvailableIndicatorParent.rotation);
				_upgradesAvailableIndicator.SetParent(_upgradesAvailableIndicatorParent);
			}

			HandleUpgradesAvailableIndicatorVisibility();
			
			PlayerDataService.PlayerLevelUpdated += OnPlayerLevelUpdated;
			TilePaintingController.TilePaintingBegun += OnTilePaintingBegun;
			TilePaintingController.TilePaintingEnded += OnTilePaintingEnded;
		}

		protected override void SetupAsLocalClient()
		{}

		/// <summary>
		/// The server only resets the interaction flag; no state record or visuals are set up on
		/// this path.
		/// </summary>
		protected override void SetupAsServer() 
		{
			_isInteractionTarget = false;
		}

		// LIS has Authority and is Active - use LIS data
		protected override void OnClientUpdate()
		{
			// Runs each client update so progress, timer and mesh swaps follow the synced values.
			UpdateBuildingProgress();
		}
 
		// We currently should never Elect to Become the Server / become Server Authority
		protected override void OnServerUpdate()
		{}

		public void InitBuilding(BuildingStateData buildingStateData, bool isNewBuilding) {}
	
		/// <summary>
		/// Each lookup stage returns early on failure, leaving later fields (level data, ownership,
		/// canvas, animators) unset while the state record itself is still stored.
		/// </summary>
		protected void SetupBuilding(BuildingStateData buildingStateData)
		{
			_stateData = buildingStateData;
	
			if (_stateData == null)
			{
				return;
			}
	
			// Get building configuration data
			if (_config != null)
			{
				_configData = _config.GetBuilding(_stateData.BuildingId);
			}
	
			// Early return if the building configuration does not exist
			if (_configData == null)
			{
				return;
			}
	
			// Get building level configuration data
			_levelData = _configData.GetLevel(_stateData.Level);
	
			// Early return if the building level configuration does not exist
			if (_levelData == null)
			{
				return;
			}
	
			// Set Ownership
			_ownedByPlayer = (_levelInstanceService.CurrentPermissions & PermissionsType.OWN) == PermissionsType.OWN;
				
			// Setup Building Canvas
			if (_ownedByPlayer || _levelInstanceService.CurrentInstanceType == InstanceType.COMMON)
			{
				SpawnCanvas();
			}

			// Setup Animation Triggers, Rotation
			if (_animator != null && _isNewBuilding)
			{
				_animator.SetTrigger("Build");
			}
	
			// Rotation is a cardinal step count times 90 degrees about Y; a value of 2 faces the
			// building 180 degrees.
			transform.rotation = Quaternion.Euler(Vector3.up * 90 * (int)_stateData.Rotation);
	
			if (_buildingObject != null)
			{
				_buildingMeshAnimator = _buildingObject.GetComponent<Animator>();

				if (_buildingMeshAnimator == null && GameConfig.DebugAllFlag)
				{
					Debug.LogWarning( "No Building Mesh Animator found", gameObject);
				}
			}
	
			if (_constructionPlaceholder != null)
			{
				_constructionMeshAnimator = _constructionPlaceholder.GetComponent<Animator>();
	
				if (_constructionMeshAnimator == null && GameConfig.DebugAllFlag)
				{
					Debug.LogWarning( "No Construction Mesh Animator found", gameObject);
				}
			}
	
			// Replays the loaded state as a transition from NONE with zero elapsed time, so
			// duration, audio, animators and listeners start consistent with the saved state.
			HandleBuildingStateChange(BuildingStateIdentifier.NONE, _stateData.CurrentState, TimeSpan.Zero);
			HandleAdditionalInitialization(_isNewBuilding);
		}

		/// <summary>
		/// A no-op once a canvas exists, so repeated calls create at most one. A prefab and an
		/// anchor point are both required.
		/// </summary>
		protected void SpawnCanvas()
		{
			if ( _buildingCanvas != null || _buildingCanvasPrefab == null || _buildingCanvasPoint == null)
			{
				return;
			}
	
			_buildingCanvas = Instantiate(_buildingCanvasPrefab, _buildingCanvasPoint.position, _buildingCanvasPoint.rotation);
	
			if (_buildingCanvas != null)
			{
				_buildingCanvas.SetParent(_buildingCanvasPoint);
				_buildingCanvas.Setup(_buildingCanvasPoint, false);
			}
	
			if(_stateData != null)
			{
				// A building already frozen at setup starts with its canvas hidden.
				_buildingCanvas.SetGameObjectActive(!_stateData.IsStateActive(BuildingStateIdentifier.FROZEN));
			}
		}

		/// <summary>
		/// Runs only on the client behind the given connection. It needs at least two ints and
		/// passes the first two to the missing animals popup.
		/// </summary>
		[TargetRpc]
		protected void TargetShowMissingMaterialsPopup(NetworkConnection connection, MissingMaterialsIdentifier identifier, int[] parameters)
		{
			if (_buildingActionHandler == null || _buildingUIManager == null)
			{
				Debug.LogError("Unable to Show Missing Materials Popup - No access to Building action handler and/or Building UI Manager");
				return;
			}

			if (parameters.Length < 2)
			{
				Debug.LogError("Unable to Show Missing Animals Popup, not enough parameters");
				return;
			}
			
			var args = new PopupArgs();
			args.IntArgs.Add(parameters[0]);
			args.IntArgs.Add(parameters[1]);
			_buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_ANIMALS, args);
		}

		/// <summary>
		/// Only UPGRADE is handled here: the popup receives the first parameter, then every amount,
		/// then the icon paths, plus a callback that retries the upgrade with the flag set to true.
		/// </summary>
		public virtual void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier, int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths)
		{
			if (identifier == MissingMaterialsIdentifier.UPGRADE)
			{
				if (missingMaterialsParameters == null || missingMaterialsParameters.Length < 1)
				{
					Debug.LogError("Unable to Show Missing Materials Popup, not enough parameters");
					return;
				}
				
				var args = new PopupArgs();
				args.IntArgs.Add(missingMaterialsParameters[0]);
				args.IntArgs.AddRange(missingItemAmounts);
				args.StringArgs.AddRange(missingItemIconPaths);
				args.CallbackArgs.Add(() => _buildingActionHandler.UpgradeBuilding(this, true));
				
				_buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_MATERIALS, args);
			}
		}

		/// <summary>
		/// Visuals are refreshed before listeners are notified, so they observe the updated canvas.
		/// </summary>
		private void UpdateBuildingProgress() {
			UpdateVisuals();
			if (BuildingProgressUpdate != null)
			{
				BuildingProgressUpdate(_currentProgress, _timeElapsed, _timeRemaining);
			}
		}

		/// <summary>
		/// Progress bar and timer values are pushed but both stay toggled off here. Either
		/// construction state swaps the real mesh for the placeholder.
		/// </summary>
		protected virtual void UpdateVisuals()
		{
			if(_buildingCanvas != null)
			{
				_buildingCanvas.UpdateProgressBar(_currentProgress);
				_buildingCanvas.ToggleProgressBar(false);
				_buildingCanvas.UpdateTimer(_timeRemaining);
				_buildingCanvas.ToggleTimer(false);
			}
			
			if (_stateData == null)
			{
				return;
			}

			var constructionStates = new [] {BuildingStateIdentifier.UNDER_CONSTRUCTION, BuildingStateIdentifier.UPGRADING};
			_buildingObject.SetGameObjectActive(!_stateData.IsStateActive(constructionStates));
			_constructionPlaceholder.SetGameObjectActive(_stateData.IsStateActive(constructionStates));
		}

		// Updates the animator bool values based on the current state of the building
		protected virtual void UpdateAnimators()
		{
			if (_stateData != null)
			{
				var isFrozen = _stateData.IsStateActive(BuildingStateIdentifier.FROZEN);
				AnimatorUtils.SetBool(_buildingMeshAnimator, "Idle", !isFrozen && _stateData.IsStateActive(BuildingStateIdentifier.IDLE));
				AnimatorUtils.SetBool(_buildingMeshAnimator, "Upgrading", !isFrozen && _stateData.IsStateActive(BuildingStateIdentifier.UPGRADING));
				AnimatorUtils.SetBool(_buildingMeshAnimator, "UpgradeComplete", !isFrozen && _stateData.IsStateActive(BuildingStateIdentifier.UPGRADE_COMPLETE));
				AnimatorUtils.SetBool(_buildingMeshAnimator, "ConstructionComplete", !isFrozen && _stateData.IsStateActive(BuildingStateIdentifier.CONSTRUCTION_COMPLETE));
				AnimatorUtils.SetBool(_buildingMeshAnimator, "FreezeActive", isFrozen);

				AnimatorUtils.SetBool(_constructionMeshAnimator, "UnderConstruction", _stateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION));
				
				AnimatorUtils.SetBool(_animator, "FreezeActive", isFrozen);
			}
	
			HandleUpgradesAvailableIndicatorVisibility();
		}

		/// <summary>
		/// Hidden first, then shown only when a next-level config exists, no upgrade is running and
		/// the player meets its level requirement; for example, at building level 3 with level 4
		/// requiring player level 10, a level 9 player sees nothing.
		/// </summary>
		private void HandleUpgradesAvailableIndicatorVisibility()
		{
			_upgradesAvailableIndicator.SetGameObjectActive(false);

			if (_configData == null || _stateData == null || _stateData.IsStateActive(BuildingStateIdentifier
												.UPGRADING))
			{
				return;
			}

			var upgradeLevelData = _configData.GetLevel(_stateData.Level + 1);
			if (upgradeLevelData == null)
			{
				return;
			}
			
			_upgradesAvailableIndicator.SetGameObjectActive(_playerDataService.PlayerLevel >=
			                                                 upgradeLevelData.RequiredLevel);
		}

		/// <summary>
		/// Server only: clients receive the data by RPC and the server applies the same change
		/// itself.
		/// </summary>
		public void UpdateBuildingData(int originX, int originY, int[] xCoords, int[] yCoords, Vector3 position, int rotation)
		{
			if (!isServer)
			{
				Debug.LogError("BaseBuilding - UpdateBuildingData called on Client");
				return;
			}

			RpcUpdateBuildingData(originX, originY, xCoords, yCoords, position, rotation);
			HandleUpdateBuildingData(originX, originY, xCoords, yCoords, position, rotation);
		}
	

		[ClientRpc]
		private void RpcUpdateBuildingData(int originX, int originY, int[] xCoords, int[] yCoords, Vector3 position, int rotation)
		{
			HandleUpdateBuildingData(originX, originY, xCoords, yCoords, position, rotation);
		}

    /// <summary>
    /// X and Y coordinates are paired by index, so yCoords needs at least as many entries as
    /// xCoords. The transform moves even when no state record exists.
    /// </summary>
    private void HandleUpdateBuildingData(int originX, int originY, int[] xCoords, int[] yCoords, Vector3 position, int rotation)
    {
        if (_stateData != null)
        {
	        _stateData.OriginTile = new SerializableVector2i(originX, originY);
	        
	        var buildingTiles = new List<SerializableVector2i>();
	        for (var i = 0; i < xCoords.Length; i++)
	        {
	        	buildingTiles.Add(new SerializableVector2i(xCoords[i], yCoords[i]));
	        }

	        _stateData.BuildingsTiles = buildingTiles;

	        _stateData.Rotation = (CardinalRotationIdentifier) rotation;
        }

        transform.position = position;
        transform.rotation = Quaternion.Euler(Vector3.up * 90 * rotation);
    }
    
    /// <summary>
    /// Stamps the new state with the current UTC time as its start.
    /// </summary>
    protected void ChangeBuildingState(BuildingStateIdentifier newState, bool cancelOtherStates, bool ignoreCurrentState = false)
    {
	    ChangeBuildingState(newState, DateTime.UtcNow, cancelOtherStates, ignoreCurrentState);
    }

    protected void ChangeBuildingState(BuildingStateIdentifier newState, DateTime startTime, bool cancelOtherStates, bool ignoreCurrentState = false)
    {}
    
    /// <summary>
    /// The start time arrives as ticks; the time already passed since it began is handed on so
    /// listeners can offset their timers.
    /// </summary>
    [ClientRpc]
    private void RpcChangeBuildingState(int oldState, int newState, long startTime, bool cancelOtherStates, bool ignoreCurrentState)
    {
	    if (_stateData != null)
	    {
	        var startTimeUTC = new DateTime(startTime);

	        _stateData.SetBuildingState((BuildingStateIdentifier) newState, startTimeUTC, cancelOtherStates, ignoreCurrentState);

	        HandleBuildingStateChange((BuildingStateIdentifier)oldState, (BuildingStateIdentifier)newState, DateTime.UtcNow.Subtract(startTimeUTC));
	    }
    }

    /// <summary>
    /// StateDuration is set first because the notification below includes it. The construct sound
    /// plays for both construction and upgrading.
    /// </summary>
    protected virtual void HandleBuildingStateChange(BuildingStateIdentifier oldState, BuildingStateIdentifier newState, TimeSpan timeElapsed)
    {
	    SetStateDuration(newState);

	    switch (newState)
	    {
		    case BuildingStateIdentifier.UPGRADING:
		    case BuildingStateIdentifier.UNDER_CONSTRUCTION:
		    {
			    if(_audioHandler != null)
			    {
			    	_audioHandler.PlayConstructAction();
			    }
			    break;
		    }
	    }
	    
	    UpdateAnimators();

	    if (BuildingStateChanged != null)
	    {
		    BuildingStateChanged(_uniqueId, newState, StateDuration, timeElapsed);
	    }
    }

    /// <summary>
    /// UPGRADING with a construction time of 120 gives a duration of 120; every other state gets
    /// -1.
    /// </summary>
    protected virtual void SetStateDuration(BuildingStateIdentifier state)
    {
	    switch (state)
	    {
		    case BuildingStateIdentifier.UPGRADING:
		    case BuildingStateIdentifier.UNDER_CONSTRUCTION:
		    {
			    StateDuration = _constructionTime;
			    break;
		    }
		    default:
		    {
			    StateDuration = -1;
			    break;
		    }
	    }
    }

    /// <summary>
    /// Server-side cancel: clients are told first, then the local record and animators are updated.
    /// </summary>
    protected void CancelBuildingState(BuildingStateIdentifier stateId)
    {
	    if (_stateData != null)
	    {
	        RpcCancelBuildingState((int)stateId);
	        _stateData.CancelBuildingState(stateId);
	        
	        UpdateAnimators();
	    }
    }

    [ClientRpc]
    private void RpcCancelBuildingState(int stateId)
    {
	    if (_stateData != null)
	    {
	        _stateData.CancelBuildingState((BuildingStateIdentifier)stateId);
	        
	        UpdateAnimators();
	    }
    }

    /// <summary>
    /// State ids and start times are paired by index; a repeated id keeps the later start time.
    /// Animators are not refreshed here.
    /// </summary>
    [ClientRpc]
    private void RpcSyncBuilding(int buildingState, int[] stateIdentifiers, long[] startTimes)
    {
	    if (_stateData == null)
	    {
	        return;
	    }
	    
	    var stateUpdates = new Dictionary<BuildingStateIdentifier, DateTime>();
	    for (var i = 0; i < stateIdentifiers.Length; i++)
	    {
	        stateUpdates[(BuildingStateIdentifier)stateIdentifiers[i]] = new DateTime(startTimes[i]);
	    }
	    
	    _stateData.UpdateBuildingState((BuildingStateIdentifier)buildingState, stateUpdates);
    }
    
    /// <summary>
    /// Freezing adds FROZEN without cancelling other states. Unfreezing measures how long the
    /// freeze lasted, cancels it and shifts the remaining state start times by that span on clients
    /// and locally. Unfreezing a building that is not frozen returns before touching the canvas.
    /// </summary>
    public void SetFrozenStatus(bool isFrozen)
    {
	    if (_stateData == null)
	    {
	        return;
	    }
	    
	    if (isFrozen)
	    {
	        ChangeBuildingState(BuildingStateIdentifier.FROZEN, false);
	    }
	    else
	    {
	        if (!_stateData.IsStateActive(BuildingStateIdentifier.FROZEN))
	        {
	            return;
	        }

	        // Read before CancelBuildingState, while the FROZEN state is still active, so its
	        // start time is still available.
	        var frozenStartTime = _stateData.GetStateStartTime(BuildingStateIdentifier.FROZEN);
	        var frozenTimeElapsed = DateTime.UtcNow.Subtract(frozenStartTime);
	        
	        CancelBuildingState(BuildingStateIdentifier.FROZEN);
	        UpdateAnimators();
	        
	        RpcUpdateStateStartTimes(frozenTimeElapsed.Ticks);
	        _stateData.UpdateStateStartTimes(frozenTimeElapsed);
	    }
	    
	    // Canvas shows only when neither frozen nor tile painting.
	    _buildingCanvas.SetGameObjectActive(!isFrozen && !_isTilePainting);
    }

    [ClientRpc]
    private void RpcUpdateStateStartTimes(long timeFrozen)
    {
	    if (_stateData != null)
	    {
		    _stateData.UpdateStateStartTimes(new TimeSpan(timeFrozen));
	    }
    }
    
    /// <summary>
    /// Each state-info helper changes the server's record and then mirrors the same change to every
    /// client by RPC.
    /// </summary>
    protected void AddStateInfo(StateInfoIdentifier stateInfoId, long value)
    {
	    if (_stateData != null)
	    {
	        _stateData.AddStateInfo(stateInfoId, value);
            RpcAddStateInfo((int)stateInfoId, value);
	    }
    }

    [ClientRpc]
    private void RpcAddStateInfo(int stateInfoId, long value)
    {
	    if (_stateData != null)
	    {
	        _stateData.AddStateInfo((StateInfoIdentifier)stateInfoId, value);
	    }
    }
    
    protected void UpdateStateInfo(StateInfoIdentifier stateInfoId, long value)
    {
	    if (_stateData != null)
	    {
	        _stateData.UpdateStateInfo(stateInfoId, value);
        	RpcUpdateStateInfo((int)stateInfoId, value);
	    }
    }

    [ClientRpc]
    private void RpcUpdateStateInfo(int stateInfoId, long value)
    {
	    if (_stateData != null)
	    {
	        _stateData.UpdateStateInfo((StateInfoIdentifier)stateInfoId, value);
	    }
    }

    protected void RemoveStateInfo(StateInfoIdentifier stateInfoId)
    {
	    if (_stateData != null)
	    {
	        _stateData.RemoveStateInfo(stateInfoId);
	        RpcRemoveStateInfo((int)stateInfoId);
	    }
    }

    [ClientRpc]
    private void RpcRemoveStateInfo(int stateInfoId)
    {
	    if (_stateData != null)
	    {
	        _stateData.RemoveStateInfo((StateInfoIdentifier)stateInfoId);
	    }
    }

	public void Interact(PermissionsType permissions)
    {}

    /// <summary>
    /// Hands this building to the input controller on the client behind the given connection.
    /// </summary>
    [TargetRpc]
    protected void TargetHandleInitialInteraction(NetworkConnection connection)
    {
        if(_inputController != null)
        {
            _inputController.HandleInteraction(this);
        }
    }

    public void Interact(PermissionsType permissions, NetworkIdentity sender)
    {}

    [TargetRpc]
    private void TargetHandleInteraction(NetworkConnection connection, PermissionsType permissions, bool showBuildingUI)
    {
        HandleTargetHandleInteraction(permissions, showBuildingUI);
    }

    /// <summary>
    /// The flag and interact sound happen even when services are missing. With a matching
    /// permission the full UI opens only if requested; otherwise an info popup shows the config
    /// name and description.
    /// </summary>
    protected virtual void HandleTargetHandleInteraction(PermissionsType permissions, bool showBuildingUI)
    {
        _isInteractionTarget = true;
	    
	    if(_audioHandler != null)
	    { 
		    _audioHandler.PlayInteractAction(); 
	    }

        if (_panelManager == null || _playerDataService == null || _stateData == null)
        {
            return;
        }
        
        if (_buildingUIManager != null)
	    {
		    if ((permissions & _requiredPermissionsForBuildingUI) != 0)
		    {
			    if (showBuildingUI)
			    {
			    	_buildingUIManager.ShowBuildingUI(this); 
			    }
		    }
		    else
		    {
			    if (_configData != null)
			    {
				    var args = new PopupArgs();
				    args.StringArgs.Add(_configData.Name);
				    args.StringArgs.Add(_configData.Description);
				    _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.INFO, args);
			    }
		    }
	    }
    }

    /// <summary>
    /// Closes this building's UI and any open popup on the interacting player's client.
    /// </summary>
    [TargetRpc]
    private void TargetEndInteraction(NetworkConnection connection)
    {
        _isInteractionTarget = false;
        
        
        if (_buildingUIManager != null)
        {
	        _buildingUIManager.CloseCurrentUI(this, false);
	        _buildingUIManager.CloseCurrentPopup();
        } 
    }

    [ClientRpc]
    private void RpcHandleInteraction(PermissionsType permissions)
    {
        HandleRpcHandleInteraction(permissions);
    }

    /// <summary>
    /// Runs on every client, so all players see the Interact animation.
    /// </summary>
    protected virtual void HandleRpcHandleInteraction(PermissionsType permissions)
    {
        if (_animator != null)
        {
            _animator.SetTrigger("Interact");
        }
    }

    public void EndInteraction()
    {
    }

    /// <summary>
    /// Sends the end to the sender's own client, and releases ownership only if that sender held
    /// it.
    /// </summary>
    public virtual void EndInteraction(NetworkIdentity sender)
    {
        _isInteractionTarget = false;
        TargetEndInteraction(sender.connectionToClient);

        if(_ownerIdentity != null && _ownerIdentity.netId == sender.netId)
        {
            _ownerIdentity = null;
        }
    }

    /// <summary>
    /// Falls back to the root position when no interaction point is assigned.
    /// </summary>
    public Vector3 GetInteractionPoint()
    {
	    return _interactionPoint != null ? _interactionPoint.position : transform.position;
    }

    public Vector3 GetPanningPoint()
    {
	    return CenterPoint;
    }
    
    #region RPC Methods
    
    [ClientRpc]
    private void RpcConstructionComplete(long timeDifference)
    {
	    HandleRpcConstructionComplete(new TimeSpan(timeDifference));
    }

	/// <summary>
	/// The trigger waits one frame; the upgrade indicator is re-evaluated because a finished
	/// building may now qualify for an upgrade.
	/// </summary>
	protected virtual void HandleRpcConstructionComplete(TimeSpan timeDifference)
	{
		StartCoroutine( DelayedTriggerAnimation( _buildingMeshAnimator, "ConstructionCompleteTrigger" ) );

		HandleUpgradesAvailableIndicatorVisibility();
		
        if (BuildingConstructionComplete != null)
        {
            BuildingConstructionComplete(this);
        }
	}

    [ClientRpc]
    private void RpcUpgradeComplete(long timeDifference, bool instantFinish)
    {
	    HandleRpcUpgradeComplete(new TimeSpan(timeDifference), instantFinish);
    }

    /// <summary>
    /// Advances the level and reloads its config before recording; the analytics event is recorded
    /// only in a HOME instance.
    /// </summary>
    private void HandleRpcUpgradeComplete(TimeSpan timeDifference, bool instantFinish)
    {
	    _stateData.Level++;
	    _levelData = _configData.GetLevel(_stateData.Level);
	    
	    if (_levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.HOME)
	    {
		    if (_events == null)
		    {
			    Debug.LogWarning("BaseBuilding -- Unable to access Game Event Service");
		    }
		    else if (_stateData == null || _configData == null)
		    {
			    Debug.LogWarning("BaseBuilding -- Not enough data to record Production Complete event");
		    }
		    else
		    {
			    _events.RecordUpgradeComplete(_configData.Id, _stateData.Level, instantFinish);
		    }
	    }
        StartCoroutine( DelayedTriggerAnimation( _buildingMeshAnimator, "UpgradeCompleteTrigger" ) ); 
        
        if (BuildingUpgradeComplete != null)
        {
            BuildingUpgradeComplete(this);
        }
    }

    #endregion

    /// <summary>
    /// A player level-up can unlock the next building level, so the indicator is re-checked.
    /// </summary>
    private void OnPlayerLevelUpdated(PlayerProfile profile)
    {
	    HandleUpgradesAvailableIndicatorVisibility();
    }

    private void OnTilePaintingBegun()
    {
	    _isTilePainting = true;
	    
	    _buildingCanvas.SetGameObjectActive(false);
    }
    
    /// <summary>
    /// Restores the canvas after painting unless the building is frozen.
    /// </summary>
    private void OnTilePaintingEnded()
    {
	    _isTilePainting = false;
	    
	    var isFrozen = _stateData != null && _stateData.IsStateActive(BuildingStateIdentifier.FROZEN);
	    _buildingCanvas.SetGameObjectActive(!isFrozen);
    }

    /// <summary>
    /// Ids and values arrive as parallel arrays and must match in length; on a mismatch nothing is
    /// recorded. Source and target ints are cast to their enums.
    /// </summary>
    [TargetRpc]
    protected void TargetRecordBuildingTransaction(NetworkConnection connection, int sourceId, int targetId, int[] receivedProductIds, int[] receivedProductValues, int[] spentProductIds, int[] spentProductValues)
    {
	    if (_events == null)
	    {
	        Debug.LogWarning("BaseBuilding -- Unable to Log Building Transaction, no access to event service");
	        return;
	    }

	    var numReceived = receivedProductIds.Length;
	    var numSpent = spentProductIds.Length;

	    if (receivedProductValues.Length != numReceived)
	    {
	        Debug.LogErrorFormat("BaseBuilding -- Mismatch in Received Product Ids/Values when logging building transaction");
	        return;
	    }
	    
	    if (spentProductValues.Length != numSpent)
	    {
	        Debug.LogErrorFormat("BaseBuilding -- Mismatch in Spent Product Ids/Values when logging building transaction");
	        return;
	    }

	    var receivedValues = new List<KeyValueTuple>();
	    var spentValues = new List<KeyValueTuple>();

	    for (var i = 0; i < numReceived; i++)
	    {
	        receivedValues.Add(new KeyValueTuple{Key = receivedProductIds[i], Value = receivedProductValues[i]});
	    }
	    
	    for (var i = 0; i < numSpent; i++)
	    {
	        spentValues.Add(new KeyValueTuple{Key = spentProductIds[i], Value = spentProductValues[i]});
	    }
	    
	    _events.RecordVirtualTransaction((TransactionSource)sourceId, (TransactionTarget)targetId, receivedValues, spentValues);
    }

    /// <summary>
    /// Opens the store popup on one client, filtered to the given category.
    /// </summary>
    [TargetRpc]
    protected void TargetShowStore(NetworkConnection connection, int category)
    {
	    if (_buildingUIManager == null)
	    {
	        Debug.Log("Unable to Show Store Popup - No access to Building UI Manager");
	        return;
	    }
	    var args = new PopupArgs();
	    args.IntArgs.Add(category);
	    _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.OPEN_STORE, args);
    }

    /// <summary>
    /// Repositioning only starts in a HOME instance with repositioning allowed; the move panel
    /// receives this building to edit.
    /// </summary>
    public virtual void BeginDragAndDrop(DragAndDropInput input)
    {
	    if (_allowRepositioning && _levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.HOME &&
	        _panelManager != null)
	    {
		    var movePanel = _panelManager.ShowPanel(PanelViewIdentifier.DUMMY_MOVE_BUILDING_PANEL) as BuildingRepositionPanel;
		    if (movePanel != null)
		    {
			    movePanel.SetupObject(this);
		    }
		    else
		    {
			    Debug.LogError("Null Building Reposition Panel");
		    }
	    }
    }

    public virtual void UpdateDragAndDrop(DragAndDropInput input)
    {}

    public virtual void EndDragAndDrop(DragAndDropInput input)
    {}

    /// <summary>
    /// True only when upgrading is allowed, the next level's config exists and no construction,
    /// upgrade or unclaimed upgrade completion is active.
    /// </summary>
    public bool CanBeUpgraded()
    {
	    return AllowUpgrading && _stateData != null && _configData != null && _configData.GetLevel(_stateData.Level + 1) != null && !_stateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION, BuildingStateIdentifier.UPGRADING, BuildingStateIdentifier.UPGRADE_COMPLETE);
    }

    /// <summary>
    /// Defers the trigger by one frame before setting it on the animator.
    /// </summary>
    IEnumerator DelayedTriggerAnimation( Animator animator, string parameterName )
    {
        yield return null; // waits 1 frame
        AnimatorUtils.SetTrigger( animator, parameterName );
    }
}
}

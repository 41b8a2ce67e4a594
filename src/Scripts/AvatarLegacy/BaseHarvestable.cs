/*
 * Runs a networked object that a player harvests with a tool. The server copies tool and yield
 * values from config data into synced fields. Each client reads its saved state from the level
 * instance service and builds a floating prompt. A client-side Harvest call checks the tool count
 * and the state, then walks the player over and hands off to the player's harvesting. The server
 * counts tool hits in OnToolHit; once enough land, it switches every client to HARVESTED and tells
 * the hitting client to pay the tool cost. ChangeState keeps the state data, synced field, nav
 * obstacle, visible object and animator flags in step.
 */
using Pathfinding;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AI;
using DraroZo.Analytics.Events;

namespace DraroZo.Avatar
{
	/// <summary>
	/// SetupAsServer reads _configData, so Init must have been given state data with a known
	/// harvestable id before server setup runs.
	/// </summary>
	public abstract class BaseHarvestable : NetworkedAvatarMonoBehaviour, INetworkInteractable, IRequireServerOperation
	{
        #region FIELDS
        [Header("Configuration")]
        [SerializeField]
        private int _interactablePriority;
        [SerializeField]
        private FeatureUnlockIdentifier _requiredProgressionId;
        /// <summary>
        /// Synced so clients see the server's value, which SetupAsServer replaces with the config's
        /// TOOL_ID when one exists; otherwise the inspector value stays as the fallback.
        /// </summary>
        [SyncVar, SerializeField]
        private int _requiredToolId;
		[SyncVar, SerializeField]
		private int _requiredToolAmount = 1;
		/// <summary>
		/// Number of OnToolHit calls needed before the object becomes HARVESTED; with the default
		/// of 1, the first hit completes it.
		/// </summary>
		[SerializeField]
		private int _requiredHitCount = 1;
		[SerializeField]
		private AnimationDataTuple _harvestingAnimationData;
		[SyncVar, SerializeField]
		private int _harvestedItemId;
		[SyncVar, SerializeField]
		private int _harvestedItemAmount;
        [SerializeField]
        protected Transform _interactionPoint;
        [SerializeField]
        private float _harvestingDistance = 2.25f;
        [SerializeField]
        private Vector3 _collectionEffectOffset;

        [Header("Scene References")]
        [SerializeField]
		private GameObject _harvestableObject;
        [SerializeField]
        protected Animator _animator;
        [SerializeField]
        protected NavMeshObstacle _navMeshObstacle;
        [SerializeField]
        protected Transform _floatingUIParent;
        [SerializeField]
        private HarvestableUIItem _floatingUIPrefab;
        [SerializeField]
        private OnboardingClickableObject _clickableObject;

        protected IPlayer _player;
        protected HarvestableStateData _stateData;
        protected HarvestableConfigData _configData;
        [SyncVar]
        protected PermissionsType _requiredPermissions;
        /// <summary>
        /// Set on the server in Init and synced, so clients can use it in SetupAsClient to fetch
        /// their copy of the state data.
        /// </summary>
        [SyncVar]
        private long _uniqueId;
        [SyncVar]
        protected HarvestableStateIdentifier _currentState;
        private HarvestableUIItem _floatingUI;
        /// <summary>
        /// Server-side hit counter, not synced; Awake and Harvest reset it, and OnToolHit advances
        /// it no further than _requiredHitCount.
        /// </summary>
        private int _currentHitCount;
        /// <summary>
        /// Guard set by BeginHarvesting; in this class it is cleared only in SetupAsServer.
        /// </summary>
        protected bool _beingHarvested;
        #endregion FIELDS

        #region CONSTRUCTOR
        /// <summary>
        /// Default offset for the collection effect, one unit above the object; a value saved on
        /// the component replaces it.
        /// </summary>
        protected BaseHarvestable()
        {
            _collectionEffectOffset = Vector3.up;
        }
        #endregion CONSTRUCTOR

        #region PROPERTIES
        public int Priority
        {
            get
            {
                return _interactablePriority;
            }
        }

        public bool AllowChainedInteractions
        {
            get
            {
                return true;
            }
        }

        public bool EndPreviousInteractionOnChainedInteractions
        {
            get
            {
                return true;
            }
        }

		public FeatureUnlockIdentifier RequiredProgressionId
        {
            get
            {
                return _requiredProgressionId;
            }
        }

        public int RequiredToolId
		{
			get
			{
				return _requiredToolId;
			}
		}

		public int RequiredToolAmount
		{
			get
			{
				return _requiredToolAmount;
			}
		}

		public AnimationDataTuple HarvestingAnimationData
		{
			get
			{
				return _harvestingAnimationData;
			}
		}

		public int HarvestedItemId
		{
			get
			{
				return _harvestedItemId;
			}
		}

		public float HarvestingDistance
		{
			get
			{
				return _harvestingDistance;
			}
		}

        public OnboardingClickableObject ClickableObject
        {
            get
            {
                return _clickableObject;
            }
        }

        public NetworkIdentity NetworkIdentity
        {
            get
            {
                return _networkIdentity;
            }
        }

        public HarvestableStateData StateData
        {
            get
            {
                return _stateData;
            }
        }

        public HarvestableStateIdentifier CurrentState
        {
            get
            {
                return _currentState;
            }
        }

        /// <summary>
        /// Defers to CheckForRequireMovement, which returns false here unless a subclass overrides
        /// it.
        /// </summary>
        public virtual bool RequireMovement
        {
            get
            {
                return CheckForRequireMovement();
            }
        }
		#endregion PROPERTIES

		#region UNITY EVENTS
		protected virtual void Awake()
		{
            _currentHitCount = 0;
        }

        protected virtual void OnDestroy()
        {
            // Pairs with the subscription in SetupAsClient, so the static event stops calling this
            // object once it is destroyed.
            PlayerSpawner.PlayerChanged -= new PlayerSpawner.PlayerEventHandler(OnPlayerChanged);

            // The prompt is created under _floatingUIParent rather than as a child of this
            // component, so it is removed explicitly here.
            if (_floatingUI != null)
            {
                Destroy(_floatingUI.gameObject);
            }
        }
        #endregion UNITY EVENTS

        #region BASE METHODS
        protected override void SetupAsClient(bool localClientReady)
        {
            if (_playerSpawner != null)
            {
                _player = _playerSpawner.Player;
            }

            // Keeps _player current when the spawner swaps players; removed again in OnDestroy.
            PlayerSpawner.PlayerChanged += new PlayerSpawner.PlayerEventHandler(OnPlayerChanged);

            if (_levelInstanceService != null)
            {
                Debug.LogFormat("BaseHarvestable -- Getting State Data for Client with UID {0}", _uniqueId);
                // Lookup is keyed by the synced _uniqueId, so that value must have arrived from
                // the server before this runs.
                _stateData = _levelInstanceService.GetHarvestable(_uniqueId);
            }

			// Missing state data hides the object and clears both flags. COLLECTED hides it and
			// sets ItemCollected and Harvested; HARVESTED keeps it visible with only Harvested
			// set.
			_harvestableObject.SetGameObjectActive(_stateData != null && _stateData.CurrentState != HarvestableStateIdentifier.COLLECTED);
			AnimatorUtils.SetBool(_animator, "ItemCollected", _stateData != null && _stateData.CurrentState == HarvestableStateIdentifier.COLLECTED);
            AnimatorUtils.SetBool(_animator, "Harvested", _stateData != null && (_stateData.CurrentState == HarvestableStateIdentifier.HARVESTED || _stateData.CurrentState == HarvestableStateIdentifier.COLLECTED));

            if (_floatingUIParent != null && _floatingUIPrefab != null)
            {
                _floatingUI = Instantiate(_floatingUIPrefab, _floatingUIParent.position, Quaternion.identity, _floatingUIParent);
                _floatingUI.Setup(this, _floatingUIParent);
                // The prompt starts hidden and only appears through SetFloatingUIVisibility.
                SetFloatingUIVisibility(false);
            }
        }

        protected override void SetupAsLocalClient() { }

        protected override void SetupAsServer()
        {
            _beingHarvested = false;

            // Each stat follows the same pattern: use the config value if present, otherwise keep
            // the serialized fallback and log a warning. The fields are SyncVars, so the chosen
            // values reach clients.
            if (_configData.GetStat(HarvestableStatIdentifier.TOOL_ID, out int requiredToolId))
            {
                _requiredToolId = requiredToolId;
            }
            else
            {
                Debug.LogWarningFormat("BaseHarvestable -- No Tool ID found for Harvestable ID {0}, using fallback", _configData.Id);
            }

			if (_configData.GetStat(HarvestableStatIdentifier.TOOL_AMOUNT, out int requiredToolAmount))
			{
				_requiredToolAmount = requiredToolAmount;
			}
			else
			{
				Debug.LogWarningFormat("BaseHarvestable -- No Tool Amount found for Harvestable ID {0}, using fallback", _configData.Id);
			}

			if (_configData.GetStat(HarvestableStatIdentifier.HARVESTED_ITEM_ID, out int harvestedItemId))
			{
				_harvestedItemId = harvestedItemId;
			}
			else
			{
				Debug.LogWarningFormat("BaseHarvestable -- No Harvested Item ID found for Harvestable ID {0}, using fallback", _configData.Id);
			}

			if (_configData.GetStat(HarvestableStatIdentifier.HARVESTED_ITEM_AMOUNT, out int harvestedItemAmount))
			{
				_harvestedItemAmount = harvestedItemAmount;
			}
			else
			{
				Debug.LogWarningFormat("BaseHarvestable -- No Harvested Item Amount found for Harvestable ID {0}, using fallback", _configData.Id);
			}
		}

        protected override void OnClientUpdate() { }

        protected override void OnServerUpdate() { }

        public virtual void Init(HarvestableStateData stateData)
        {
            // With no state data, nothing is assigned and the previous state and config stay in
            // place.
            if (stateData == null) {
                Debug.LogError("BaseHarvestable -- No state data available");
                return;
            }

            if (_config == null) {
                Debug.LogError("BaseHarvestable -- Unable to access GCS");
            }

            _stateData = stateData;
            _uniqueId = _stateData.UniqueId;
            _requiredPermissions = _stateData.RequiredPermissions;
            // Config is looked up by the harvestable id; a null result is logged, and _configData
            // stays null.
            _configData = _config.GetHarvestableData(_stateData.HarvestableId);

            if (_configData == null) {
                Debug.LogErrorFormat("BaseHarvestable -- No Config Data found with ID {0}", _stateData.HarvestableId);
                return;
            }
        }

        public virtual Vector3 GetInteractionPoint()
        {
            // Without a dedicated interaction point, the object's own position is used.
            return _interactionPoint != null ? _interactionPoint.position : transform.position;
        }

        public Vector3 GetPanningPoint()
        {
            return transform.position;
        }

        public void Interact(PermissionsType permissions) { }

        /// <summary>
        /// ignoreCurrent is only passed through to the state data. The synced _currentState is set
        /// even when there is no state data.
        /// </summary>
        protected virtual void ChangeState(HarvestableStateIdentifier state, bool ignoreCurrent)
        {
            if (_stateData != null)
            {
                _stateData.ChangeState(state, ignoreCurrent);
            }

            _currentState = state;

            // Once collected, the obstacle is turned off so navigation no longer routes around the
            // empty spot.
            if (_navMeshObstacle != null)
            {
                _navMeshObstacle.enabled = state != HarvestableStateIdentifier.COLLECTED;
            }

            _harvestableObject.SetGameObjectActive(state != HarvestableStateIdentifier.COLLECTED);
            AnimatorUtils.SetBool(_animator, "ItemCollected", state == HarvestableStateIdentifier.COLLECTED);
            // Unlike SetupAsClient, this sets Harvested only for HARVESTED, so a change to
            // COLLECTED clears it.
            AnimatorUtils.SetBool(_animator, "Harvested", state == HarvestableStateIdentifier.HARVESTED);

            // Only the server persists the state change.
            if (isServer)
            {
                Save();
            }
        }

        public virtual void Interact(PermissionsType permissions, NetworkIdentity sender) { }

        public void EndInteraction() { }

        public virtual void EndInteraction(NetworkIdentity sender)
        {
            SetFloatingUIVisibility(false);
            // Hides the prompt where this runs and also on the sender's client through the
            // TargetRpc; sender.connectionToClient is a server-side connection.
            TargetSetFloatingUIVibility(sender.connectionToClient, false);
        }

        public void Harvest()
        {
            // Any failed check ends the call silently. For example, with _requiredToolAmount 1 and
            // no tool owned, 0 < 1 returns early, as does any state that CheckStateForHarvesting
            // rejects.
            if (_playerDataService == null || _playerDataService.GetItemCount(_requiredToolId) < _requiredToolAmount || _stateData == null || !CheckStateForHarvesting())
            {
                return;
            }

            // Resets the counter before a new harvest starts.
            _currentHitCount = 0;

            if (_player != null)
            {
                // Moves the player to the interaction point before handing this object to the
                // player's harvesting routine.
                _player.MoveTo(GetInteractionPoint(), 0);
                _player.BeginHarvesting(this);
            }
        }

        /// <summary>
        /// The first caller wins; later calls return false while _beingHarvested remains set.
        /// </summary>
        public bool BeginHarvesting()
        {
            if (_beingHarvested)
            {
                return false;
            }

            _beingHarvested = true;
            return true;
        }

        public void ToggleHighlight(bool isHighlighted)
        {
            AnimatorUtils.SetBool(_animator, "Highlight", isHighlighted);
        }

        public virtual void OnHarvestBegan()
        {
            SetFloatingUIVisibility(false);
        }

        protected virtual void HandleHarvestingComplete()
        {
            AnimatorUtils.SetBool(_animator, "Harvested", true);
            AnimatorUtils.SetTrigger(_animator, "Harvest");
        }

        /// <summary>
        /// Server-side handling of one tool hit. The hit animation plays on every client and here.
        /// With _requiredHitCount 3, hits one and two only count; the third completes the harvest,
        /// and later hits just animate.
        /// </summary>
        public virtual void OnToolHit(NetworkIdentity sender)
        {
            RpcHandleToolHit();
            AnimatorUtils.SetTrigger(_animator, "ToolHit");

            if (_currentHitCount < _requiredHitCount)
            {
                _currentHitCount++;

                if (_currentHitCount>= _requiredHitCount)
                {
                    // Clients switch state first, then the server switches and saves. Completion
                    // animations go to everyone, the hitting client alone is told to deduct the
                    // tool, and the server plays the completion animation last.
                    RpcChangeState((int)HarvestableStateIdentifier.HARVESTED, false);
                    ChangeState(HarvestableStateIdentifier.HARVESTED, false);
                    RpcHandleHarvestingComplete();
                    CallTargetHandleHarvestingComplete(sender.connectionToClient);
                    HandleHarvestingComplete();
                }
            }
        }

        public void Save()
        {
            Debug.LogFormat("BaseHarvestable -- Save called, Server? {0}, Local? {1}", isServer, isLocalPlayer);

            if (isServer)
            {
            }
        }

        protected virtual bool CheckStateForHarvesting()
        {
            // By default, only a HARVESTABLE object may start a harvest.
            return _stateData.CurrentState == HarvestableStateIdentifier.HARVESTABLE;
        }

        protected virtual bool CheckForRequireMovement()
        {
            return false;
        }

        protected virtual void SetFloatingUIVisibility(bool isVisible)
        {
            _floatingUI.SetGameObjectActive(isVisible);

            // Showing the prompt also asks the panel manager for its default panel; hiding it
            // leaves the panels alone.
            if (isVisible && _panelManager != null)
            {
                _panelManager.ShowDefaultPanel(true, true);
            }
        }
        #endregion BASE METHODS

        #region PLAYER EVENTS
        private void OnPlayerChanged(IPlayer player)
        {
            _player = player;
        }
        #endregion PLAYER EVENTS

        #region NETWORK EVENTS
        [ClientRpc]
        protected void RpcChangeState(int newState, bool ignoreCurrent)
        {
            // The state travels as an int and is cast back before the shared ChangeState logic
            // runs.
            ChangeState((HarvestableStateIdentifier)newState, ignoreCurrent);
        }

        [ClientRpc]
        private void RpcHandleToolHit()
        {
            AnimatorUtils.SetTrigger(_animator, "ToolHit");
        }

        [ClientRpc]
        private void RpcHandleHarvestingComplete()
        {
            HandleHarvestingComplete();
        }

        [TargetRpc]
        private void TargetCollectHarvestedItem(NetworkConnection connection, int harvestedItemId, int harvestedItemAmount, int requiredToolId, int requiredToolAmount)
        {
            if (_playerDataService != null)
            {
                _playerDataService.AddItem(harvestedItemId, harvestedItemAmount, true);
            }

			if (_events == null)
			{
				Debug.LogWarning("BaseHarvestable -- Unable to log Item harvested event, no access to Game Event Service");
			}
			else
			{
				string instanceName;
				// A home instance, or no level instance service at all, is logged as
				// "playersTown"; any other instance type is logged as "commonTown".
				if (_levelInstanceService == null || _levelInstanceService.CurrentInstanceType == InstanceType.HOME)
				{
					instanceName = "playersTown";
				}
				else
				{
					instanceName = "commonTown";
				}

				_events.RecordItemHarvested(harvestedItemId, harvestedItemAmount, requiredToolId, requiredToolAmount, instanceName);
			}

            if (_floatingUIManager != null)
            {
                _floatingUIManager.SpawnItemCollectionIndicator(transform.position + _collectionEffectOffset, new ItemTuple() { Id = harvestedItemId, Value = harvestedItemAmount });
            }

			if (_soundEffectController != null)
			{
				_soundEffectController.PlaySoundEffect(SoundEffectIdentifier.ITEM_COLLECTION, transform);
			}
		}

        [TargetRpc]
        protected void TargetHandleHarvestingComplete(NetworkConnection connection)
        {
            // The tool cost is taken on the hitting client only after the server decides the
            // harvest is complete; the player's harvesting then ends.
            _playerDataService.RemoveItem(_requiredToolId, _requiredToolAmount);

            if (_player != null)
            {
                _player.EndHarvesting();
            }
        }

        [TargetRpc]
        private void TargetShowFeatureUnavailable(NetworkConnection connection)
        {
            if (_panelManager != null)
            {
                // The as-cast yields null for any other panel type, in which case no info is
                // shown.
                UnlockInfoPanel unlockInfoPanel = _panelManager.ShowPanel(PanelViewIdentifier.UNLOCK_INFO) as UnlockInfoPanel;
                FeatureUnlockInfoTuple featureInfo = _config.GetFeatureUnlockData(_requiredProgressionId);
                if (unlockInfoPanel != null)
                {
                    unlockInfoPanel.ShowUnlockInfo(featureInfo.FeatureName, featureInfo.IconPath, featureInfo.FeatureDescription, _featureManager.GetRequiredLevel(_requiredProgressionId));
                }
            }
        }

        [TargetRpc]
        protected void TargetSetFloatingUIVibility(NetworkConnection connection, bool visible)
        {
            SetFloatingUIVisibility(visible);
        }
        #endregion NETWORK EVENTS

        /// <summary>
        /// Id shared by sending and receiving; the static constructor registers the handler under
        /// it, and CallTargetHandleHarvestingComplete writes it into each message.
        /// </summary>
        static int kTargetRpcTargetHandleHarvestingComplete;

        /// <summary>
        /// Receiving side of TargetHandleHarvestingComplete: it refuses to run unless a client is
        /// active, then calls the method with the client's ready connection.
        /// </summary>
        protected static void InvokeRpcTargetHandleHarvestingComplete(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetHandleHarvestingComplete called on server.");
                return;
            }
            ((BaseHarvestable)obj).TargetHandleHarvestingComplete(ClientScene.readyConnection);
        }

        /// <summary>
        /// Sending side: it may only run on an active server and refuses a local connection to the
        /// server. It writes two shorts, the registered id and this object's netId, then sends on
        /// channel 0.
        /// </summary>
        public void CallTargetHandleHarvestingComplete(NetworkConnection connection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetHandleHarvestingComplete called on client.");
                return;
            }
            if (connection is ULocalConnectionToServer)
            {
                Debug.LogError("TargetRPC Function TargetHandleHarvestingComplete called on connection to server");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kTargetRpcTargetHandleHarvestingComplete);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendTargetRPCInternal(connection, writer, 0, "TargetHandleHarvestingComplete");
        }

        /// <summary>
        /// Sets the id and registers the receive handler under it, so incoming messages carrying
        /// that id reach InvokeRpcTargetHandleHarvestingComplete; sender and receiver must use the
        /// same value.
        /// </summary>
        static BaseHarvestable()
        {
            kTargetRpcTargetHandleHarvestingComplete = -2038971655;
            NetworkBehaviour.RegisterRpcDelegate(typeof(BaseHarvestable), kTargetRpcTargetHandleHarvestingComplete, InvokeRpcTargetHandleHarvestingComplete);
            NetworkCRC.RegisterBehaviour("BaseHarvestable", 0);
        }
    }
}

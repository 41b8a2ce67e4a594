/*
 * Tracks a harvestable resource that holds a limited number of collectables and regrows after it
 * is depleted or harvested. On the server, SetupAsServer reads the item id, the amount and the two
 * regrow times from config, with build-dependent fallbacks, and restores the remaining count from
 * state info. OnServerUpdate rechecks the regrow clock once per interval and syncs progress and
 * remaining time to clients. When the deadline passes, HandleRegrowth refills the count and
 * returns the object to HARVESTABLE. Count changes go to clients through
 * RpcUpdateCollectableAmount, and UpdateCollectableAmount applies them locally. Clients build the
 * floating indicator in SetupAsClient, and target RPCs grant collected items and close the
 * last-picked indicator.
 */
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.Core;
using DraroZo.Avatar.Data;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class BaseReplenishableHarvestable : BaseHarvestable
    {
        /// <summary>
        /// Fallback regrow time in minutes for the REPLENISHING state when config lacks the stat: 1
        /// on BRANCH or DEV builds, 20 otherwise.
        /// </summary>
        private static readonly int FALLBACK_REGROW_TIME_COLLECTABLES_MIN = GameConfig.BuildType == BuildTypeIdentifier.BRANCH ||
                                                          GameConfig.BuildType == BuildTypeIdentifier.DEV ? 1 : 20;

        /// <summary>
        /// Fallback regrow time in minutes for any other non-harvestable state: 3 on BRANCH or DEV
        /// builds, 40 otherwise.
        /// </summary>
        private static readonly int FALLBACK_REGROW_TIME_HARVESTABLE_MIN = GameConfig.BuildType == BuildTypeIdentifier.BRANCH ||
                                                        GameConfig.BuildType == BuildTypeIdentifier.DEV ? 3 : 40;

        /// <summary>
        /// Seconds of accumulated frame time between regrow recalculations in OnServerUpdate.
        /// </summary>
        private const float REGROW_CHECK_INTERVAL = 1f;
        
        [SerializeField] private HarvestableAnalyticsIdentifier _analyticsId;
        /// <summary>
        /// Stored as an int so it can be a SyncVar, and exposed as an ItemIdentifier through
        /// CollectedItemId.
        /// </summary>
        [SerializeField] [SyncVar] int _collectedItemId;
        [SerializeField] protected AnimationDataTuple _collectionAnimationData;
        [SerializeField] private Transform _floatingIndicatorParent;
        [SerializeField] private ReplenishableHarvestableFloatingUI _replenishableFloatingIndicatorPrefab;
        protected ReplenishableHarvestableFloatingUI _replenishableFloatingIndicator;

        /// <summary>
        /// Serialized default of 3, replaced by the COLLECTED_ITEM_AMOUNT stat in SetupAsServer
        /// when config has it.
        /// </summary>
        [SerializeField] [SyncVar] private int _maxAmountOfCollectables = 3;
        /// <summary>
        /// Minutes, assigned only in SetupAsServer, so it stays 0 until that runs.
        /// </summary>
        private int _regrowTimeCollectables;
        private int _regrowTimeHarvestable;
        /// <summary>
        /// Duration a collect indicator is forced open; CloseLastCollectIndicatorAuto waits for
        /// _lastCollectIndicatorForceTimer to count down past zero.
        /// </summary>
        [SerializeField] protected float _lastCollectIndicatorForceDuration = 2f;
        [SyncVar] protected int _currentAmountOfCollectables;
        private float _regrowCheckTimer;
        [SyncVar] protected int _lastItemCollectedExpSource;

        [SyncVar] protected bool _regrowing;
        /// <summary>
        /// Held as ticks in a long so the remaining time can sync; RegrowTimeRemaining rebuilds the
        /// TimeSpan on read.
        /// </summary>
        [SyncVar] private long _regrowTimeRemainingTicks;
        /// <summary>
        /// Elapsed fraction of the regrow time, not clamped. The hook pushes each synced value into
        /// the client's floating indicator.
        /// </summary>
        [SyncVar(hook = "HandleRegrowProgressUpdated")] protected float _regrowProgress;
        protected float _lastCollectIndicatorForceTimer = 0f;

        protected readonly Dictionary<NetworkInstanceId, bool> _collectingStatusLookup =
            new Dictionary<NetworkInstanceId, bool>();

        public ItemIdentifier CollectedItemId
        {
            get { return (ItemIdentifier) _collectedItemId; }
        }

        public int MaxAmountOfCollectables
        {
            get { return _maxAmountOfCollectables; }
        }

        public int CurrentAmountOfCollectables
        {
            get { return _currentAmountOfCollectables; }
        }

        public System.TimeSpan RegrowTimeRemaining
        {
            get { return new System.TimeSpan(_regrowTimeRemainingTicks); }
            // On the check that finishes regrowth, the deadline has passed, so this stores zero or
            // a negative span.
            protected set { _regrowTimeRemainingTicks = value.Ticks; }
        }

        public float RegrowProgress
        {
            get { return _regrowProgress; }
        }

        public override void Init(HarvestableStateData stateData)
        {
            base.Init(stateData);
            // If there is no config or the stat is missing, the experience source is reset to 0.
            if (_configData == null || !_configData.GetStat(HarvestableStatIdentifier.LAST_ITEM_COLLECTED_EXPERIENCE,
                out _lastItemCollectedExpSource))
            {
                _lastItemCollectedExpSource = 0;
            }
        }

        protected override void OnServerUpdate()
        {
            base.OnServerUpdate();
            // This runs before the state check, so the force timer keeps counting down while the
            // object is HARVESTABLE.
            if (_lastCollectIndicatorForceTimer > 0)
            {
                _lastCollectIndicatorForceTimer -= Time.deltaTime;
            }

            // With no state or a harvestable state nothing regrows. The check timer is left
            // untouched, so the first check after depletion can run at once.
            if (_stateData == null || _stateData.CurrentState == HarvestableStateIdentifier.HARVESTABLE)
            {
                _regrowing = false;
                return;
            }

            // Throttles the work below to once per REGROW_CHECK_INTERVAL seconds.
            _regrowCheckTimer -= Time.deltaTime;
            if (_regrowCheckTimer > 0)
            {
                return;
            }

            _regrowCheckTimer = REGROW_CHECK_INTERVAL;

            // The deadline is the state's start time plus the phase length, and elapsed time is
            // measured against UtcNow. For example, 5 minutes into a 20-minute phase gives a
            // progress of 300 / 1200 = 0.25.
            var regrowTime = _stateData.CurrentStateStartTime;
            var ellapsedTime = System.DateTime.UtcNow.Subtract(regrowTime);
            // REPLENISHING uses the collectables regrow time; every other non-harvestable state
            // uses the harvestable regrow time.
            if (_stateData.CurrentState == HarvestableStateIdentifier.REPLENISHING)
            {
                regrowTime = regrowTime.AddMinutes(_regrowTimeCollectables);
                _regrowProgress = (float) ellapsedTime.TotalSeconds /
                                         (SecondValueIdentifier.SECONDS_PER_MINUTE * _regrowTimeCollectables);
            }
            else
            {
                regrowTime = regrowTime.AddMinutes(_regrowTimeHarvestable);
                _regrowProgress = (float) ellapsedTime.TotalSeconds /
                                         (SecondValueIdentifier.SECONDS_PER_MINUTE * _regrowTimeHarvestable);
            }

            // Both the flag and the remaining time come from the same deadline, but each reads
            // UtcNow separately.
            _regrowing = System.DateTime.UtcNow < regrowTime;
            RegrowTimeRemaining = regrowTime.Subtract(System.DateTime.UtcNow);
            if (!_regrowing)
            {
                HandleRegrowth();
            }
        }

        /// <summary>
        /// Sets the count to the maximum first, so both the RPC and the local update carry the full
        /// amount. It then switches the state on clients and the server, plays Grow on both, hides
        /// the floating UI and persists the result with Save.
        /// </summary>
        protected virtual void HandleRegrowth()
        {
            _currentAmountOfCollectables = _maxAmountOfCollectables;
            _beingHarvested = false;
            RpcChangeState((int) HarvestableStateIdentifier.HARVESTABLE, false);
            ChangeState(HarvestableStateIdentifier.HARVESTABLE, false);
            RpcGrow();
            AnimatorUtils.SetTrigger(_animator, "Grow");
            var amountOfCollectables = _currentAmountOfCollectables;
            RpcUpdateCollectableAmount(amountOfCollectables);
            UpdateCollectableAmount(amountOfCollectables);
            SetFloatingUIVisibility(false);
            Save();
        }

        /// <summary>
        /// Server-side coroutine that checks at each frame's end until the force timer, which only
        /// OnServerUpdate lowers, runs out. It then closes the indicator on the sender's connection
        /// only.
        /// </summary>
        protected IEnumerator CloseLastCollectIndicatorAuto(NetworkIdentity sender)
        {
            while (_lastCollectIndicatorForceTimer > 0)
            {
                yield return new WaitForEndOfFrame();
            }

            TargetCloseLastItemPickedIndicator(sender.connectionToClient);
        }

        /// <summary>
        /// SyncVar hook that receives the new value and stores it itself. It refreshes the
        /// indicator only while the object is not harvestable, pairing the value with the
        /// separately synced remaining time.
        /// </summary>
        private void HandleRegrowProgressUpdated(float regrowProgress)
        {
            _regrowProgress = regrowProgress;
            if (_replenishableFloatingIndicator != null && _stateData.CurrentState != HarvestableStateIdentifier.HARVESTABLE)
            {
                _replenishableFloatingIndicator.HandleRegrowProgressUpdate(RegrowTimeRemaining, _regrowProgress);
            }
        }

        #region RPCS

        /// <summary>
        /// Plays Grow on clients; HandleRegrowth triggers the server's own animator directly.
        /// </summary>
        [ClientRpc]
        private void RpcGrow()
        {
            AnimatorUtils.SetTrigger(_animator, "Grow");
        }

        #endregion

        #region SETUP

        /// <summary>
        /// A missing item id or amount keeps the serialized value and logs a warning, while missing
        /// regrow times take the fallback constants. The remaining count is restored from state
        /// info, or seeded to the maximum on first setup.
        /// </summary>
        protected override void SetupAsServer()
        {
            base.SetupAsServer();
            int collectedItemId;
            if (_configData.GetStat(HarvestableStatIdentifier.COLLECTED_ITEM_ID, out collectedItemId))
            {
                _collectedItemId = collectedItemId;
            }
            else
            {
                Debug.LogWarningFormat("ReplenisableHarvestable -- No Collected Item ID found for Harvestable ID {0}, using fallback", _configData.Id);
            }

            int maxAmountOfCollectables;
            if(_configData.GetStat(HarvestableStatIdentifier.COLLECTED_ITEM_AMOUNT, out maxAmountOfCollectables))
            {
                _maxAmountOfCollectables = maxAmountOfCollectables;
            }
            else
            {
                Debug.LogWarningFormat("ReplenisableHarvestable -- No Collected Item Amount found for Harvestable ID {0}, using fallback", _configData.Id);
            }

            int regrowTime;
            if(_configData.GetStat(HarvestableStatIdentifier.REGROW_TIME_COLLECTABLES, out regrowTime))
            {
                _regrowTimeCollectables = regrowTime;
            }
            else
            {
                _regrowTimeCollectables = FALLBACK_REGROW_TIME_COLLECTABLES_MIN;
                Debug.LogWarningFormat("ReplenisableHarvestable -- No Collectable Regrow Time found for Harvestable ID {0}, using fallback", _configData.Id);
            }

            int regrowTimeHarvestable;
            if(_configData.GetStat(HarvestableStatIdentifier.REGROW_TIME_HARVESTABLE, out regrowTimeHarvestable))
            {
                _regrowTimeHarvestable = regrowTimeHarvestable;
            }
            else
            {
                _regrowTimeHarvestable = FALLBACK_REGROW_TIME_HARVESTABLE_MIN;
                Debug.LogWarningFormat("ReplenisableHarvestable -- No Harvestable Regrow Time found for Harvestable ID {0}, using fallback", _configData.Id);
            }

            long stateInfo;
            // No stored count means first setup, so the full amount is recorded in the state data
            // and used.
            if (!_stateData.GetStateInfo(StateInfoIdentifier.REPLENISHABLE_RESOURCE_COUNT, out stateInfo))
            {
                _stateData.AddStateInfo(StateInfoIdentifier.REPLENISHABLE_RESOURCE_COUNT, _maxAmountOfCollectables);
                _currentAmountOfCollectables = _maxAmountOfCollectables;
            }
            else
            {
                // State info holds a long, narrowed here to the int count.
                _currentAmountOfCollectables = (int) stateInfo;
            }

            // The RPC reaches clients, and the direct call applies the same update on the server.
            RpcUpdateCollectableAmount(_currentAmountOfCollectables);
            UpdateCollectableAmount(_currentAmountOfCollectables);
        }



        /// <summary>
        /// Does nothing without state data. It creates the floating indicator once, binds it to
        /// this harvestable, shows the Harvest pose if the object is not harvestable and applies
        /// the synced count to the animator and UI.
        /// </summary>
        protected override void SetupAsClient(bool localClientReady)
        {
            base.SetupAsClient(localClientReady);
            
            if (_stateData == null)
            {
                return;
            }

            if (_replenishableFloatingIndicator == null && _replenishableFloatingIndicatorPrefab != null &&
                _floatingIndicatorParent != null)
            {
                // Instantiated at the parent's position with no rotation; Setup then receives the
                // parent transform.
                _replenishableFloatingIndicator = Instantiate(_replenishableFloatingIndicatorPrefab,
                    _floatingIndicatorParent.transform.position, Quaternion.identity);
                if (_replenishableFloatingIndicator != null)
                {
                    _replenishableFloatingIndicator.transform.position =
                        _floatingIndicatorParent.transform.position;
                    _replenishableFloatingIndicator.Setup(_floatingIndicatorParent);
                }
            }

            if (_replenishableFloatingIndicator != null)
            {
                _replenishableFloatingIndicator.SetupHarvestableInfo(this);
            }

            if (_stateData.CurrentState != HarvestableStateIdentifier.HARVESTABLE)
            {
                AnimatorUtils.SetTrigger(_animator, "Harvest");
            }

            UpdateCollectableAmount(_currentAmountOfCollectables);
            AnimatorUtils.SetFloat(_animator, "CollectableCount", _currentAmountOfCollectables);
        }
        #endregion

        #region TARGET RPCS

        /// <summary>
        /// Runs only on the client that owns the given connection.
        /// </summary>
        [TargetRpc]
        protected void TargetCloseLastItemPickedIndicator(NetworkConnection connectionToClient)
        {
            if (_replenishableFloatingIndicator != null)
            {
                _replenishableFloatingIndicator.HandleLastItemPickedIndicatorClosed();
            }
        }

        /// <summary>
        /// Runs on the collecting client, where it spawns the pickup indicator, adds the items to
        /// the local player data and records an analytics event tagged with this object's analytics
        /// id.
        /// </summary>
        [TargetRpc]
        protected void TargetCollectCollectable(NetworkConnection connection, int collectedItemId, bool lastItem,
            int itemAmount)
        {
            if (_floatingUIManager != null)
            {
                _floatingUIManager.SpawnItemCollectionIndicator(transform.position, new ItemTuple
                {
                    Id = collectedItemId,
                    Value = itemAmount
                });
            }
            
            if (_playerDataService != null)
            {
                _playerDataService.AddItem(collectedItemId, itemAmount);
            }

            // Without the event service, only the analytics record is skipped; the indicator and
            // the item grant have already happened.
            if (_events == null)
            {
                Debug.LogWarning("ReplenishableHarvestable -- Unable to log Item Collected, no access to Game Event Service");
                return;
            }
            
            _events.RecordItemCollect(collectedItemId, itemAmount,
                Services.Shared.EventUtils.GetCommonTownHarvestableSource(_analyticsId));
        }

        #endregion

        #region RPCS

        /// <summary>
        /// Forwards to a virtual handler so subclasses can change how clients react.
        /// </summary>
        [ClientRpc]
        protected void RpcHandleLastItemPicked(NetworkIdentity pickerIdentity, string pickerName, int pickerXp)
        {
            HandleRpcHandleLastItemPicked(pickerIdentity, pickerName, pickerXp);
        }

        /// <summary>
        /// Every client shows the picker's name on the indicator. Only clients whose local player
        /// is not the picker spawn an XP indicator above the picker.
        /// </summary>
        protected virtual void HandleRpcHandleLastItemPicked(NetworkIdentity pickerIdentity, string pickerName, int pickerXp)
        {
            if (_replenishableFloatingIndicator != null)
            {
                _replenishableFloatingIndicator.HandleLastItemPicked(pickerName, (ItemIdentifier) _collectedItemId);
            }

            // If any of these references is missing, an error is logged and the XP indicator is
            // skipped; the name has already been shown.
            if (pickerIdentity == null || _floatingUIManager == null || _player == null ||
                _player.NetworkIdentity == null)
            {
                Debug.LogErrorFormat("Could not spawn last item picked XP indicator: PickerIdentity null {0}, FloatingUI null {1}, player null {2}", 
                    pickerIdentity == null, _floatingUIManager == null, _player == null);
                return;
            }

            if (_player.NetworkIdentity != pickerIdentity)
            {
                _floatingUIManager.SpawnXPIndicator(pickerIdentity.transform.position, pickerXp);
            }
        }

        protected override bool CheckStateForHarvesting()
        {
            return base.CheckStateForHarvesting();
        }

        protected override bool CheckForRequireMovement()
        {
            return base.CheckForRequireMovement();
        }

        [ClientRpc]
        private void RpcUpdateCollectableAmount(int amount)
        {
            UpdateCollectableAmount(amount);
        }

        /// <summary>
        /// Writes the count into state info and the animator. The indicator is updated only for a
        /// positive amount, and the floating UI is shown only on a non-server instance when the
        /// count is below 1. For example, 0 shows it on a pure client and hides it on a host.
        /// </summary>
        protected virtual void UpdateCollectableAmount(int amount)
        {
            if (_stateData != null)
            {
                _stateData.UpdateStateInfo(StateInfoIdentifier.REPLENISHABLE_RESOURCE_COUNT, amount);
            }
            AnimatorUtils.SetFloat(_animator, "CollectableCount", amount);

            if (_replenishableFloatingIndicator != null && amount > 0)
            {
                _replenishableFloatingIndicator.HandleItemAmountUpdated(amount, _maxAmountOfCollectables);
            }

            SetFloatingUIVisibility(!isServer && amount < 1);
        }

        #endregion

        /// <summary>
        /// Assigning through SetSyncVar with dirty bit 1024 marks the count for syncing; the getter
        /// reads the field directly.
        /// </summary>
        public int Network_currentAmountOfCollectables
        {
            get { return _currentAmountOfCollectables; }
            set { SetSyncVar(value, ref _currentAmountOfCollectables, 1024u); }
        }
    }
}

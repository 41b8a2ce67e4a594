/*
 * Runs a networked fishing spot on top of BaseMinigame, with server calls, TargetRpc and ClientRpc
 * methods and client-side handlers in one component. Three SyncVars (lure visibility, remaining
 * lure time and maximum lure duration) come from the server, and their hooks drive the spot's lure
 * animator and the lure duration bar. A bite sent through TargetFishHooked starts HandleFishFight
 * on the owning client, which shows a catch indicator and counts down the bite window. A click or
 * a timeout goes to _fishingActionHandler.EndFishing, and HandleCmdEndFishing turns the incoming
 * flags back into a catch type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;
#pragma warning disable 618

namespace DraroZo.Avatar
{
    /// <summary>
    /// Requiring FishHandler means the GetComponent fallback in SetupAsClient finds one, so
    /// _fishHandler.Init() does not run on null.
    /// </summary>
    [RequireComponent(typeof(FishHandler))]
    public class FishingMinigame : BaseMinigame, INetworkInteractable, IRequireServerOperation, IRequireInputInformation, IDragAndDropTarget, IInteractable
    {
        public string BobberPrefabPath;
        public int DefaultLureItemId;
        /// <summary>
        /// The hook also assigns the field, and SetupAsClient calls it by hand with the current
        /// value so the lure animator matches the state at setup.
        /// </summary>
        [SyncVar(hook = nameof(OnLureVisibilityChanged))]
        private bool _lureVisible;
        /// <summary>
        /// Each change goes through OnLureTimerUpdated, which passes this value and
        /// _lureMaxDuration to the lure duration bar.
        /// </summary>
        [SyncVar(hook = nameof(OnLureTimerUpdated))]
        private float _currentLureTimer;
        /// <summary>
        /// Its hook only stores the value, so the bar shows a new maximum on the next timer change
        /// or when a player enters.
        /// </summary>
        [SyncVar(hook = nameof(OnLureMaxDurationChanged))]
        private float _lureMaxDuration;
        
        [SerializeField]
        private FishHandler _fishHandler;
        [SerializeField]
        private Animator _fishingSpotLure;
        [SerializeField]
        private LureUIItem _lureFloatingUIPrefab;
        [SerializeField]
        private Transform _lureFloatingUIParent;

        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(FishingMinigame));

        [SerializeField]
        private float _globalFishBiteAverageTime = 10f;

        [SerializeField]
        private float _globalFishBiteVariation = 3f;

        [SerializeField]
        private float _randomDropChance = 0.005f; // 0.5% chance

        [SerializeField]
        private float _randomDropCheckInterval = 2f;

        [SerializeField]
        private int _maxAmountOfLures = 10;

        private Dictionary<int, int> _fishAmountByLureAmount = new Dictionary<int, int>();
        /// <summary>
        /// Maps a minimum number of active lures to a rarity level, read by _currentRarityLevel.
        /// Last takes the final key that is not above the lure count, so keys are listed in
        /// ascending order. Key 0 makes sure zero lures still match; without it Last would throw.
        /// </summary>
        private Dictionary<int, int> _rarityLevelByLureAmount = new Dictionary<int, int>()
        {
            { 0, 0 },
            { 1, 1 },
            { 2, 2 },
            { 4, 3 },
        };
        
        private ItemRarityTupleList _dropTable;

        private int _cumulativeRewardRarity;

        private FishingMinigameConfigData _minigameConfig;
		
        private LureUIItem _lureFloatingUI;

        private Coroutine _mainFishingLogic;
        private Coroutine _activeLureLogic;
        private Coroutine _activeFishBiteLogic;

        private ItemTuple DefaultBaitItem = new ItemTuple { Id = 355, Value = 1};

        public bool AllowChainedInteractions => true;

        public bool EndPreviousInteractionOnChainedInteractions => true;

        public bool RequireMovement => false;

        public int Priority => 65;

        /// <summary>
        /// Views the base _minigameStateData as FishingStateData; the "as" cast returns null when
        /// the state is of another type.
        /// </summary>
        protected FishingStateData _fishingStateData
        {
            get { return _minigameStateData as FishingStateData; }
            set { _minigameStateData = value; }
        }

        private int _currentRarityLevel
        {
            get
            {
                // Active lures are counted as entries in ActiveLureEndTimes. With 3 lures, keys 0,
                // 1 and 2 qualify and the last is 2, giving rarity 2. With 5 lures, key 4 gives
                // rarity 3.
                int key = _rarityLevelByLureAmount.Keys.Last(x => x <= _fishingStateData.ActiveLureEndTimes.Count);
                return _rarityLevelByLureAmount[key];
            }
        }
        /// <summary>
        /// The "as" cast yields null when the base UI is not a FishingMinigameUI, which is why most
        /// callers below check for null first.
        /// </summary>
        public FishingMinigameUI _fishingMinigameUI
        {
            get { return _minigameUI as FishingMinigameUI; }
        }

        private FishingMinigameSpot GetFishingMinigameSpot(int index)
        {
            return GetMinigameSpot(index) as FishingMinigameSpot;
        }
        private enum CatchTypeIdentifier
        {
            NONE = 0,
            FISH = 1,
            RANDOM_DROP = 2
        }

        protected override string _minigamePopupString => "FishingMinigameTutorialSeen";
        protected override void SetupAsServer()
        {
        }

        protected override void SetupAsClient(bool localClientReady)
        {
            base.SetupAsClient(localClientReady);
            
            // Runs the hooks with the current SyncVar values so the lure animator and the stored
            // maximum are right at setup, without waiting for the next change.
            OnLureVisibilityChanged(_lureVisible);
            OnLureMaxDurationChanged(_lureMaxDuration);

            // The floating lure UI is created only when both prefab and parent are assigned.
            // Otherwise _lureFloatingUI stays null, and later visibility calls pass null to
            // GameObjectUtils.
            if (_lureFloatingUIParent != null && _lureFloatingUIPrefab != null)
            {
                _lureFloatingUI = Instantiate(_lureFloatingUIPrefab, _lureFloatingUIParent.position, Quaternion.identity, _lureFloatingUIParent);
                _lureFloatingUI.Setup(this, _lureFloatingUIParent, false);
                // It starts hidden and is shown only through TargetSetLureFloatingUIVisibility.
                GameObjectUtils.SetGameObjectActive(_lureFloatingUI, false);
            }

            if (_fishHandler == null)
            {
                _fishHandler = GetComponent<FishHandler>();
            }
            
            _fishHandler.Init();
        }

        protected override void HandleTargetEnterMinigame(NetworkConnection connection, NetworkIdentity sender, int spot)
        {
            base.HandleTargetEnterMinigame(connection, sender, spot);

            // Binds the lure item UI to this minigame, then pushes the current timer.
            // OnLureTimerUpdated only updates an active UI, so the bar would otherwise stay blank
            // until the next sync.
            _fishingMinigameUI.SetupLureUIItem(this);
            OnLureTimerUpdated(_currentLureTimer);
            
            // The floating lure UI is hidden while this player is inside the minigame.
            GameObjectUtils.SetGameObjectActive(_lureFloatingUI, false);
        }

        protected override void HandleTargetExitMinigame(NetworkConnection connection, NetworkIdentity sender, int spot)
        {
            base.HandleTargetExitMinigame(connection, sender, spot);

            // Clears both fishing animator bools on the local player so the avatar leaves the
            // fishing poses. It is guarded because the spawner or player may be gone on exit.
            if (_playerSpawner != null && _playerSpawner.Player != null)
            {
                AnimatorUtils.SetBool(_playerSpawner.Player.Animator, "IsFightingFish", false);
                AnimatorUtils.SetBool(_playerSpawner.Player.Animator, "IsFishing", false);
            }
        }

        public override bool EnterMinigame(NetworkIdentity sender, int spotId)
        {
            return base.EnterMinigame(sender, spotId);
        }

        public void Interact(PermissionsType permissions, NetworkIdentity sender) 
        {
        }
        
        public void Interact(PermissionsType permissions)
        {
        }


        /// <summary>
        /// Function invoked from <see cref="IInteractable"/> when the interaction has ended.
        /// </summary>
        public void EndInteraction(NetworkIdentity sender)
        {
            // Runs on the server and uses the sender's connection, so sender must be a non-null
            // identity with a client connection. Only that client's floating lure UI is hidden.
            TargetSetLureFloatingUIVisibility(sender.connectionToClient, false);
        }
        
        /// <summary>
        /// Function invoked from <see cref="IInteractable"/> when the interaction has ended.
        /// </summary>
        public void EndInteraction()
        {
        }

        /// <summary>
        /// Returns the position of the interaction.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetInteractionPoint()
        {
            return transform.position;
        }

        /// <summary>
        /// Returns the position the hosting avatar will face when interacting.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetPanningPoint()
        {
            // Uses _cameraFocusTarget from the base class instead of this transform, so facing can
            // differ from the interaction point.
            return _cameraFocusTarget.position;
        }

        public void SetInputInformation(NetworkIdentity sender, InputInformationData data)
        {
        }
        
        [TargetRpc]
        private void TargetShowMaxLuresPopup(NetworkConnection connection)
        {
            if (_panelManager != null)
            {
                _panelManager.ShowPopup(PopupIdentifier.MAX_LURES);
            }
        }

        /// <summary>
        /// Delegates to the action handler with this minigame's identity and the player. It always
        /// returns true, whatever the handler does.
        /// </summary>
        public bool AddLure(NetworkIdentity player)
        {
            _fishingActionHandler.AddLure(_networkIdentity, player);

            return true;
        }

        /// <summary>
        /// Showing waits for the delay (1.5 seconds by default) before setting "Visible", while
        /// hiding in OnLureVisibilityChanged is immediate.
        /// </summary>
        public IEnumerator LureAnimationTriggerDelayed(float delay = 1.5f)
        {
            yield return new WaitForSeconds(delay);
            AnimatorUtils.SetBool(_fishingSpotLure, "Visible", true);
        }

        private IEnumerator MainFishingLoop()
        {
            yield break;
        }

        private IEnumerator StartLureLogic()
        {
            yield break;
        }

        private IEnumerator FishingLogic(FishingMinigameSpot spot)
        {
            yield break;
        }
        
        private IEnumerator RandomDropLogic(FishingMinigameSpot spot)
        {
            yield break;
        }

        private IEnumerator FishBites(FishingMinigameSpot spot, CatchTypeIdentifier catchType)
        {
            yield break;
        }

        private IEnumerator HandleFishFight(FishingMinigameSpot spot, float timeToBiteRef, Vector3 bobberWorldPosition,
            CatchTypeIdentifier catchType)
        {
            // Captured by the indicator callback below; the click sets it to true.
            bool playerCatchStatus = false;

            float timeToBite = timeToBiteRef;
            // The indicator gets the full bite window and the bobber's world position. Its
            // callback also hides the indicator, so a caught fish does not need a second hide
            // call.
            _fishingMinigameUI.SetCatchIndicatorActive(true, timeToBiteRef, () =>
            {
                playerCatchStatus = true;
                _fishingMinigameUI.SetCatchIndicatorActive(false, 0);
            }, bobberWorldPosition);

            // Counts down by frame time and yields until the end of each frame. For example, a 1.5
            // second window at 60 fps lasts about 90 frames. Once the flag is set, the next pass
            // ends fishing with the given catch type.
            while (timeToBite >= 0f)
            {
                if (!playerCatchStatus)
                {
                    timeToBite -= Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    EndFishing(catchType, spot, true);
                    yield break;
                }
            }

            // The window ran out without a click: the indicator is hidden and a miss is reported
            // as NONE.
            _fishingMinigameUI.SetCatchIndicatorActive(false, 0);
            EndFishing(CatchTypeIdentifier.NONE, spot, true);
        }

        private void EndFishing(CatchTypeIdentifier catchType, FishingMinigameSpot spot, bool playerIsFishing)
        {
            // Turns the catch type into two flags, caught (not NONE) and isNotFish (RANDOM_DROP).
            // FISH gives (true, false), RANDOM_DROP gives (true, true) and NONE gives (false,
            // false).
            _fishingActionHandler.EndFishing(_networkIdentity, catchType != CatchTypeIdentifier.NONE, spot, playerIsFishing, catchType == CatchTypeIdentifier.RANDOM_DROP);
        }

        protected override void OnMinigameSpotCleared(MinigameSpot spot)
        {

        }

        protected void PlayerLeftMinigame(FishingMinigameSpot spot)
        {

        }

        public void HandleCmdFishCaught(NetworkIdentity sender, int spot)
        {

        }

        /// <summary>
        /// Reverses EndFishing's flag mapping. Here spot must be a valid index into
        /// _minigamePlayerSpots, and the "as" cast gives null if that entry is not a
        /// FishingMinigameSpot.
        /// </summary>
        public void HandleCmdEndFishing(NetworkIdentity sender, bool fishCaught, int spot, bool playerIsFishing, bool isNotFish)
        {
            if (fishCaught)
            {
                EndFishing(isNotFish ? CatchTypeIdentifier.RANDOM_DROP : CatchTypeIdentifier.FISH, _minigamePlayerSpots[spot] as FishingMinigameSpot, playerIsFishing);
            }
            else
            {
                EndFishing(CatchTypeIdentifier.NONE, _minigamePlayerSpots[spot] as FishingMinigameSpot, playerIsFishing);                
            }
        }

        /// <summary>
        /// Plays on every client and needs an Animator on the bobber object, whose "Bite" trigger
        /// it fires.
        /// </summary>
        [ClientRpc]
        private void RpcFishHooked(NetworkIdentity sender, NetworkIdentity bobber)
        {
            AnimatorUtils.SetTrigger(bobber.GetComponent<Animator>(), "Bite");
        }

        [ClientRpc]
        private void RpcFishNibble(NetworkIdentity sender, NetworkIdentity bobber)
        {
            AnimatorUtils.SetTrigger(bobber.GetComponent<Animator>(), "Nibble");
        }
        
        /// <summary>
        /// Lure count and rarity level reach the UI only on clients where it is active and enabled;
        /// others ignore the call.
        /// </summary>
        [ClientRpc]
        private void RpcUpdateLureAmount(NetworkIdentity sender, int lureAmount, int rarityLevel)
        {
            if (_fishingMinigameUI != null && _fishingMinigameUI.isActiveAndEnabled)
            {
                _fishingMinigameUI.UpdateLureAmount(lureAmount, rarityLevel);
            }
        }

        /// <summary>
        /// Like the other TargetRpc methods below, it only delegates to its Handle method on the
        /// receiving client.
        /// </summary>
        [TargetRpc]
        private void  TargetSetLureFloatingUIVisibility(NetworkConnection connection, bool visible)
        {
            HandleTargetSetLureFloatingUIVisibility(connection, visible);
        }

        [TargetRpc]
        private void TargetFishHooked(NetworkConnection connection, int spot, float fishBiteTime,
            Vector3 bobberWorldPosition, bool isNotFish)
        {
            HandleTargetFishHooked(connection, fishBiteTime, spot, bobberWorldPosition, isNotFish);
        }

        [TargetRpc]
        private void TargetFishGotAway(NetworkConnection connection)
        {
            HandleTargetFishGotAway(connection);
        }

        [TargetRpc]
        private void TargetFishingResult(NetworkConnection connection, bool result, int itemId, int value, SerializableVector3 fishPosition)
        {
            HandleTargetFishingResult(connection, result, itemId, value, fishPosition);
        }
        
        [TargetRpc]
        private void TargetSetLureUIVisibility(NetworkConnection connection, bool isVisible)
        {
            HandleTargetSetLureUIVisibility(isVisible);
        }

        [TargetRpc]
        private void TargetShowNoFishesDialogue(NetworkConnection connection)
        {
            if (_fishingMinigameUI != null && _fishingMinigameUI.isActiveAndEnabled)
            {
                _fishingMinigameUI.ShowNoFishesDialogue();
            }
        }
        
        [TargetRpc]
        private void TargetShowNoBaitDialogue(NetworkConnection connection)
        {
            if (_fishingMinigameUI != null && _fishingMinigameUI.isActiveAndEnabled)
            {
                _fishingMinigameUI.ShowNoBaitDialogue();
            }
        }
        
        [TargetRpc]
        private void TargetUpdateBaitAmount(NetworkConnection connection, int amount)
        {
            if (_fishingMinigameUI != null && _fishingMinigameUI.isActiveAndEnabled)
            {
                _fishingMinigameUI.UpdateBaitAmount(amount);
            }
        }

        private void HandleTargetSetLureFloatingUIVisibility(NetworkConnection connection, bool visible)
        {
            GameObjectUtils.SetGameObjectActive(_lureFloatingUI, visible);
        }

        private void HandleTargetFishHooked(NetworkConnection connection, float fishBiteTime, int spot, SerializableVector3 bobberWorldPosition,
            bool isNotFish)
        {
            // Starts the bite countdown on this client only, and isNotFish picks RANDOM_DROP over
            // FISH as the catch type reported at the end.
            StartCoroutine(HandleFishFight(_minigamePlayerSpots[spot] as FishingMinigameSpot, fishBiteTime,(Vector3) bobberWorldPosition, isNotFish ?  CatchTypeIdentifier.RANDOM_DROP :  CatchTypeIdentifier.FISH));
        }

        private void HandleTargetFishGotAway(NetworkConnection connection)
        {
            // Unlike most UI calls here, this has no null or active check on _fishingMinigameUI.
            _fishingMinigameUI.SetCatchIndicatorActive(false, 0);
        }

        private void HandleTargetFishingResult(NetworkConnection connection, bool result, int itemId, int value, SerializableVector3 fishPosition)
        {
            if (result)
            {
                // On success it spawns only the collection indicator, built from the item id and
                // amount at the fish's position. ShowFishingResult is called only for a failure.
                ItemTuple itemTuple = new ItemTuple()
                {
                    Id = itemId,
                    Value = value
                };
                _floatingUIManager.SpawnItemCollectionIndicator(fishPosition, itemTuple);
            }
            else
            {
                _fishingMinigameUI.ShowFishingResult(result);
            }
        }
		
        private void HandleTargetSetLureUIVisibility(bool isVisible)
        {
            if (_fishingMinigameUI != null && _fishingMinigameUI.isActiveAndEnabled)
            {
                _fishingMinigameUI.SetLureUIActive(isVisible);
            }
        }

        private void OnLureVisibilityChanged(bool isVisible)
        {
            // Because the hook assigns the field itself, calling it by hand from SetupAsClient
            // keeps the field and the animator in step. Showing is delayed, but hiding is applied
            // at once.
            _lureVisible = isVisible;
            if (_lureVisible)
            {
                StartCoroutine(LureAnimationTriggerDelayed());
            }
            else
            {
                AnimatorUtils.SetBool(_fishingSpotLure, "Visible", _lureVisible);
            }
        }
        
        private void OnLureTimerUpdated(float timeRemaining)
        {
            // Stores the value first so the UI reads the new remaining time with the last known
            // maximum.
            _currentLureTimer = timeRemaining;
            if (_fishingMinigameUI != null && _fishingMinigameUI.isActiveAndEnabled)
            {
                _fishingMinigameUI.UpdateLureDuration(_currentLureTimer, _lureMaxDuration);
            }
        }

        private void OnLureMaxDurationChanged(float maxDuration)
        {
            // The bar is not refreshed here, so the new maximum appears with the next timer
            // update.
            _lureMaxDuration = maxDuration;
        }
    }
}

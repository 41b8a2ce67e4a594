/*
 * Ties a networked minigame to its player spots, a tagged scene MinigameUI, the camera and the
 * input mask. Every setup path registers each spot with this minigame and its list index, and the
 * server side also polls once per frame for the UI until it is found. A client enters through the
 * TargetEnterMinigame RPC into HandleTargetEnterMinigame, which shows the UI, sets camera focus
 * and input mask, shows the tutorial popups once per PlayerPrefs key and hooks the exit button.
 * Exiting hides the UI and resets camera and input. Subclasses override EnterMinigame, the Handle
 * methods and OnMinigameSpotCleared to add game rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Environment;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar {
    public class BaseMinigame : NetworkedAvatarMonoBehaviour {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BaseMinigame));
        [SerializeField] private string _identifier;
        /// <summary>
        /// Fallback for the tutorial key when no state data has been set.
        /// </summary>
        [SerializeField] private MinigameIdentifier MinigameIdentifier;
        [SerializeField] private string _animatorUIIdentifier;
        [SerializeField] private string _minigameUITag;
        /// <summary>
        /// Shown in list order, each one after the previous popup closes.
        /// </summary>
        [SerializeField] private List<PopupIdentifier> _minigameTutorialPopupList = new List<PopupIdentifier>();

        /// <summary>
        /// Filled by the server's GetMinigameUI coroutine, or looked up on demand in
        /// HandleTargetEnterMinigame.
        /// </summary>
        protected MinigameUI _minigameUI;

        /// <summary>
        /// When set, the camera will target this transform rather than pass the player's transform.
        /// </summary>
        [SerializeField] protected Transform _cameraFocusTarget = default;
        /// <summary>
        /// Sets the InputController's interaction mask when the player is in the minigame. Only used if _cameraFocusTarget has been set.
        /// </summary>
        [SerializeField] private InputController.InteractionMask _minigameCameraSettings = default;

        /// <summary>
        /// A spot's index in this list is the spot id given to SetCurrentMinigame and passed
        /// through ExitMinigame(int) and the RPCs.
        /// </summary>
        [SerializeField] protected List<MinigameSpot> _minigamePlayerSpots;
        protected BaseMinigameStateData _minigameStateData;

        protected Dictionary<NetworkIdentity, MinigameSpot> _playersInMinigameSpots = new Dictionary<NetworkIdentity, MinigameSpot>();

        public string Identifier { get {return _identifier;} }
        public NetworkIdentity NetworkIdentity { get { return _networkIdentity; } }
        /// <summary>
        /// Prefers the state data's identifier over the serialized one: an identifier X gives
        /// "MinigameTutorialXSeen". Logs an error and returns null when neither is available.
        /// </summary>
        protected virtual string _minigamePopupString { get {
                if(_minigameStateData != null) {
                    return $"MinigameTutorial{_minigameStateData.MinigameIdentifier.ToString()}Seen";
                }
                else if(MinigameIdentifier != MinigameIdentifier.NONE) {
                    return $"MinigameTutorial{MinigameIdentifier.ToString()}Seen";
                }

                _logger.ErrorFormat("MinigameStateData null at this time. MinigameIdentifier not found.");
                return null;
            } 
        }

        protected override void OnClientUpdate() { }
        protected override void OnServerUpdate() { }

        protected override void SetupAsClient(bool localClientReady) {
            SetupSpots();
        }
        protected override void SetupAsLocalClient() { 
            SetupSpots(); 
        }
        protected override void SetupAsServer()
        {
            SetupSpots();
            StartCoroutine(GetMinigameUI());
        }

        /// <summary>
        /// Once set, this identifier takes over the tutorial key from the serialized one.
        /// </summary>
        public virtual void SetGameStateData(BaseMinigameStateData stateData) {
            _minigameStateData = stateData;
        }

        protected virtual MinigameSpot GetMinigameSpot(int index) {
            // The List indexer throws for an index outside the spot list.
            return _minigamePlayerSpots[index];
        }

        private void SetupSpots() {
            for(int i = 0; i < _minigamePlayerSpots.Count; i++) {
                // A spot that refuses registration is logged with this minigame's identifier, and
                // the loop still registers the remaining spots.
                if(!_minigamePlayerSpots[i].SetCurrentMinigame(this, i)) {
                    _logger.ErrorFormat("Spot failure in {0}", _identifier);
                    continue;
                }
            }
        }

        /// <summary>
        /// Checks once per frame, at end of frame, and calls Init a single time after the UI is
        /// found.
        /// </summary>
        private IEnumerator GetMinigameUI() {
            while(_minigameUI == null)
            {
                _minigameUI = GameObjectUtils.GetComponentFromSceneObject<MinigameUI>(_minigameUITag);

                if(_minigameUI != null)
                    break;

                yield return new WaitForEndOfFrame();
            }
            
            _minigameUI.Init();
            yield return null;
        }

        protected virtual void OnMinigameSpotCleared(MinigameSpot spot) {
            // The handler detaches itself, so each subscription fires once. Overrides that
            // subscribe spots should call this base to detach.
            spot.MinigameSpotCleared -= OnMinigameSpotCleared;
        }

        /// <summary>
        /// CLIENT CALLED FUNCTION: Enter the minigame.
        /// </summary>
        public virtual bool EnterMinigame(NetworkIdentity sender, int spotId) {
            // The base accepts no player, so subclasses decide who may enter.
            return false;
        }

        //Frontend Method
        public void ExitMinigame(NetworkIdentity sender, int spot) {
            // Maps the spot index to its MinigameSpot and uses the same exit path.
            ExitMinigame(sender, _minigamePlayerSpots[spot]);
        }

        public virtual void ExitMinigame(NetworkIdentity sender, MinigameSpot spot) {
            _minigameUI.SetMinigameUIVisibility(false);
            
            // Focus returns to the player only when camera manager, spawner and player all exist.
            // The input mask is reset in every case.
            if(_cameraManager != null && _playerSpawner != null && _playerSpawner.Player != null)
                _cameraManager.SetFocusTarget(_playerSpawner.Player.transform);
            _inputController.SetInputMask(InteractionMaskIdentifier.DEFAULT);
        }

        protected virtual void HandleTargetEnterMinigame(NetworkConnection connection, NetworkIdentity sender, int spot) {
            //Setup once when entering minigame to eliminate as much overhead as possible.
            
            if(_minigameUI == null) {
                // Covers clients where the server coroutine never ran: the UI is found and
                // initialized synchronously before use.
                _minigameUI = GameObjectUtils.GetComponentFromSceneObject<MinigameUI>(_minigameUITag);
                _minigameUI.Init();
            }

            _minigameUI.SetMinigameUIVisibility(true);


            if(_minigamePlayerSpots.Count < 1) {
                SetupSpots();
            }

            // The custom mask only lasts when a focus target and camera manager exist, because the
            // else branch overwrites it with DEFAULT.
            _inputController.SetCustomInputMask(_minigameCameraSettings);
            _panelManager.ShowDefaultPanel(true, true);
            if(_cameraFocusTarget != null && _cameraManager != null) {
                _cameraManager.SetFocusTarget(_cameraFocusTarget);
            } else {
                if(_cameraManager != null && _playerSpawner != null && _playerSpawner.Player != null)
                    _cameraManager.SetFocusTarget(_playerSpawner.Player.transform);
                _inputController.SetInputMask(InteractionMaskIdentifier.DEFAULT);
            }

            // Runs only for a non-empty popup list whose stored flag is still 0. The flag is set
            // to 1 right after the chain starts, so closing it early still counts as seen.
            if(_minigameTutorialPopupList != null && _minigameTutorialPopupList.Count > 0 && PlayerPrefs.GetInt(_minigamePopupString, 0) == 0) {
                if(_minigameStateData != null || MinigameIdentifier != MinigameIdentifier.NONE) {
                    ShowTutorial();
                    PlayerPrefs.SetInt(_minigamePopupString, 1);
                }
            }  

            // The button first sends the exit through the action handler, then undoes UI, camera
            // and input locally for the same spot.
            _minigameUI.ExitButton.AddAction(() => {
                _minigameActionHandler.ExitMinigame(_networkIdentity, sender, spot);
                ExitMinigame(sender, _minigamePlayerSpots[spot]);
            });
        }

        /// <summary>
        /// Walks the list by recursion through close callbacks: with two popups, 0 shows and then 1
        /// shows, and index 2 stops the chain.
        /// </summary>
        private void ShowTutorial(int popup = 0) {
            if(popup < _minigameTutorialPopupList.Count) {
                _panelManager.ShowPopup(_minigameTutorialPopupList[popup], () => {
                        ShowTutorial(popup + 1);
                    });
            }
        }
        /// <summary>
        /// Runs on the client that owns the given connection and delegates to the overridable
        /// handler.
        /// </summary>
        [TargetRpc]
        private void TargetEnterMinigame(NetworkConnection connection, NetworkIdentity sender, int spot) {
            HandleTargetEnterMinigame(connection, sender, spot);
        }

        protected virtual void HandleTargetExitMinigame(NetworkConnection connection, NetworkIdentity sender, int spot) {
            ExitMinigame(sender, _minigamePlayerSpots[spot]);
        }

        /// <summary>
        /// Runs on the targeted client and leaves through the overridable handler, so subclasses
        /// can add exit steps.
        /// </summary>
        [TargetRpc]
        private void TargetExitMinigame(NetworkConnection connection, NetworkIdentity sender, int spot) {
            HandleTargetExitMinigame(connection, sender, spot);
        }
    }
}

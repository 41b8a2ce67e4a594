/*
 * Turns each frame's touches, or mouse buttons emulating touches, into player movement,
 * interactions, camera pan and zoom, and drag-and-drop. Update reads the inputs, raycasts the
 * first one against the UI and the world, and stores the results in _frameUIHits and
 * _frameWorldHit, which the helper methods then read. It then runs a controller state machine
 * (NONE, WORLD_INPUT, UI_INPUT, ZOOM_INPUT, DRAG_AND_DROP_INPUT) whose entry actions drive a
 * nested drag-and-drop state (NONE, HOLDING, DRAGGING, INVALID_DRAG) held in one DragAndDropInput
 * object that is passed to drag-and-droppables. What a world tap or drag does depends on the world
 * input mode of the active interaction mask, which also sets the raycast layers, the camera
 * culling and the camera properties. The player reference comes from PlayerSpawner events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AI;

using System.Collections.Generic;
using System;

using DraroZo.Avatar.UI;
using DraroZo.Avatar.CodeHooks;

using DraroZo.Avatar.Utils;
using DraroZo.Avatar.Audio;

using DraroZo.Avatar;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Derives from AvatarMonoBehaviour, which supplies _cameraManager, _panelManager,
    /// _buildingUIManager, _levelInstanceService and _playerSpawner.
    /// </summary>
    public class InputController : AvatarMonoBehaviour {
        /// <summary>
        /// Receives the world raycast hit of the tap frame and the world input mode active at that
        /// moment.
        /// </summary>
        public delegate void WorldInputEventHandler(RaycastHit hit, WorldInputModeIdentifier inputMode);
        /// <summary>
        /// Static, so one subscription hears taps from any instance; raised at the end of
        /// HandleWorldTapInput, after the mode-specific handling, even when the ray hit nothing.
        /// </summary>
        public static event WorldInputEventHandler WorldTapped;

        [System.Serializable]
        public class InteractionMask {
            public InteractionMaskIdentifier Id;
            public WorldInputModeIdentifier WorldInputMode;
            public CameraPropertiesTuple CameraProperties;
            public LayerMask InputLayers;
            public LayerMask VisibleLayers;
            public LayerMask TransparentLayers;
        }

        private const int MAX_MOUSE_EMULATED_FINGERS = 3;

        /// <summary>
        /// Length of both the per-frame world raycast and the RaycastAll used to pick an
        /// interactable.
        /// </summary>
        private const float WORLD_RAYCAST_MAX_RANGE = 100.0f;

        public DragAndDropInput DragAndDropInputState {
            get {
                return _dragAndDropInputState;
            }
        }

        /// <summary>
        /// Looked up in Awake through the "MainCanvas" tag and left null when no such object
        /// exists; used to convert screen-space deltas to canvas space for the pinch and drag
        /// distance checks.
        /// </summary>
        public CanvasScaler MainCanvasScaler { get; private set; }

        /// <summary>
        /// Passed to GetInputs as forceMobile, so touches are read even when not running on a
        /// mobile platform.
        /// </summary>
        [SerializeField]
        private bool _useRemote;

        /// <summary>
        /// Both are set by OnPlayerChanged; the agent keeps its old value when the new player is
        /// null.
        /// </summary>
        private IPlayer _player;
        private NavMeshAgent _playerNavMeshAgent;

        [Header("Movement")]
        [SerializeField]
        private GameObject _moveOrderIndicatorPrefab;

        /// <summary>
        /// Distance added to the agent's stopping distance before hiding the indicator; see
        /// UpdateMoveOrderIndicator.
        /// </summary>
        [SerializeField]
        private float _moveOrderIndicatorDistanceThreshold;

        [Header("Camera Panning")]
        [SerializeField]
        private float _dragAndDropPanSpeed = 20.0f;

        /// <summary>
        /// Passed to the camera's edge scroll, which runs only while dragging under the
        /// OBJECT_PLACEMENT mask.
        /// </summary>
        [SerializeField]
        private float _dragAndDropPanScreenPercentageThreshold = 0.6f;

        /// <summary>
        /// Length of the window after a press in which a release still counts as a tap; the timer
        /// starts on entering WORLD_INPUT.
        /// </summary>
        [SerializeField]
        private float _worldTapInputDurationThreshold = 0.1f;
        private float _worldTapInputThresholdTimer;

        [Header("Camera Zoom")]
        [SerializeField]
        private float _editorSensitivity = 10;

        /// <summary>
        /// Copied into _zoomAccidentalMovementPreventionTimer on each world press; if a second
        /// finger starts a zoom before it runs out, player movement is stopped.
        /// </summary>
        [SerializeField]
        private float _accidentalMovementPreventionThreshold = 0.1f;

        /// <summary>
        /// Mask that a request for InteractionMaskIdentifier.DEFAULT resolves to; changed through
        /// SetDefaultInputMask.
        /// </summary>
        private InteractionMaskIdentifier _defaultInteractionMask = InteractionMaskIdentifier.CHARACTER_FOCUS;

        [SerializeField]
        private InteractionMask[] _interactionMasks;
        /// <summary>
        /// Built in Awake from _interactionMasks; when two entries share an Id, the error is logged
        /// and the first entry is kept.
        /// </summary>
        private Dictionary<InteractionMaskIdentifier, InteractionMask> _interactionMaskLookup;

        /// <summary>
        /// Layer filter for every world raycast, taken from the active mask's InputLayers.
        /// </summary>
        private LayerMask _inputMask;
        private InteractionMaskIdentifier _currentInteractionMask;

        /// <summary>
        /// When unassigned, mask changes leave the culling masks of both cameras untouched.
        /// </summary>
        [SerializeField]
        private Camera _transparentOverlayCamera;

        private InputControllerStateIdentifier _inputControllerState;
        private WorldInputModeIdentifier _worldInputMode;

        /// <summary>
        /// The pinch distance of the previous zoom frame; the flag below makes the first two-finger
        /// frame only record it, so the zoom doesn't jump by the whole distance.
        /// </summary>
        private float _zoomLastInputDistance;
        private bool _zoomInterruptedInput;

        [Header("Drag and Drop")]
        [SerializeField]
        private float _dragAndDropInputDistanceThreshold = 50f;

        /// <summary>
        /// Holding longer than this starts a drag even without movement; a drag-and-droppable whose
        /// DragInputHoldTime is 0 or more replaces it.
        /// </summary>
        [SerializeField]
        private float _dragAndDropTimeThreshold = 0.2f;

        /// <summary>
        /// Largest angle, in degrees, between the drag direction and the object's
        /// DragInputDirectionality that still counts as a valid drag.
        /// </summary>
        [SerializeField]
        private float _dragAndDropDirectionalityAngleThreshold = 20.0f;

        /// <summary>
        /// Set on each entry to WORLD_INPUT and cleared after the first interaction, so a press
        /// triggers at most one interaction.
        /// </summary>
        private bool _allowWorldInteraction;
        /// <summary>
        /// Picked when the press begins in NONE, not at release, so the tap interacts with what was
        /// under the finger when it went down.
        /// </summary>
        private IInteractable _interactInputTarget;
        private IInteractable _cachedInteractInputTarget;

        private InputTargetTypeIdentifier _currentInputTarget;

        [Header("Interaction")]
        [SerializeField]
        private float _interactionPriorityDistanceThreshold = 4f;

        /// <summary>
        /// Interactables with a priority above this are always compared by priority, however far
        /// they are.
        /// </summary>
        [SerializeField]
        private float _maxInteractionPriority = 10f;

        /// <summary>
        /// The target of the last interaction, used to decide whether a new one chains onto it or
        /// replaces it.
        /// </summary>
        private IInteractable _currentInteractionTarget;
        private IDragAndDroppable _currentDragAndDroppable;
        /// <summary>
        /// World input counts as blocked while this set has any member; being a set, a behaviour
        /// that blocks twice is removed by one unblock.
        /// </summary>
        private HashSet<Behaviour> _worldInputBlockingBehaviours;
        private List<InputTuple> _currentFrameInputs;
        /// <summary>
        /// Last frame's inputs, used as the start point of a world pan.
        /// </summary>
        private List<InputTuple> _lastFrameInputs;
        private DragAndDropInput _dragAndDropInputState = new DragAndDropInput();

        /// <summary>
        /// Radius passed to the camera's view-center test; the camera pans toward an interactable
        /// only when its panning point lies outside it.
        /// </summary>
        [SerializeField]
        private float _minInteractableDistanceForPanning = 0.85f;

        public InteractionMaskIdentifier CurrentInteractionMask {
            get {
                return _currentInteractionMask;
            }
        }

        public InputControllerStateIdentifier InputControllerState {
            get {
                return _inputControllerState;
            }
        }

        public IDragAndDroppable CurrentDragAndDroppable {
            get {
                return _currentDragAndDroppable;
            }
        }

        /// <summary>
        /// Refreshed only on frames that have input; Update returns before raycasting when there is
        /// none, so these keep the values from the last frame with input.
        /// </summary>
        private List<RaycastResult> _frameUIHits;
        private RaycastHit _frameWorldHit;

        /// <summary>
        /// Counts down only while in WORLD_INPUT; read when entering ZOOM_INPUT.
        /// </summary>
        private float _zoomAccidentalMovementPreventionTimer;

        /// <summary>
        /// Created once in Awake when a prefab is set; moved and toggled by
        /// UpdateMoveOrderIndicator.
        /// </summary>
        private GameObject _moveOrderIndicator;
        private Animator _moveOrderIndicatorAnimator;

        public bool IsWorldInputBlocked {
            get {
                return _worldInputBlockingBehaviours != null && _worldInputBlockingBehaviours.Count > 0;
            }
        }

        /// <summary>
        /// _interactionMasks must be assigned, since its Length is read. The lookup has to be built
        /// before SetInputMask, which returns without applying anything when the lookup or
        /// _cameraManager is missing.
        /// </summary>
        private void Awake() {
            _worldInputBlockingBehaviours = new HashSet<Behaviour>();

            _interactionMaskLookup = new Dictionary<InteractionMaskIdentifier, InteractionMask>(_interactionMasks.Length);
            for(int i = 0; i < _interactionMasks.Length; i++) {
                if(_interactionMaskLookup.ContainsKey(_interactionMasks[i].Id)) {
                    Debug.LogErrorFormat("Duplicate interaction mask defined in InputController with ID: {0}", _interactionMasks[i].Id);
                    continue;
                }

                _interactionMaskLookup.Add(_interactionMasks[i].Id, _interactionMasks[i]);
            }
            SetInputMask(InteractionMaskIdentifier.DEFAULT);

            // Without a tagged canvas MainCanvasScaler stays null, and the canvas-space
            // conversions receive null.
            GameObject canvas = GameObject.FindGameObjectWithTag("MainCanvas");
            if (canvas != null) {
                MainCanvasScaler = canvas.GetComponent<CanvasScaler>();
            }

            if(_moveOrderIndicatorPrefab != null) {
                // Spawned at this controller's position; it is placed at the agent's destination
                // each frame afterwards.
                _moveOrderIndicator = Instantiate(_moveOrderIndicatorPrefab, transform.position, Quaternion.identity);
                _moveOrderIndicatorAnimator = _moveOrderIndicator.GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Player listeners are registered here rather than in Awake; the input lists are created
        /// before the first Update runs.
        /// </summary>
        private void Start() {
            RegisterEventListeners();

            _currentFrameInputs = new List<InputTuple>();
            _lastFrameInputs = new List<InputTuple>();
        }

        /// <summary>
        /// The events are static, so without this they would keep calling into the destroyed
        /// component.
        /// </summary>
        private void OnDestroy() {
            UnregisterEventListeners();
        }

        public void BlockWorldInput(Behaviour blockingBehaviour) {
            _worldInputBlockingBehaviours.Add(blockingBehaviour);
        }

        public void UnblockWorldInput(Behaviour blockingBehaviour) {
            _worldInputBlockingBehaviours.Remove(blockingBehaviour);
        }

        /// <summary>
        /// Updates the input every frame; Handles the various states the Input Controller can be in.
        /// </summary>
        private void Update() {
            // Kept so HandleWorldDragInput can pan from last frame's first input to this frame's.
            _lastFrameInputs = new List<InputTuple>(_currentFrameInputs);
            _currentFrameInputs = GetInputs(_useRemote);

            // Runs before the blocking and no-input checks, so the scroll wheel zooms even while
            // world input is blocked.
            HandleEditorZoom();

            UpdateMoveOrderIndicator();

            // The first Escape opens the CLOSE_APP popup and a second one while that popup is
            // shown quits; without a panel manager Escape quits at once.
            if(Input.GetKeyDown(KeyCode.Escape)) {
                if(_panelManager != null && _panelManager.CurrentPopupId != PopupIdentifier.CLOSE_APP) {
                    _panelManager.ShowPopup(PopupIdentifier.CLOSE_APP);
                } else {
                    Application.Quit();
                }
            }

            // Switching to NONE also resets the drag state, which ends a running drag on the
            // current drag-and-droppable. A release frame still lists the input with phase Ended,
            // so this reset happens one frame after the release.
            if (_currentFrameInputs.Count == 0 || IsWorldInputBlocked) {
                SetInputControllerState(InputControllerStateIdentifier.NONE);
                return;
            }

            // Only the first input is raycast, so every later step of this frame sees the hits
            // under that input.
            UpdateFrameRaycastHits(_currentFrameInputs[0]);

            // Use UI hit as a check for zoom, as dragging near UI elements before zooming leads to mode switching after the drag and drop threshold has been reached
            if (_currentFrameInputs.Count >= 2 && _dragAndDropInputState.State != DragAndDropInputStateIdentifier.DRAGGING) {
                // UI objects have a higher z value than the world
                if(_frameUIHits.Count == 0 || GetUIElementsAtPosition(_currentFrameInputs[1].Position).Count == 0) {
                    // Zoom starts unless both fingers are over UI: first finger on a button and
                    // second on the world gives ZOOM_INPUT, both on buttons does not.
                    SetInputControllerState(InputControllerStateIdentifier.ZOOM_INPUT);
                }
            }

            // Set before the switch so the drag-distance check in this frame uses the current
            // position.
            _dragAndDropInputState.CurrentPosition = _currentFrameInputs[0].Position;

            switch(_inputControllerState) {
                case InputControllerStateIdentifier.NONE:
                    // Cannot initiate world input or Zoom UI input with more than one finger touching
                    if(_currentFrameInputs.Count == 1) {
                        // Check if world input - world input is only initiated if UI is not being touched
                        if(_frameUIHits.Count == 0) {
                            // The interactable is chosen once at the start of the press and used
                            // when the tap is handled.
                            _interactInputTarget = GetInteractableAtPosition(_currentFrameInputs[0].Position);
                            SetInputControllerState(InputControllerStateIdentifier.WORLD_INPUT);
                        } else {
                            SetInputControllerState(InputControllerStateIdentifier.UI_INPUT);
                        }
                    }
                    break;
                case InputControllerStateIdentifier.WORLD_INPUT:
                    if(_panelManager != null) {
                        _panelManager.ClosePopup(PopupIdentifier.SOCIAL_INTERACTION);
                    }

                    // Captured before the update so HandleWorldDragInput can tell whether the drag
                    // became invalid during this frame.
                    DragAndDropInputStateIdentifier previousDragState = _dragAndDropInputState.State;
                    // This can switch the state to DRAG_AND_DROP_INPUT; the rest of this case
                    // still runs for the current frame.
                    UpdateInputStateBasedOnDragAndDrop();

                    // Brief minor movement after zooming would prevent most accidental movements, as zooming with two finger pinch would happen before one finger performed a zoom, causing a quick accidental movement
                    _zoomAccidentalMovementPreventionTimer -= Time.deltaTime;

                    // A HOLDING press reaches this block only on release; an INVALID_DRAG press
                    // reaches it on every frame.
                    if(_currentFrameInputs[0].InputPhase == TouchPhase.Ended || _dragAndDropInputState.State == DragAndDropInputStateIdentifier.INVALID_DRAG) {
                        if(_frameUIHits.Count == 0) {
                            // The timer only counts down on INVALID_DRAG frames that are not the
                            // release, so a release inside the window is a tap and a later one
                            // falls through to the drag handling.
                            if(_lastFrameInputs.Count > 0 && _worldTapInputThresholdTimer > 0) {
                                if(_currentFrameInputs[0].InputPhase == TouchPhase.Ended) {
                                    // Returns so a tap does not also run the drag handling below.
                                    HandleWorldTapInput();
                                    return;
                                }
                                _worldTapInputThresholdTimer -= Time.deltaTime;
                            }

                            // Last drag and drop input to check if the input was released inside the world view
                            HandleWorldDragInput(previousDragState);
                        }
                    }
                    break;
                case InputControllerStateIdentifier.UI_INPUT:
                    // A press on UI only tracks drag-and-drop, so holding or dragging a
                    // drag-and-droppable UI element can still move to DRAG_AND_DROP_INPUT.
                    UpdateInputStateBasedOnDragAndDrop();
                    break;
                case InputControllerStateIdentifier.ZOOM_INPUT:
                    // UI zoom requires two simultaneous inputs, if at any point that is no longer the case, end zoom gesture
                    if(_currentFrameInputs.Count > 1) {
                        // Zoom using inputs 0 and 1 in the current Frame Inputs index
                        Vector3 frameDistance = _currentFrameInputs[0].Position - _currentFrameInputs[1].Position;
                        // Converted to canvas space with the main canvas scaler before the length
                        // is taken.
                        frameDistance = CoordUtils.ScreenToCanvasSpace(MainCanvasScaler, frameDistance);
                        float frameMagnitude = frameDistance.magnitude;

                        if(_zoomInterruptedInput) {
                            _zoomLastInputDistance = frameMagnitude;
                            _zoomInterruptedInput = false;
                            break;
                        }

                        // For example, fingers moving from 300 to 200 units apart give zoomChange
                        // 100, which is scaled by the frame time before it reaches the camera.
                        float zoomChange = _zoomLastInputDistance - frameMagnitude;
                        _zoomLastInputDistance = frameMagnitude;

                        _cameraManager.HandleZoomInput(zoomChange * Time.deltaTime);
                    } else {
                        // The state stays ZOOM_INPUT with one finger and does nothing; when a
                        // second finger returns, its first frame only records the distance.
                        _zoomInterruptedInput = true;
                    }
                    break;
                case InputControllerStateIdentifier.DRAG_AND_DROP_INPUT:
                    // The pointer counts as over the world only when no UI was hit and the world
                    // ray hit a collider.
                    _dragAndDropInputState.IsOverWorldView = _frameUIHits.Count == 0 && _frameWorldHit.transform != null;
                    _dragAndDropInputState.LastWorldHit = _frameWorldHit;
                    // Looks in the world when no UI is hit, otherwise through the UI hits.
                    _dragAndDropInputState.CurrentTarget = GetObjectUnderPointer<IDragAndDropTarget>();

                    if(_dragAndDropInputState.IsOverWorldView && _player != null) {
                        _player.HandleLookTowards(_frameWorldHit.point);
                    }

                    // Edge scrolling runs only under the OBJECT_PLACEMENT mask while the pointer
                    // is off the UI.
                    if(_cameraManager != null && _currentInteractionMask == InteractionMaskIdentifier.OBJECT_PLACEMENT && _frameUIHits.Count == 0) {
                        _cameraManager.ScrollCameraTowardsScreenEdgePoint(_dragAndDropInputState.CurrentPosition, _dragAndDropPanSpeed, _dragAndDropPanScreenPercentageThreshold);
                    }

                    if(_currentDragAndDroppable != null) {
                        _currentDragAndDroppable.UpdateDragAndDrop(_dragAndDropInputState);
                    }
                    break;
                default:
                    Debug.LogError("Invalid Input Controller State: " + _inputControllerState);
                    break;
            }
        }

        /// <summary>
        /// Pans the camera in the control modes, and in CHARACTER_CONTROL sends the player to the
        /// world hit on every call, so the destination follows the finger while it is held.
        /// MINIGAME_CONTROL does nothing here.
        /// </summary>
        private void HandleWorldDragInput(DragAndDropInputStateIdentifier previousDragState) {
            switch (_worldInputMode) {
                case WorldInputModeIdentifier.OBJECT_CONTROL:
                case WorldInputModeIdentifier.CAMERA_CONTROL:
                    _cameraManager.HandlePanInput(_lastFrameInputs[0].Position, _currentFrameInputs[0].Position);
                    break;
                case WorldInputModeIdentifier.CHARACTER_CONTROL:
                    // Only show move order indicator effect when the drag is valid, as it shouldn't begin if started from the UI
                    if(previousDragState != DragAndDropInputStateIdentifier.INVALID_DRAG) {
                        // Fires only on the frame the hold turned invalid; when the drag was
                        // already invalid on entry, the trigger was fired by
                        // SetInputControllerState.
                        AnimatorUtils.SetTrigger(_moveOrderIndicatorAnimator, "BeginEffect");
                    }
                    if (_player != null) {
                        _cameraManager.SetFocusTarget(_player.transform);
                    }
                    HandleMovement(_frameWorldHit);
                    break;
            }
        }

        /// <summary>
        /// Called on the release frame of a press that ended inside the tap window.
        /// </summary>
        private void HandleWorldTapInput() {
            switch(_worldInputMode) {
                case WorldInputModeIdentifier.CHARACTER_CONTROL:
                case WorldInputModeIdentifier.CAMERA_CONTROL:
                    // && binds tighter than ||: the player moves when there is no target, or when
                    // the target needs no movement and isn't the player itself.
                    if(_interactInputTarget == null || !_interactInputTarget.RequireMovement && _interactInputTarget != (IInteractable)_player) {
                        HandleMovement(_frameWorldHit);
                        if (_player != null && _worldInputMode == WorldInputModeIdentifier.CHARACTER_CONTROL) {
                            _cameraManager.SetFocusTarget(_player.transform);
                        }
                    }
                    // Runs even when the target is null, which stops the previous interaction and
                    // shows the default panel.
                    if (_allowWorldInteraction) {                        
                        HandleInteraction(_interactInputTarget);
                        _allowWorldInteraction = false;
                    }
                    break;
                case WorldInputModeIdentifier.OBJECT_CONTROL:
                    // Pans toward the world hit point of this frame.
                    _cameraManager.PanCameraTowardsPoint(_frameWorldHit.point, 1f, true);
                    break;
                case WorldInputModeIdentifier.MINIGAME_CONTROL:
                    if(_allowWorldInteraction) {
                        // In minigame mode the world point of the tap goes to the interaction, and
                        // no movement is issued.
                        InputInformationData data = new InputInformationData();
                        data.InputPosition = _frameWorldHit.point;

                        HandleInteraction(_interactInputTarget, data);
                        _allowWorldInteraction = false;
                    }
                    break;
            }

            if(WorldTapped != null) {
                WorldTapped(_frameWorldHit, _worldInputMode);
            }
        }
            
        /// <summary>
        /// Runs entry actions only on a real change of state; the new state is stored after them,
        /// so those actions still see the old state.
        /// </summary>
        private void SetInputControllerState(InputControllerStateIdentifier newState) {
            // No change in state
            if(newState == _inputControllerState) {
                return;
            }

            switch(newState) {
                case InputControllerStateIdentifier.NONE:
                    SetDragAndDropState(DragAndDropInputStateIdentifier.NONE);
                    break;
                case InputControllerStateIdentifier.WORLD_INPUT:
                    // Each new world press allows one interaction and restarts the tap and
                    // zoom-prevention timers.
                    _allowWorldInteraction = true;
                    _worldTapInputThresholdTimer = _worldTapInputDurationThreshold;
                    _zoomAccidentalMovementPreventionTimer = _accidentalMovementPreventionThreshold;

                    SetDragAndDropState(DragAndDropInputStateIdentifier.HOLDING);

                    // If the current drag and drop state is forced as invalid, then the player movement command indicator should begin - has to be here to handle the case where the wasSlow flag is false 
                    if(_dragAndDropInputState.State == DragAndDropInputStateIdentifier.INVALID_DRAG) {
                        AnimatorUtils.SetTrigger(_moveOrderIndicatorAnimator, "BeginEffect");
                    }
                    break;
                case InputControllerStateIdentifier.UI_INPUT:
                    SetDragAndDropState(DragAndDropInputStateIdentifier.HOLDING);
                    break;
                case InputControllerStateIdentifier.ZOOM_INPUT:
                    // A second finger arriving within _accidentalMovementPreventionThreshold
                    // seconds of the press cancels any movement the first finger started.
                    if(_zoomAccidentalMovementPreventionTimer > 0) {
                        if(_player != null) {
                            _player.StopMovement();
                        }
                    }
                    // Marks the gesture as an invalid drag so it can't turn into a drag-and-drop
                    // while zooming.
                    SetDragAndDropState(DragAndDropInputStateIdentifier.INVALID_DRAG);
                    _zoomInterruptedInput = true;
                    break;
                case InputControllerStateIdentifier.DRAG_AND_DROP_INPUT:
                    // The player stops as soon as a drag-and-drop begins.
                    if(_player != null) {
                        _player.StopMovement();
                    }
                    SetDragAndDropState(DragAndDropInputStateIdentifier.DRAGGING);
                    break;
                default:
                    Debug.LogError("Invalid InputControllerState: " + newState);
                    break;
            }

            _inputControllerState = newState;
        }

        /// <summary>
        /// DRAGGING goes through the controller state so its entry action stops the player before
        /// SetDragAndDropState(DRAGGING) starts the drag.
        /// </summary>
        private void UpdateInputStateBasedOnDragAndDrop() {
            DragAndDropInputStateIdentifier newState = CheckDragAndDropState();
            if(newState == DragAndDropInputStateIdentifier.DRAGGING) {
                SetInputControllerState(InputControllerStateIdentifier.DRAG_AND_DROP_INPUT);
            } else {
                SetDragAndDropState(newState);
            }
        }

        /// <summary>
        /// Only HOLDING is judged; DRAGGING and INVALID_DRAG are returned unchanged until something
        /// resets the state. In HOLDING _currentDragAndDroppable is never null, because
        /// SetDragAndDropState turns a null target into INVALID_DRAG.
        /// </summary>
        private DragAndDropInputStateIdentifier CheckDragAndDropState() {
            if(_dragAndDropInputState.State != DragAndDropInputStateIdentifier.HOLDING) {
                return _dragAndDropInputState.State;
            }

            float dragAndDropTimeThreshold = _dragAndDropTimeThreshold;
            if(_currentDragAndDroppable != null && _currentDragAndDroppable.DragInputHoldTime >= 0) {
                dragAndDropTimeThreshold = _currentDragAndDroppable.DragInputHoldTime;
            }

            // If holding
            if(Time.time - _dragAndDropInputState.LastStateStartTime > dragAndDropTimeThreshold) {
                return DragAndDropInputStateIdentifier.DRAGGING;
            }

            // If dragging
            Vector2 dragAndDropDelta = CoordUtils.ScreenToCanvasSpace(MainCanvasScaler, _dragAndDropInputState.StartPosition - _dragAndDropInputState.CurrentPosition);
            if(dragAndDropDelta.sqrMagnitude > _dragAndDropInputDistanceThreshold * _dragAndDropInputDistanceThreshold) {
                // A zero DragInputDirectionality turns any movement past the threshold into an
                // invalid drag. With a directionality of (0,1), a drag along (0.3,1) is about
                // 16.7° off and valid, while (1,1) is 45° off and invalid.
                if(Mathf.Approximately(_currentDragAndDroppable.DragInputDirectionality.sqrMagnitude, 0) || Vector2.Angle(_dragAndDropInputState.Direction, _currentDragAndDroppable.DragInputDirectionality) > _dragAndDropDirectionalityAngleThreshold) {
                    return DragAndDropInputStateIdentifier.INVALID_DRAG;
                }

                return DragAndDropInputStateIdentifier.DRAGGING;
            }

            // No state difference, return current state
            return DragAndDropInputStateIdentifier.HOLDING;
        }

        /// <summary>
        /// Applies the entry action of the new drag state and stamps LastStateStartTime on every
        /// real change, which starts the hold timer of CheckDragAndDropState. Setting the state it
        /// already has does nothing.
        /// </summary>
        private void SetDragAndDropState(DragAndDropInputStateIdentifier newState) {
            if(_dragAndDropInputState.State == newState) {
                return;
            }

            switch (newState) {
                case DragAndDropInputStateIdentifier.NONE:
                    // Only a drag that actually began receives EndDragAndDrop; a HOLDING target is
                    // simply dropped.
                    if(_dragAndDropInputState.State == DragAndDropInputStateIdentifier.DRAGGING) {
                        _currentDragAndDroppable.EndDragAndDrop(_dragAndDropInputState);
                    }
                    _currentDragAndDroppable = null;
                    break;
                case DragAndDropInputStateIdentifier.HOLDING:
                    // Requires at least one input this frame, since it reads the first one.
                    _dragAndDropInputState.StartPosition = _currentFrameInputs[0].Position;
                    _currentDragAndDroppable = GetObjectUnderPointer<IDragAndDroppable>();
                    if(_currentDragAndDroppable == null || _currentDragAndDroppable.BlockDragAndDrop) {
                        newState = DragAndDropInputStateIdentifier.INVALID_DRAG;
                    } else if(_currentDragAndDroppable.DragAndDropAnimator.AnimatorHasParameter("OnDragAndDropInit")) {
                        _currentDragAndDroppable.DragAndDropAnimator.SetTrigger("OnDragAndDropInit");
                    }                    
                    break;
                case DragAndDropInputStateIdentifier.DRAGGING:
                    if(_buildingUIManager != null) {
                        _buildingUIManager.CloseCurrentPopup();
                    }
                    _currentDragAndDroppable.BeginDragAndDrop(_dragAndDropInputState);
                    break;
                case DragAndDropInputStateIdentifier.INVALID_DRAG:
                    break;
                default:
                    Debug.LogError("Invalid Drag and Drop state: " + newState);
                    break;
            }

            _dragAndDropInputState.State = newState;
            _dragAndDropInputState.LastStateStartTime = Time.time;
        }

        /// <summary>
        /// Ends the gesture controllers previous drag and drop session, and begins a new one.
        /// Shifts the targetted drag and dropped object to the new valid one without need to release input - will trigger a drag and drop begin event on the new object.
        /// If there is no new obejct for drag and drop, will change the interface to respond to a released drag and drop (similar to releasing the input)
        /// </summary>
        public void TransferDragAndDropStateTo(IDragAndDroppable newDragAndDroppableObject) {
            if (newDragAndDroppableObject == null) {
                if(_currentDragAndDroppable != null) {
                    _currentDragAndDroppable.EndDragAndDrop(_dragAndDropInputState);
                }
                _dragAndDropInputState.State = DragAndDropInputStateIdentifier.INVALID_DRAG;
                _currentDragAndDroppable = null;
                return;
            }

            if(_currentDragAndDroppable == newDragAndDroppableObject) {
                return;
            }

            if(_currentDragAndDroppable != null) {
                _currentDragAndDroppable.EndDragAndDrop(_dragAndDropInputState);
            }

            _currentDragAndDroppable = newDragAndDroppableObject;
            _currentDragAndDroppable.BeginDragAndDrop(_dragAndDropInputState);
        }

        /// <summary>
        /// Hidden whenever the agent has no path; otherwise placed at the destination and shown
        /// only while the player is farther away than threshold plus stopping distance. With a
        /// threshold of 0.5 and a stopping distance of 1, the squared limit is 2.25, so a player
        /// 1.4 away (1.96 squared) hides it.
        /// </summary>
        private void UpdateMoveOrderIndicator() {
            if(_player != null && _playerNavMeshAgent != null && _moveOrderIndicator != null) {
                if(!_playerNavMeshAgent.hasPath) {
                    _moveOrderIndicator.SetGameObjectActive(false);
                    return;
                }

                _moveOrderIndicator.transform.position = _playerNavMeshAgent.destination;

                float distanceThreshold = Mathf.Pow(_moveOrderIndicatorDistanceThreshold + _playerNavMeshAgent.stoppingDistance, 2);

                _moveOrderIndicator.SetGameObjectActive((_player.transform.position - _moveOrderIndicator.transform.position).sqrMagnitude > distanceThreshold);
            }
        }

        private void HandleEditorZoom() {
            if(Application.isEditor && Input.GetAxis("Mouse ScrollWheel") != 0) {
                // The wheel value is negated, so scrolling up passes a negative change to
                // HandleZoomInput.
                _cameraManager.HandleZoomInput(-Input.GetAxis("Mouse ScrollWheel") * _editorSensitivity);
            }
        }

        /// <summary>
        /// Repeating the current target returns early unless it allows chained interactions, and
        /// then the previous interaction is stopped only if
        /// EndPreviousInteractionOnChainedInteractions says so. A different target, null included,
        /// always stops the previous one. The target is recorded even when no level instance
        /// service or player is available to act on it.
        /// </summary>
        public void HandleInteraction(IInteractable interactable) {
            if(_currentInteractionTarget != null) {
                bool previousToCurrentInput = _currentInteractionTarget == interactable;
                if(previousToCurrentInput && !_currentInteractionTarget.AllowChainedInteractions) {
                    return;
                }
                if (_player != null) {
                    if(!previousToCurrentInput || _currentInteractionTarget.EndPreviousInteractionOnChainedInteractions) {
                        _player.StopInteraction(_currentInteractionTarget);
                    }
                }
            }

            _currentInteractionTarget = interactable;
            if(_currentInteractionTarget != null) {
                if (_levelInstanceService != null && _player != null) {
                    if(interactable is IAttackable) {
                        // Cleared so attacking is never recorded as a current interaction, and the
                        // next tap on the same target is not treated as chained.
                        _currentInteractionTarget = null;
                        _player.Attack(interactable as IAttackable);
                    } else {
                        _player.SetInteractionTarget(_currentInteractionTarget, _levelInstanceService.CurrentPermissions);

                        // If the camera isn't already targetting the interactable/the interactable is not within the range of points near the center of the screen, lerp to the location and clear target
                        Vector3 panningPoint = _currentInteractionTarget.GetPanningPoint();
                        if (_cameraManager != null) {
                            if(!_cameraManager.WorldPositionWithinViewRectCenterRadius(panningPoint, _minInteractableDistanceForPanning)) {
                                _cameraManager.PanCameraTowardsPoint(panningPoint);
                            }
                            _cameraManager.ClearFocusTarget();
                        }
                    }
                }
            } else {
                if (_panelManager != null) {
                    _panelManager.ShowDefaultPanel();
                }
            }
        }

        /// <summary>
        /// Applies the same chaining rules as the other overload, but passes data to the player,
        /// has no attack branch and moves no camera.
        /// </summary>
        public void HandleInteraction(IInteractable interactable, InputInformationData data) {
            if (_currentInteractionTarget != null) {
                bool previousToCurrentInput = _currentInteractionTarget == interactable;
                if (previousToCurrentInput && !_currentInteractionTarget.AllowChainedInteractions) {
                    return;
                }
                if (_player != null) {
                    if (!previousToCurrentInput || _currentInteractionTarget.EndPreviousInteractionOnChainedInteractions) {
                        _player.StopInteraction(_currentInteractionTarget);
                    }
                }
            }

            _currentInteractionTarget = interactable;
            if (_currentInteractionTarget != null) {
                if (_levelInstanceService != null && _player != null) {
                    _player.SetInteractionTarget(_currentInteractionTarget, _levelInstanceService.CurrentPermissions, data);
                }
            } else {
                if (_panelManager != null) {
                    _panelManager.ShowDefaultPanel();
                }
            }
        }

        private void HandleMovement(RaycastHit hit) {
            // Only moves when the ray hit a collider.
            if (_player != null && hit.transform != null) {
                _player.MoveTo(hit.point, 0.0f);
            }
        }

        /// <summary>
        /// Returns the current frame inputs - a tuple of input building information including the input ID (For multi-touch), the position of the input, and the phase (started, ongoing, ending)
        /// </summary>
        /// <returns>List of input tuples for the current frame (where the list index denotes the current touch ID)</returns>
        public static List<InputTuple> GetInputs(bool forceMobile = false) {
            List<InputTuple> inputs = new List<InputTuple>();
            
            // Check if the application is running on a mobile platform to use the proper inputs
            if (Application.isMobilePlatform || forceMobile) {
                // Go through each touch and add it to the Inputs collection
                for(int i = 0; i < Input.touchCount; i++) {
                    inputs.Add(new InputTuple {
                        InputId = Input.GetTouch(i).fingerId,
                        Position = Input.GetTouch(i).position,
                        InputPhase = Input.GetTouch(i).phase
                    });
                }
            } else {
                // Three mouse options to emulate the same functionality as the finger tap emulation
                const int MAX_MOUSE_EMULATED_FINGERS = 3;
                // The default touch phase is Canceled to denote no input was made that frame
                for(int i = 0; i < MAX_MOUSE_EMULATED_FINGERS; i++) {
                    // Canceled marks a button with no input this frame, and such buttons are not
                    // added.
                    TouchPhase phase = TouchPhase.Canceled;

                    // Check if this index has either mouse input (all, down, up or a movement), and assign it a TouchPhase to be added to the collection
                    if(Input.GetMouseButtonDown(i)) {
                        phase = TouchPhase.Began;
                    } else if(Input.GetMouseButton(i)) {
                        // A held button counts as Moved when either mouse axis changed this frame.
                        if (Mathf.Abs(Input.GetAxis("Mouse X")) > 0 || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0) {
                            phase = TouchPhase.Moved;
                        } else {
                            phase = TouchPhase.Stationary;
                        }
                    } else if(Input.GetMouseButtonUp(i)) {
                        phase = TouchPhase.Ended;
                    }

                    // If there is a input denoted, then emulate the outputs for a touch device - meaning only add the mouse input to the collection once
                    if(phase != TouchPhase.Canceled) {
                        inputs.Add(new InputTuple {
                            InputId = -1,
                            Position = Input.mousePosition,
                            InputPhase = phase
                        });
                    }
                }
            }

            return inputs;
        }

        /// <summary>
        /// The world hit is used only when no UI was hit; otherwise the UI hits are searched in
        /// their sorted depth order, and the first one with T on itself or a parent is returned.
        /// </summary>
        private T GetObjectUnderPointer<T>() {
            // Check the world first, as the UI can block the world raycast
            if(_frameUIHits.Count == 0 && _frameWorldHit.transform != null) {
                T worldResult = _frameWorldHit.transform.GetComponent<T>();

                return worldResult;
            }

            foreach (RaycastResult UIHit in _frameUIHits) {
                T test2 = UIHit.gameObject.GetComponentInParent<T>();
                if (test2 != null) {
                    return test2;
                }
            }

            return default(T);
        }

        private List<RaycastResult> GetUIElementsAtPosition(Vector2 position) {
            // Check if the mouse/finger input position is chaching the UI - Unity requires the input position to be passed as a Pointer Value
            PointerEventData inputHit = new PointerEventData(EventSystem.current) { position = position };
            List<RaycastResult> inputUIHits = new List<RaycastResult>();

            EventSystem.current.RaycastAll(inputHit, inputUIHits);

            // Sorted by ascending depth, the order in which GetObjectUnderPointer and
            // CurrentInputOverUIObject read the hits.
            inputUIHits.Sort((r1, r2) => r1.depth.CompareTo(r2.depth));

            return inputUIHits;
        }

        private void UpdateFrameRaycastHits(InputTuple input) {
            _frameUIHits = GetUIElementsAtPosition(input.Position);

            // Check if the raycast hit anything on the input mask (world) - note that the current input mask is checked (interactions colliders are independent, not a different mask)
            if (_cameraManager != null) {
                Ray inputRay = _cameraManager.Camera.ScreenPointToRay(input.Position);
                Physics.Raycast(inputRay, out _frameWorldHit, WORLD_RAYCAST_MAX_RANGE, _inputMask.value);
            }
        }

        /// <summary>
        /// Of all hits under the pointer, colliders on children included, returns the interactable
        /// that wins against the running best. When the camera distances differ by less than
        /// _interactionPriorityDistanceThreshold, or the priority exceeds _maxInteractionPriority,
        /// higher priority wins and the nearer one breaks a tie; otherwise the nearer hit wins.
        /// With threshold 4: A (priority 1, distance 10), then B (priority 5, distance 12) wins by
        /// priority, then C (priority 0, distance 3) wins by distance.
        /// </summary>
        private IInteractable GetInteractableAtPosition(Vector2 position) {
            if(_cameraManager == null) {
                return null;
            }

            Ray inputRay = _cameraManager.Camera.ScreenPointToRay(position);

            // Based on the current mask, the priority of the interactable and distance from the gameobject the closest priority(then distance) object to the current cammera is retrieved
            List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(inputRay, WORLD_RAYCAST_MAX_RANGE, _inputMask.value));

            IInteractable closestInteractable = null;
            float closestInteractableDistance = -1f;

            IInteractable currentInteractable = null;
            float currentInteractableDistance = -1f;

            for(int i = 0; i < hits.Count; i++) {
                currentInteractable = hits[i].transform.GetComponentInParent<IInteractable>();
                if(currentInteractable == null) {
                    continue;
                }

                // Distance from the camera to the hit point, not to the interactable's origin.
                currentInteractableDistance = Vector3.Magnitude(_cameraManager.Camera.transform.position - hits[i].point);

                if(closestInteractable == null) {
                    closestInteractable = currentInteractable;
                    closestInteractableDistance = currentInteractableDistance;
                } else if(currentInteractable.Priority > _maxInteractionPriority || Mathf.Abs(currentInteractableDistance - closestInteractableDistance) < _interactionPriorityDistanceThreshold) {
                    // if max priority or distances are close enough for interactables with different priorities to compare back only by priority and then distance
                    if(currentInteractable.Priority > closestInteractable.Priority || currentInteractable.Priority == closestInteractable.Priority && currentInteractableDistance < closestInteractableDistance) {
                        closestInteractable = currentInteractable;
                        closestInteractableDistance = currentInteractableDistance;
                    }
                } else if(currentInteractableDistance < closestInteractableDistance) {
                    // Otherwise the closest distance is the first comparer
                    closestInteractable = currentInteractable;
                    closestInteractableDistance = currentInteractableDistance;
                }
            }

            return closestInteractable;
        }

        public void SetInputMask(InteractionMaskIdentifier id) {
            // DEFAULT is resolved here, so _currentInteractionMask stores the concrete id that was
            // applied.
            if(id == InteractionMaskIdentifier.DEFAULT) {
                id = _defaultInteractionMask;
            }

            InteractionMask selectedInteractionMask;            
            // Returns silently when the camera manager or lookup is missing or the id isn't
            // configured, leaving every setting, the current mask id included, as it was.
            if(_cameraManager == null || _interactionMaskLookup == null || !_interactionMaskLookup.TryGetValue(id, out selectedInteractionMask)) {
                return;
            }

            if(_transparentOverlayCamera != null) {
                _cameraManager.Camera.cullingMask = (int) selectedInteractionMask.VisibleLayers;
                _transparentOverlayCamera.cullingMask = (int) selectedInteractionMask.TransparentLayers;
            }

            _inputMask = selectedInteractionMask.InputLayers;

            _worldInputMode = selectedInteractionMask.WorldInputMode;
            _cameraManager.ApplyCameraProperties(selectedInteractionMask.CameraProperties);

            // CHARACTER_FOCUS also focuses the camera on the player and fires the player's arrow
            // indicator trigger.
            if(selectedInteractionMask.Id == InteractionMaskIdentifier.CHARACTER_FOCUS && _player != null) {
                _cameraManager.SetFocusTarget(_player.transform);
                AnimatorUtils.SetTrigger(_player.Animator, "ShowArrowIndicator"); // Can be changed, essentially a drag and drop begin effect has been used here for consistency - can be played in idle when not dragging
            }
            _currentInteractionMask = id;
        }

        public void SetDefaultInputMask(InteractionMaskIdentifier id) {
            // If the current mask is the old default it is replaced at once; otherwise the new
            // default applies only to later DEFAULT requests.
            if(_currentInteractionMask == _defaultInteractionMask) {
                SetInputMask(id);
            }
            _defaultInteractionMask = id;
        }

        /// <summary>
        /// Applies a mask that isn't in the lookup; _currentInteractionMask is not changed, and the
        /// CHARACTER_FOCUS camera focus is not applied.
        /// </summary>
        public void SetCustomInputMask(InteractionMask mask) {
            if(_cameraManager == null) {
                return;
            }

            if(_transparentOverlayCamera != null) {
                _cameraManager.Camera.cullingMask = (int)mask.VisibleLayers;
                _transparentOverlayCamera.cullingMask = (int)mask.TransparentLayers;
            }

            _inputMask = mask.InputLayers;
            _worldInputMode = mask.WorldInputMode;

            _cameraManager.ApplyCameraProperties(mask.CameraProperties);
        }

        /// <summary>
        /// Checks whether the current input is over the given UI element, and returns true if so.
        /// </summary>
        public bool CurrentInputOverUIObject(GameObject element, bool allowOverlap = false) {
            if(_frameUIHits == null) {
                return false;
            }

            bool found = false;
            foreach( RaycastResult hit in _frameUIHits) {
                if(hit.gameObject == element) {
                    // If overlaps are allowed, return true if any objects have been found, otherwise set the found flag
                    // If overlaps are disabled, return false if anything other than the target has been just found
                    if(allowOverlap) {
                        return true;
                    } else {
                        found = true;
                    }
                } else if(!allowOverlap) {
                    return false;
                }
            }

            return found;
        }

        public bool CurrentInputOverWorldView() {
            // False before the first raycast, while _frameUIHits is still null.
            return _frameUIHits != null && _frameUIHits.Count == 0;
        }

        private void RegisterEventListeners() {
            if (_playerSpawner != null) {
                // Picks up a player that already exists, since the event only reports later
                // changes.
                OnPlayerChanged(_playerSpawner.Player);
            }

            PlayerSpawner.PlayerChanged += OnPlayerChanged;
            PanelFullscreenHandler.FullscreenStateChanged += OnFullscreenStateChanged;
        }

        private void UnregisterEventListeners() {
            PlayerSpawner.PlayerChanged -= OnPlayerChanged;
            PanelFullscreenHandler.FullscreenStateChanged -= OnFullscreenStateChanged;
        }

        private void OnFullscreenStateChanged(bool isFullscreen) {
            // Leaving fullscreen stops the player.
            if(!isFullscreen && _player != null) {
                _player.StopMovement();
            }
        }

        private void OnPlayerChanged(IPlayer player) {
            _player = player;
            if (player != null) {
                _playerNavMeshAgent = _player.Agent;
            }
        }
    }
}

/*
 * Drives a ghost object that the user drags onto a tile map, rotates and then confirms through a
 * floating UI, using a small state machine of unset, dragging, placed and repositioning states.
 * Setup creates the floating drag indicator, the ghost and the confirmation UI once and hooks the
 * ghost's drag events. Those events move the ghost onto tiles, check whether its footprint is free
 * and switch states, while world taps move a ghost that is already placed. Static events announce
 * when a drag starts and when the ghost returns to unset. Subclasses react through virtual hooks
 * for state changes, moves, confirmation buttons and per-tile validity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Base class for building world and UI elements that utilize DragAndDrop functionality along with rotation. Primarily handles the movement of the
    /// object while it's being drag, and provides a separate UI overlay for refining and accepting placement
    /// </summary>
    public partial class GhostDragAndDropPanel : BasePanel, IRequireStateSyncUI
    {
        public delegate void GhostDragAndDropEvent();
        /// <summary>
        /// Static, so listeners hear every panel of this kind; raised from SetGhostState on
        /// entering a drag state and on returning to unset.
        /// </summary>
        public static GhostDragAndDropEvent GhostDragAndDropBegan;
        public static GhostDragAndDropEvent GhostDragAndDropEnded;
        
        [SerializeField, Header("World Drag and Drop")] protected GhostIndicator _ghostPrefab = null;
        [SerializeField] protected Color _placingAllowedColor = Color.clear;
        [SerializeField] protected Color _placingObstructedColor = Color.clear;
        
        [SerializeField, Header("UI Drag and Drop")] protected UI.DragAndDropFloatingIndicator _dragAndDropIndicatorPrefab = null;
        protected UI.DragAndDropFloatingIndicator _dragAndDropIndicator;
        
        [SerializeField] protected UI.DragAndDropWorldConfirmationItem _worldConfirmationUIPrefab = null;
        protected UI.DragAndDropWorldConfirmationItem _worldConfirmationUI;
        
        protected Camera _renderCamera;
        
        protected DragAndDropGhostStateIdentifier _currentGhostState;
        protected GhostIndicator _ghostObject;
        protected TintHandler _ghostItemTintHandler;
        
        protected TileData _ghostTileRef;
        protected Vector3 _ghostTilePosition;
        /// <summary>
        /// Last position that resolved to a tile, whether or not placement there was valid; used to
        /// snap back a repositioned ghost that is dropped off the map.
        /// </summary>
        protected Vector3 _lastValidGhostPosition;
        protected Vector2 _ghostTileSize;
        protected bool _validTile;
        /// <summary>
        /// Quarter turns about the y axis, reduced modulo 4 before use; for example, 5 becomes 1, a
        /// 90 degree turn.
        /// </summary>
        protected int _ghostRotation;
        protected List<TileData> _ghostPlacementGrid;

        /// <summary>
        /// Set on the first entry to the placed state when a tile item dragger exists, and cleared
        /// on returning to unset; ghost moves are forwarded to the dragger only while it is set.
        /// </summary>
        protected bool _isTileItemDraggerActivated;
        protected TileItemDragger _tileItemDragger;

        public DragAndDropGhostStateIdentifier CurrentGhostState { get { return _currentGhostState; } }

        public bool StateSyncPending { get; protected set; }

        protected virtual void Update()
        {
            // Only the placed state needs per-frame work: the confirmation UI follows the ghost's
            // center projected to the screen, so it stays pinned while the camera moves.
            switch(_currentGhostState)
            {
                case DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST:
                case DragAndDropGhostStateIdentifier.DRAGGING_GHOST:
                case DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST:
                {
                    break;
                }
                
                case DragAndDropGhostStateIdentifier.PLACED_GHOST:
                {
                    if (_worldConfirmationUI != null && _renderCamera != null)
                    {
                        _worldConfirmationUI.UpdatePosition(_renderCamera.WorldToScreenPoint(_ghostObject.Center));
                    }
                    
                    break;
                }
            }
        }

        public override void Setup()
        {
            base.Setup();
            
            // Removing the handler before adding it keeps a single handler when Setup runs more
            // than once.
            InputController.WorldTapped -= OnWorldTapped;
            InputController.WorldTapped += OnWorldTapped;

            if (_renderCamera == null)
            {
                _renderCamera = Utils.GameObjectUtils.GetComponentFromSceneObject<Camera>("RenderCamera");
            }
            
            //setup our UI drag and drop indicator
            if (_dragAndDropIndicatorPrefab != null && _dragAndDropIndicator == null)
            {
                // Each object is created only when missing, so repeated Setup calls reuse it; the
                // ghost's event handlers are attached only at creation, and therefore only once.
                _dragAndDropIndicator = Instantiate(_dragAndDropIndicatorPrefab);
                Utils.GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, false);
                Utils.GameObjectUtils.SetParent(_dragAndDropIndicator, transform.parent, false);
                Utils.GameObjectUtils.SetSiblingIndex(_dragAndDropIndicator, -1);
            }
            
            //setup our 3d dragged object
            if (_ghostPrefab != null && _ghostObject == null)
            {
                _ghostObject = Instantiate(_ghostPrefab);
                Utils.GameObjectUtils.SetGameObjectActive(_ghostObject, false);
                _ghostObject.DragAndDropUpdated += OnGhostIndicatorDragAndDropUpdated;
                _ghostObject.DragAndDropEnded += OnGhostIndicatorDragAndDropEnded;
                _ghostObject.DragAndDropBegun += OnGhostIndicatorDragAndDropBegun;
            }

            //setup our UI for the 3d dragged object
            if (_worldConfirmationUI == null && _worldConfirmationUIPrefab != null && _floatingUIManager != null)
            {
                _worldConfirmationUI = Instantiate(_worldConfirmationUIPrefab);
                Utils.GameObjectUtils.SetParent(_worldConfirmationUI, _floatingUIManager.transform, false);
                Utils.GameObjectUtils.SetSiblingIndex(_worldConfirmationUI, -1);
            }
            
            Utils.GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, false);
            
            // Has no effect if the panel is already unset, because SetGhostState returns early
            // when the state is unchanged.
            SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
        }

        public override void Close()
        {
            // Returning to unset also restores the default input mask and raises
            // GhostDragAndDropEnded, unless the panel was already unset.
            InputController.WorldTapped -= OnWorldTapped;
            SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);

            StateSyncPending = false;
            
            base.Close();
        }

        protected virtual void UpdateGhostPosition(Vector3 newPosition, bool sendEvent = true)
        {
            _ghostTilePosition = newPosition;
            // The position is passed by reference, so the ghost is moved to whatever value the
            // tile map leaves in it; a null tile means no tile was found there.
            _ghostTileRef = _tileMapController.GetTileAt(ref _ghostTilePosition);
            _ghostObject.transform.position = _ghostTilePosition;

            if (_tileItemDragger != null && _isTileItemDraggerActivated)
            {
                _tileItemDragger.UpdateDragPosition(sendEvent);
            }
        }

        protected virtual void UpdateGhostRotation()
        {
            _ghostRotation = _ghostRotation % 4;

            if (_ghostObject != null)
            {
                // Rotating about the pivot can shift the ghost's center, so adding the old center
                // minus the new one moves it back and the ghost turns in place; it is then snapped
                // to a tile and rechecked.
                Vector3 offset = _ghostObject.Center;
                _ghostObject.transform.eulerAngles = new Vector3(0, 90 * _ghostRotation, 0);
                _ghostObject.transform.position += offset - _ghostObject.Center;
                UpdateGhostPosition(_ghostObject.transform.position, true);

                CheckForPlacementValidity(_ghostTileRef);
            }
        }

        public virtual void SetGhostState(DragAndDropGhostStateIdentifier newState)
        {
            // Re-entering the current state is ignored, so the entry steps below and
            // HandleGhostStateChange run only on real transitions.
            if (_currentGhostState == newState)
            {
                return;
            }

            switch (newState)
            {
                case DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST:
                {
                    if (_inputController != null)
                    {
                        _inputController.SetInputMask(InteractionMaskIdentifier.DEFAULT);
                    }

                    if (_tileItemDragger != null)
                    {
                        _isTileItemDraggerActivated = false;
                    }

                    Utils.GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, false);
                    Utils.GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, false);
                    Utils.GameObjectUtils.SetGameObjectActive(_ghostObject, false);
                    _validTile = false;

                    if (GhostDragAndDropEnded != null)
                    {
                        GhostDragAndDropEnded();
                    }
                    
                    break;
                }
                
                case DragAndDropGhostStateIdentifier.DRAGGING_GHOST:
                case DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST:
                {
                    // The ghost takes over the drag input, and it then raises the updated and
                    // ended events handled below.
                    _inputController.TransferDragAndDropStateTo(_ghostObject);
                    UpdateGhostRotation();
                    
                    if (_tileItemDragger != null)
                    {
                        _inputController.SetInputMask(InteractionMaskIdentifier.TILE_PAINTING);
                    }
                    else
                    {
                        _inputController.SetInputMask(InteractionMaskIdentifier.OBJECT_PLACEMENT);
                    }
                    
                    // The ghost starts hidden and is shown by the first drag update that lands on
                    // a tile over the world view.
                    Utils.GameObjectUtils.SetGameObjectActive(_ghostObject, false);
                    Utils.GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, false);
                    Utils.GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, false);
                    _validTile = false;
                    // Reset so that the first drag update landing on a tile at any other position
                    // counts as a move and runs the validity check.
                    _ghostTilePosition = -Vector3.one;

                    if (GhostDragAndDropBegan != null)
                    {
                        GhostDragAndDropBegan();
                    }
                    
                    break;
                }
                
                case DragAndDropGhostStateIdentifier.PLACED_GHOST:
                {
                    // The dragger is activated only on the first placement; a later placement
                    // after repositioning finds it already active.
                    if (_tileItemDragger != null && !_isTileItemDraggerActivated)
                    {
                        _tileItemDragger.UpdateDragPosition(true);
                        _isTileItemDraggerActivated = true;
                    }

                    Utils.GameObjectUtils.SetGameObjectActive(_ghostObject, true);
                    Utils.GameObjectUtils.SetGameObjectActive(_worldConfirmationUI, true);
                    Utils.GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, false);
                    
                    _worldConfirmationUI.Setup(OnWorldConfirmationUIButtonClicked);
                    
                    break;
                }
            }

            // Called before the field changes, so overrides receive both states while
            // CurrentGhostState still reports the old one.
            HandleGhostStateChange(_currentGhostState, newState);
            _currentGhostState = newState;
        }

        protected virtual void HandleGhostStateChange(DragAndDropGhostStateIdentifier oldState,
            DragAndDropGhostStateIdentifier newState)
        {
        }

        protected virtual void HandleGhostMoved()
        {
        }
        
        protected virtual void OnGhostIndicatorDragAndDropBegun(DragAndDropInput input)
        {
            if (_buildingUIManager != null)
            {
                _buildingUIManager.CloseCurrentUI(null, true);
                _buildingUIManager.CloseCurrentPopup();
            }

            // A drag that starts from a placed ghost is a reposition, which lets a bad drop snap
            // back; any other drag starts fresh.
            if (_currentGhostState == DragAndDropGhostStateIdentifier.PLACED_GHOST)
            {
                SetGhostState(DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST);
            }
            else
            {
                SetGhostState(DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
            }

            if (_dragAndDropIndicator != null)
            {
                _dragAndDropIndicator.UpdatePosition(input);
            }
        }

        protected virtual void OnGhostIndicatorDragAndDropUpdated(DragAndDropInput input)
        {
            if (_currentGhostState != DragAndDropGhostStateIdentifier.DRAGGING_GHOST && 
                _currentGhostState != DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST)
            {
                return;
            }
            
            Vector3 oldPosition = _ghostTilePosition;
            UpdateGhostPosition(input.LastWorldHit.point);
            
            if (_dragAndDropIndicator != null)
            {
                _dragAndDropIndicator.UpdatePosition (input);
            }

            if (_ghostTileRef != null)
            {
                // The validity check and HandleGhostMoved run only when the snapped position
                // actually changed, so pointer movement that resolves to the same spot does no
                // extra work.
                if (!Mathf.Approximately((oldPosition - _ghostTilePosition).sqrMagnitude, 0f))
                {
                    CheckForPlacementValidity(_ghostTileRef);
                    HandleGhostMoved();
                }
                
                _lastValidGhostPosition = _ghostTilePosition;
            }

            // Exactly one of the ghost and the floating indicator is shown: the ghost when over
            // the world view on a tile, the indicator anywhere else.
            Utils.GameObjectUtils.SetGameObjectActive(_ghostObject, input.IsOverWorldView && _ghostTileRef != null);
            Utils.GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, !input.IsOverWorldView || _ghostTileRef == null);
        }

        protected virtual void OnGhostIndicatorDragAndDropEnded(DragAndDropInput input)
        {
            // Dropping over the world on a tile places the ghost even when _validTile is false.
            if (input.IsOverWorldView && _ghostTileRef != null)
            {
                SetGhostState(DragAndDropGhostStateIdentifier.PLACED_GHOST);
            }
            else if (_currentGhostState == DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST)
            {
                // A repositioned ghost dropped elsewhere returns to the last position that had a
                // tile; if that position has no tile now, the ghost is discarded.
                UpdateGhostPosition(_lastValidGhostPosition);
                
                if (_ghostTileRef == null)
                {
                    SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                }
                else
                {
                    CheckForPlacementValidity(_ghostTileRef);
                    SetGhostState(DragAndDropGhostStateIdentifier.PLACED_GHOST);
                }
            }
            else
            {
                // A new drag dropped off the map or outside the world view is discarded.
                SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
            }
        }

        protected virtual void CheckForPlacementValidity(TileData originTile)
        {
            // Starts invalid, so an early return or a missing grid leaves placement refused.
            _validTile = false;

            if (_ghostObject == null || _tileMapController == null)
            {
                return;
            }

            // Footprint size is rounded to whole tiles and passed with the rotation; for example,
            // 1.6 by 2.4 becomes 2 by 2.
            _ghostPlacementGrid = _tileMapController.GetConstructionGridAt(originTile,
                Mathf.RoundToInt(_ghostTileSize.x),
                Mathf.RoundToInt(_ghostTileSize.y),
                _ghostRotation);
            
            if (_ghostPlacementGrid != null)
            {
                _validTile = true;

                //check our neighboring tiles to ensure we can place on them
                for (int i = 0; i < _ghostPlacementGrid.Count; i++)
                {
                    // One missing or failing tile makes the whole footprint invalid and stops the
                    // scan.
                    if (_ghostPlacementGrid[i] == null || !CheckTileValidity(_ghostPlacementGrid[i]))
                    {
                        _validTile = false;
                        break;
                    }
                }
            }

            if (_ghostItemTintHandler != null)
            {
                _ghostItemTintHandler.CurrentColor = _validTile ? _placingAllowedColor : _placingObstructedColor;
            }
        }
        
        protected virtual void OnWorldConfirmationUIButtonClicked(WorldConfirmationUIButtonIdentifier id)
        {
        }

        /// <summary>
        /// Default rule for a single tile: it is free only if neither occupied nor obstructed; the
        /// caller passes only non-null tiles.
        /// </summary>
        protected virtual bool CheckTileValidity(TileData tileData)
        {
            return !tileData.TileOccupied && !tileData.TileObstructed;
        }

        private void OnWorldTapped(RaycastHit hit, WorldInputModeIdentifier inputMode)
        {
            // Taps move the ghost only when it is placed and input is in object control mode.
            if (inputMode != WorldInputModeIdentifier.OBJECT_CONTROL
                || _currentGhostState != DragAndDropGhostStateIdentifier.PLACED_GHOST)
            {
                return;
            }
            
            UpdateGhostPosition(hit.point);

            // With no tile under the tap the ghost has still moved, but no check, move hook or
            // position record follows.
            if (_ghostTileRef != null)
            {
                CheckForPlacementValidity(_ghostTileRef);
                
                HandleGhostMoved();
                
                _lastValidGhostPosition = _ghostTilePosition;
            }
        }
    }
}

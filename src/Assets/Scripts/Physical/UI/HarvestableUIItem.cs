/*
 * Shows a floating UI item for one harvestable object, where the player drags the required tool
 * onto a slot over that object to harvest it. Setup stores the harvestable and looks up the tool's
 * item data in _config. It then wires the hint button and the drag detector's three events, and
 * fills the amount label from the current inventory count. During a drag, the begin, update and
 * end handlers toggle the object's highlight, show the indicator and target slot, and call Harvest
 * when the drop lands on the slot. LateUpdate keeps the slot over the object's screen position,
 * and inventory events refresh the owned/required label.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
using NShapeUI.Core;

namespace DraroZo.Avatar.UI
{
    public class HarvestableUIItem : BaseFloatingUIItem
    {
        [SerializeField]
        private Button _toolHintButton;

        [SerializeField]
        private DragAndDroppableItem _dragAndDropDetector;

        [SerializeField]
        private Image _toolIcon;

        [SerializeField]
        private DragAndDropFloatingIndicator _dragAndDropIndicator;

        [SerializeField]
        private TextMeshProUGUI _amountLabel;

        [SerializeField]
        private DragAndDropTargetSlot _targetSlot;

        /// <summary>
        /// Null until Setup runs; UpdatePositions and OnInventoryChanged do nothing while it is
        /// null.
        /// </summary>
        private BaseHarvestable _harvestable = null;

        /// <summary>
        /// True between drag begin and drag end; the hint button action reads it to suppress the
        /// tooltip mid-drag.
        /// </summary>
        private bool _draggingTool;
        /// <summary>
        /// Set only when this item opens the hint popup and cleared by the popup's close callback,
        /// so OnDisable closes the popup only when this item still has it open.
        /// </summary>
        private bool _toolHintVisible;

        [SerializeField]
        private Color _invalidDragColor = Color.red;

        [SerializeField]
        private Color _notEnoughToolsColor = Color.red;

        private void Awake()
        {
            _draggingTool = false;
            _toolHintVisible = false;

            // OnDestroy removes this handler to balance the subscription made here.
            PlayerDataService.InventoryChanged += OnInventoryChanged;
        }

        private void LateUpdate()
        {
            // Running in LateUpdate places the slot after this frame's Update calls have moved
            // things.
            UpdatePositions();
        }

        private void OnDisable()
        {
            if (_toolHintVisible && _panelManager != null)
            {
                _panelManager.ClosePopup(PopupIdentifier.HINT_ITEM, true);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            PlayerDataService.InventoryChanged -= OnInventoryChanged;

            if (_targetSlot != null)
            {
                // The target slot is destroyed together with this item.
                Destroy(_targetSlot.gameObject);
            }
        }

        public void Setup(BaseHarvestable harvestable, Transform origin, bool dynamic = false)
        {
            // Requires the indicator, detector, config and harvestable. If any is missing, Setup
            // logs which ones and returns before any drag handler is wired, leaving the hint
            // button with no actions.
            base.Setup(origin, dynamic);

            _harvestable = harvestable;

            // Drops actions from any earlier Setup so the button only shows the current tool's
            // hint.
            _toolHintButton.RemoveAllActions();

            if (_dragAndDropIndicator == null || _dragAndDropDetector == null || _config == null || _harvestable == null)
            {
                Debug.LogErrorFormat("HarvestableFloatingUIItem -- Unable to setup. D&D indicator null? {0} D&D detector null? {1}, GCS null? {2}, BaseHarvestable null? {3}",
                    _dragAndDropIndicator == null,
                    _dragAndDropDetector == null,
                    _config == null,
                    _harvestable == null);

                return;
            }

            _dragAndDropIndicator.SetGameObjectActive(false);

            var itemData = _config.GetItem(_harvestable.RequiredToolId);

            // With no item data for the required tool, setup stops here, with no icon, hint action
            // or drag handlers.
            if (itemData == null)
            {
                return;
            }

            // Built once here and captured by the button action below, so each click reuses the
            // same hint data.
            var hintData = new HintDataTuple()
            {
                HintHeader = itemData.Name,
                HintDescription = itemData.Description,
                HintIconPath = itemData.IconPath,
                HintItemIds = itemData.BuildingHints
            };

            _toolHintButton.AddAction(() => 
            {
                // Block showing the tooltip if the player is dragging the tool in D&D
                if (_draggingTool)
                {
                    return;
                }

                if (_panelManager == null)
                {
                    Debug.LogError("HarvestableFloatingUIItem -- Unable to access Panel manager");
                    return;
                }

                _toolHintVisible = true;

                // The close callback resets _toolHintVisible so OnDisable does not try to close a
                // popup that is already closed.
                var hintPopup = _panelManager.ShowPopup(PopupIdentifier.HINT_ITEM, () => 
                {
                    _toolHintVisible = false;
                }, null, true) as HintsPopup;

                if (hintPopup != null)
                {
                    hintPopup.SetupHintData(hintData);
                }
            });

            _toolIcon.SetSprite(itemData.IconPath);
            _dragAndDropIndicator.Setup(itemData.IconPath);

            _dragAndDropDetector.DragAndDropBegun += OnDragAndDropBegun;
            _dragAndDropDetector.DragAndDropUpdated += OnDragAndDropUpdated;
            _dragAndDropDetector.DragAndDropEnded += OnDragAndDropEnded;

            if (_playerDataService != null)
            {
                // Seeds the label immediately instead of waiting for an inventory event, e.g.
                // owning 2 of 3 required tools shows "2/3" in _notEnoughToolsColor.
                OnInventoryChanged(_harvestable.RequiredToolId, _playerDataService.GetItemCount(_harvestable.RequiredToolId));
            }

            // The slot stays hidden until a drag begins.
            _targetSlot.SetGameObjectActive(false);

            UpdatePositions();
        }

        private void UpdatePositions()
        {
            if (_cameraManager != null && _targetSlot != null && _harvestable != null)
            {
                // Gives the harvestable's position in screen pixels, with depth in z, which the
                // slot uses to place its visuals.
                var targetWorldPosition = _cameraManager.Camera.WorldToScreenPoint(_harvestable.transform.position);
                _targetSlot.SetVisualsPosition(targetWorldPosition);
            }
        }

        private void OnDragAndDropBegun(DragAndDropInput input)
        {
            if (_dragAndDropIndicator == null)
            {
                return;
            }

            if (_harvestable != null)
            {
                _harvestable.ToggleHighlight(true);
            }

            _draggingTool = true;
            _dragAndDropIndicator.SetGameObjectActive(true);
            _targetSlot.SetGameObjectActive(true);
            _dragAndDropIndicator.UpdatePosition(input);
        }

        private void OnDragAndDropUpdated(DragAndDropInput input)
        {
            if (_dragAndDropIndicator == null)
            {
                return;
            }

            // Hovering the slot snaps the indicator to the slot centre in white; anywhere else it
            // follows the pointer tinted with _invalidDragColor.
            var hoveringTargetSlot = input.CurrentTarget == _targetSlot;
            if (hoveringTargetSlot && _targetSlot != null)
            {
                _dragAndDropIndicator.UpdatePosition(_targetSlot.VisualsCenter);
                _dragAndDropIndicator.SetSpriteColor(Color.white);
            }
            else
            {
                _dragAndDropIndicator.UpdatePosition(input);
                _dragAndDropIndicator.SetSpriteColor(_invalidDragColor);
            }
        }

        private void OnDragAndDropEnded(DragAndDropInput input)
        {
            if (_dragAndDropIndicator == null)
            {
                return;
            }

            if (_harvestable != null)
            {
                _harvestable.ToggleHighlight(false);
            }

            // Clearing the flag re-enables the hint tooltip.
            _draggingTool = false;
            _dragAndDropIndicator.SetGameObjectActive(false);
            _targetSlot.SetGameObjectActive(false);

            // Harvest happens only when the release is over the slot; drops elsewhere just hide
            // the drag visuals.
            if (input.CurrentTarget == _targetSlot)
            {
                _harvestable.Harvest();
            }
        }

        private void OnInventoryChanged(int itemId, int itemAmount)
        {
            if (_harvestable == null)
            {
                return;
            }

            // Events for other item ids are ignored. Owning 3 with 3 required gives a white "3/3",
            // and 1 of 3 gives "1/3" in _notEnoughToolsColor.
            if (itemId == _harvestable.RequiredToolId)
            {
                _amountLabel.SetText( string.Format("{0}/{1}", itemAmount, _harvestable.RequiredToolAmount).GetColoredText(itemAmount >= _harvestable.RequiredToolAmount ? Color.white : _notEnoughToolsColor));
            }
        }
    }
}

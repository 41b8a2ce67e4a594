/*
 * Lets the player move an object that already exists by dragging a ghost copy and then confirming,
 * cancelling or rotating it from world confirmation buttons. SetupObject hands the current drag
 * over to the ghost. Confirm does nothing until the ghost sits on a valid tile. Subclasses supply
 * the actual move by overriding RepositionObject.
 */
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    public class BaseObjectRepositionPanel : GhostDragAndDropPanel
    {
        #region DRAG AND DROP PANEL INTERFACE FUNCTIONS

        /// <summary>
        /// Without an input controller the ghost never leaves its current state.
        /// </summary>
        public virtual void SetupObject(IDragAndDroppable draggedObject)
        {
            if (_inputController != null)
            {
                _inputController.TransferDragAndDropStateTo(_ghostObject);
                SetGhostState(DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
            }
        }

        protected override void OnWorldConfirmationUIButtonClicked(WorldConfirmationUIButtonIdentifier id)
        {
            switch (id)
            {
                case WorldConfirmationUIButtonIdentifier.CANCEL:
                {
                    SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                }
                break;

                case WorldConfirmationUIButtonIdentifier.CONFIRM:
                {
                    // An invalid tile leaves the ghost in place, so the player can still drag or
                    // rotate it.
                    if (_validTile)
                    {
                        RepositionObject();
                        SetGhostState(DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
                    }
                }
                break;

                case WorldConfirmationUIButtonIdentifier.ROTATE:
                {
                    _ghostRotation++;
                    UpdateGhostRotation();
                    // Rotating can change whether the current tile fits, so validity is rechecked
                    // at the same tile before the next Confirm.
                    CheckForPlacementValidity(_ghostTileRef);
                }
                break;
            }
        }

        #endregion // DRAG AND DROP PANEL INTERFACE FUNCTIONS

        #region BASE OBJECT INTERFACE

        /// <summary>
        /// This hook runs before the ghost is reset, while the ghost's tile and rotation are still
        /// available.
        /// </summary>
        protected virtual void RepositionObject()
        {
            // Override in children classes
        }

        #endregion // BASE OBJECT INTERFACE

    }
}

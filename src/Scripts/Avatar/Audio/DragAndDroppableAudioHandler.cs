/*
 * Plays sounds when its object is dragged and dropped. On Start it finds the object's
 * IDragAndDroppable and subscribes to its begin and end events. Each event runs the matching
 * Inspector-configured action through ExecuteAction, which can play a sound, stop one, or stop all
 * sounds owned by this object.
 */
using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Plays audio events for an object with IDragAndDroppable
    /// </summary>
    [RequireComponent(typeof(IDragAndDroppable))]
    public class DragAndDroppableAudioHandler : BaseObjectAudioHandler
    {
        #region Unity Inspector Fields

        [SerializeField]
        private ObjectAudioHandlerActionTuple _actionOnBeginDragAndDrop;

        [SerializeField]
        private ObjectAudioHandlerActionTuple _actionOnEndDragAndDrop;

        #endregion Unity Inspector Fields

        #region Private Members

        private IDragAndDroppable _dragAndDroppable;

        #endregion Private Members

        #region Private Methods

        private void Start()
        {
            // Subscription happens in Start, so any drag event raised before this object's first
            // frame is not heard.
            _dragAndDroppable = GetComponent<IDragAndDroppable>();
            _dragAndDroppable.DragAndDropBegun += OnDragAndDropBegun;
            _dragAndDroppable.DragAndDropEnded += OnDragAndDropEnded;
        }

        private void OnDragAndDropBegun(DragAndDropInput input)
        {
            ExecuteAction(_actionOnBeginDragAndDrop);
        }

        private void OnDragAndDropEnded(DragAndDropInput input)
        {
            ExecuteAction(_actionOnEndDragAndDrop);
        }

        #endregion Private Methods
    }
}

using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// The state of the current drag and drop gesture, kept by InputController and handed to the drag and droppables
    /// </summary>
    public class DragAndDropInput
    {
        public DragAndDropInputStateIdentifier State;

        /// <summary>
        /// Time.time at which State was last changed
        /// </summary>
        public float LastStateStartTime;

        /// <summary>
        /// Screen position where the input started holding
        /// </summary>
        public Vector2 StartPosition;

        /// <summary>
        /// Screen position of the input this frame
        /// </summary>
        public Vector2 CurrentPosition;

        /// <summary>
        /// True when the input is over the world (no UI under it and the world raycast hit something)
        /// </summary>
        public bool IsOverWorldView;

        public RaycastHit LastWorldHit;

        /// <summary>
        /// The drop target under the input, null if none
        /// </summary>
        public IDragAndDropTarget CurrentTarget;

        /// <summary>
        /// Normalized screen direction of the drag, from where it started to where the input is now
        /// </summary>
        public Vector2 Direction
        {
            get { return (CurrentPosition - StartPosition).normalized; }
        }
    }
}

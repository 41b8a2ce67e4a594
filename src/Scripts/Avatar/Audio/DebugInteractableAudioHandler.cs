/*
 * Lets an interaction trigger configured audio. Interact runs every entry of _actionsOnInteract in
 * array order through the inherited ExecuteAction and ignores the permissions argument. The
 * interaction point and the panning point are both the object's own position, and EndInteraction
 * does nothing.
 */
using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    public class DebugInteractableAudioHandler : BaseObjectAudioHandler, IInteractable
    {
        /// <summary>
        /// new int() is zero, so the priority is 0 unless it is set in the inspector.
        /// </summary>
        [SerializeField] private int _interactablePriority = new int();
        [SerializeField] protected ObjectAudioHandlerActionTuple[] _actionsOnInteract;

        public int Priority { get { return _interactablePriority; } }
        public bool AllowChainedInteractions { get { return true; } }
        public bool EndPreviousInteractionOnChainedInteractions { get { return true; } }
        public bool RequireMovement { get { return false; } }

        public void EndInteraction() { }

        public Vector3 GetInteractionPoint()
        {
            return transform.position;
        }

        public Vector3 GetPanningPoint()
        {
            return transform.position;
        }

        public void Interact(PermissionsType permissions)
        {
            for(int i = 0; i < _actionsOnInteract.Length; i++)
            {
                ExecuteAction(_actionsOnInteract[i]);
            }
        }
    }
}

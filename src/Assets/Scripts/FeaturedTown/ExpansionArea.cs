using DraroZo.Avatar.UI;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Class used to handle a clickable expansion area. Must be child of AreaHandler
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class ExpansionArea : AvatarMonoBehaviour, IInteractable
    {
        /// <summary>
        /// Getter for ExpansionArea Priority value 
        /// </summary>
        public int Priority => _interactablePriority;
        
        /// <summary>
        /// Getter for ExpansionArea Allow Chained interactions.
        /// </summary>
        public bool AllowChainedInteractions => true;
        
        /// <summary>
        /// Getter for ExpansionArea EndPreviousInteractionOnChainedInteractions.
        /// </summary>
        public bool EndPreviousInteractionOnChainedInteractions => true;

        /// <summary>
        /// Getter for ExpansionArea RequireMovement.
        /// </summary>
        public bool RequireMovement => false;

        /// <summary>
        /// ExpansionArea Priority. Used to determined place in Priority Queue. Greater value is a lower priority.
        /// </summary>
        [SerializeField]
        private int _interactablePriority;

        /// <summary>
        /// Character's target location to stand in when interacting with this object
        /// </summary>
        [SerializeField]
        private Transform _interactionPoint;
        
        /// <summary>
        /// Animator attached to Expansion Area. Used to triggert the roof spinning animation
        /// </summary>
        [SerializeField]
        private Animator _animator;
        
        /// <summary>
        /// The Area Handler this expansion area references
        /// </summary>
        private AreaHandler _areaHandler;
        
        private void Awake()
        {
            if (_areaHandler == null)
            {
                _areaHandler = GetComponentInParent<AreaHandler>();
                if (_areaHandler == null)
                {
                    Debug.LogError("ExpansionArea -- No Area Handler found");
                    return;
                }
            }
            
            _areaHandler.RegisterExpansionAreaObject(this);
        }

        /// <summary>
        /// Returns the Interaction Point transform's position. If it is null, it will return this script's transform's position.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetInteractionPoint()
        {
            return _interactionPoint != null ? _interactionPoint.position : transform.position;
        }

        /// <summary>
        /// Gets the ExpansionArea's interaction position.
        /// </summary>
        /// <returns>The interaction position.</returns>
        public Vector3 GetPanningPoint()
        {
            return GetInteractionPoint();
        }
        
        /// <summary>
        /// Called when the user interacts with this ExpansionArea. Plays an animation on the expansion area and show a Popup with options to expand a certain area.
        /// </summary>
        /// <param name="permissions">PermissionsType of the user that is interacting with the object.</param>
        public void Interact(PermissionsType permissions)
        {
            if (!permissions.HasFlag(PermissionsType.OWN))
                return;
            
            if (_areaHandler == null)
            {
                _areaHandler = GetComponentInParent<AreaHandler>();
                if (_areaHandler == null)
                {
                    Debug.LogError("ExpansionArea -- No Area Handler found");
                    return;
                }
            }

            if(_animator != null)
                _animator.SetTrigger("Interact");

            if (_panelManager == null)
                return;
            
            PopupArgs args = new PopupArgs();
            args.IntArgs.Add(_areaHandler.AreaId);
            
            _panelManager.ShowPopup(PopupIdentifier.EXPANSION_AREA, null, args, false);
        }

        /// <summary>
        /// Called when interaction ends.
        /// </summary>
        public void EndInteraction()
        { }
    }
}

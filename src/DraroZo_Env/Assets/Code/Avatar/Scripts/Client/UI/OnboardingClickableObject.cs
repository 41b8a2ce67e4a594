using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Used for Clones the are UI or 3D that need to be Taped for Onboarding Popups or Dragd
    /// NOTES:
    ///     - 2d Clones need a RectTransform, Button, and/or an IInteractable
    ///     - 3D Clones need a Collider and an IInteractable
    /// </summary>
    public class OnboardingClickableObject : AvatarMonoBehaviour
    {
        [SerializeField] private OnboardingClickableObjectIdentifier _id = OnboardingClickableObjectIdentifier.NONE;
        [SerializeField] private bool _registerOnAwake = false;
        [SerializeField] private bool _unregisterOnDisable = false;
        private bool _wasDisabled = false;

        /// <summary>
        /// All the Clone's Special Behaviours for Perscribing Clicking
        /// </summary>
        public OnboardingClickableObjectIdentifier Id { get { return _id; } }

        /// <summary>
        /// Where All the Onboarding Clone's World Position is...
        /// a.k.a Where the Transform Says it's at in the World
        /// </summary>
        public virtual Vector3 Position
        {
            get
            {
                return this.transform.position;
            }
        }

        /// <summary>
        /// Referenve to Anny Clickable 2D Object's RectTranform...
        /// -------------------------------------------------------
        /// So we can compute the CanvasSpaceCamera's 
        /// 2D Position that the Tap Point Gets placed at
        /// -------------------------------------------------------
        /// </summary>
        public RectTransform RectTransformReference { get; private set; }

        /// <summary>
        /// Reference to Any Clickable 2D Object's Button Component 
        /// ------------------------------------------------------
        /// So We can fire of any callbacks when 
        /// Clone Emulates Clicking
        /// ------------------------------------------------------
        /// </summary>
        public Button Button { get; private set; }

        /// <summary>
        /// Reference to any Clickable 3D Object's or 
        /// 2D Object's IInteractable Component
        /// -------------------------------------------------------
        /// So We Cane Fire of Any Callbacks when 
        /// Clone Emulates Clicking
        /// ------------------------------------------------------
        /// </summary>
        public IInteractable Interactable { get; private set; }

        /// <summary>
        /// Reference to any Clickable 2D Object's IDragAndDroppable Component 
        /// ------------------------------------------------------
        /// So We Cane Fire of Any Callbacks when 
        /// Clone Emulates Clicking
        /// ------------------------------------------------------
        /// </summary>
        public IDragAndDroppable DragAndDroppable { get; private set; }

        private void Awake()
        {
            if (_registerOnAwake) { RegisterObject(); }
        }

        private void OnEnable()
        {
            if (_wasDisabled)
            {
                _wasDisabled = false;
                RegisterObject();
            }
        }

        private void OnDisable()
        {
            if (_unregisterOnDisable)
            {
                _wasDisabled = true;
                UnregisterObject();
            }
        }

        private void OnDestroy()
        {
            UnregisterObject();
        }

        /// <summary>
        /// Registers TapPoint with Onboarding Manager... 
        /// </summary>
        public void RegisterObject(OnboardingClickableObjectIdentifier overrideId = OnboardingClickableObjectIdentifier.NONE)
        {
            _registerOnAwake = false;

            if(overrideId != OnboardingClickableObjectIdentifier.NONE) { _id = overrideId; }

            CacheComponents();

            if (_onboardingManager != null)					_onboardingManager.ClickGuideController.RegisterClickableObject(this);
			else 									StartCoroutine(RegisterObjectRoutine());
        }

        public void UnregisterObject()
        {
            if (_onboardingManager != null) { _onboardingManager.ClickGuideController.UnregisterClickableObject(this); }
        }

        private IEnumerator RegisterObjectRoutine()
        {
            while(_onboardingManager == null) { yield return null;}
            _onboardingManager.ClickGuideController.RegisterClickableObject(this);
        }

        private void CacheComponents()
        {
            RectTransformReference = GetComponentInParent<RectTransform>();
            Button = GetComponentInParent<Button>();
            Interactable = GetComponentInParent<IInteractable>();
            DragAndDroppable = GetComponentInParent<IDragAndDroppable>();
        }
                
        public void EmulateInteraction()
        {
            // UI Clone Handling...
            if (Button != null)
                Button.onClick.Invoke();

            // World Clone Handling...
            if (Interactable != null)
            {
                if(_inputController != null)
                    _inputController.HandleInteraction(Interactable);
                else if(_levelInstanceService != null)
                    Interactable.Interact(_levelInstanceService.CurrentPermissions);
            }
        }

    }
}

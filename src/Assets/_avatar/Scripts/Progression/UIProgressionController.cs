/*
 * Greys out a UI element until the feature named by its progression id is unlocked. On Awake it
 * polls every 0.1 s until the feature manager and player data service exist, then registers with
 * the feature manager. It sets availability from the unlock state at the current player level.
 * Later OnFeatureUnlocked calls can only make the element available, and OnDestroy unregisters it.
 */
using System.Collections;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    public class UIProgressionController : AvatarMonoBehaviour, IProgressionControlled
    {
        [SerializeField]
        [Header("Progression Control")]
        private FeatureUnlockIdentifier _requiredProgressionId;

        [SerializeField]
        private GrayscaleUIGroup _grayscaleGroup;

        /// <summary>
        /// Subclasses read this to know whether the feature may be used.
        /// </summary>
        protected bool _featureAvailable;

        public FeatureUnlockIdentifier RequiredProgressionId { get { return _requiredProgressionId; } }

        private void Awake()
        {
            StartCoroutine(WaitForRegistration());
        }

        protected virtual void OnDestroy()
        {
            Unregister();
        }

        public void Register()
        {
            // If either service is missing, the element is made available rather than left greyed
            // out.
            if(_featureManager == null || _playerDataService == null)
            {
                Debug.LogError("UIProgressionController -- No access to Feature Manager");
                HandleAvailability(true);
                return;
            }

            _featureManager.Register(this);
            HandleAvailability(_featureManager.IsFeatureUnlocked(_requiredProgressionId, _playerDataService.PlayerLevel));
        }

        public void Unregister()
        {
            if(_featureManager != null)
            {
                _featureManager.Unregister(this);
            }
        }

        /// <summary>
        /// Only an unlock matching this element's id has an effect. Nothing here sets it back to
        /// unavailable.
        /// </summary>
        public void OnFeatureUnlocked(FeatureUnlockIdentifier unlockedFeature)
        {
            if(unlockedFeature == _requiredProgressionId)
            {
                HandleAvailability(true);
            }
        }

        private void HandleAvailability(bool isAvailable)
        {
            if(_grayscaleGroup != null)
            {
                // Saturation 1 shows full colour and 0 shows grey. The override is turned on only
                // while the element is unavailable.
                _grayscaleGroup.SetSaturation(isAvailable ? 1f : 0f, true);
                _grayscaleGroup.SetOverride(!isAvailable);
            }

            _featureAvailable = isAvailable;
        }

        private IEnumerator WaitForRegistration()
        {
            bool ableToRegister = false;

            // The wait comes after the check, so even when both services exist at Awake, Register
            // runs only after the first 0.1 s delay.
            while(!ableToRegister)
            {
                ableToRegister = _featureManager != null && _playerDataService != null;

                yield return new WaitForSeconds(0.1f);
            }

            Register();
        }
    }
}

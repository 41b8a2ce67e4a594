/*
 * Gates a foldable UI section behind a progression unlock. On Start it registers with the feature
 * manager and checks whether the required feature is unlocked at the player's level; while locked,
 * a GrayscaleUIGroup greys the section. The folding toggle drives SetOpen, which either plays the
 * open/close animation or, while locked, shows an unlock info panel and forces the toggle back
 * off. OnFeatureUnlocked flips availability on later, and OnDestroy unregisters. Subclasses that
 * override SetOpen call base so the lock check and the toggle state stay in step.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Services.Client;

using NShapeUI.Core;


namespace DraroZo.Avatar.UI
{
    public class BaseFoldableItem : AvatarMonoBehaviour, IProgressionControlled
    {
        #region Inspector Variables
        [SerializeField, Header("Progression Control")]
        private FeatureUnlockIdentifier _requiredProgressionId;

        [SerializeField]
        private GrayscaleUIGroup _grayscaleGroup;

        [SerializeField, Space, Header("Folding Controls")]
        protected Toggle _foldingToggle;

        [SerializeField]
        protected Animator _foldingAnimator;

        [SerializeField]
        protected Transform _contentParent;

        [SerializeField]
        protected bool _defaultOpen;
        #endregion

        #region Class Variables
        /// <summary>
        /// Set only by HandleAvailability and read by SetOpen to decide whether opening is allowed;
        /// it stays false until Register runs.
        /// </summary>
        protected bool _featureAvailable;
        #endregion

        #region Properties
        public FeatureUnlockIdentifier RequiredProgressionId { get { return _requiredProgressionId; } }
        #endregion

        #region Unity Functions
        protected virtual void Start()
        {
            // Register must run before the SetOpen call below, otherwise _featureAvailable is
            // still false and a default-open item would show the unlock panel instead of opening.
            Register();

            if (_foldingToggle != null)
            {
                // Removes any listeners assigned elsewhere, so only OnFoldingToggleValueChanged
                // reacts to the toggle.
                _foldingToggle.onValueChanged.RemoveAllListeners();
                _foldingToggle.onValueChanged.AddListener(OnFoldingToggleValueChanged);
            }

            SetOpen(_defaultOpen);
        }

        protected virtual void OnDestroy()
        {
            Unregister();
        }
        #endregion

        #region Public Functions
        public void Register()
        {
            if (_featureManager == null)
            {
                Debug.LogError("BaseFoldableItem -- No access to Feature Manager");
                // Without a feature manager the item is treated as unlocked, so it stays usable
                // rather than stuck greyed out.
                HandleAvailability(true);
                return;
            }

            _featureManager.Register(this);

            HandleAvailability(_featureManager.IsFeatureUnlocked(_requiredProgressionId, _playerDataService.PlayerLevel));
        }

        public void Unregister()
        {
            if (_featureManager != null)
            {
                _featureManager.Unregister(this);
            }
        }

        public void OnFeatureUnlocked(FeatureUnlockIdentifier unlockedFeature)
        {
            // Unlocks for other features are ignored, and this path only ever moves availability
            // from locked to unlocked.
            if (unlockedFeature == _requiredProgressionId)
            {
                HandleAvailability(true);
            }
        }
        #endregion

        #region Private Functions
        private void HandleAvailability(bool isAvailable)
        {
            if (_grayscaleGroup != null)
            {
                // A saturation of 1 shows normal colour and 0 shows fully grey.
                _grayscaleGroup.SetSaturation(isAvailable ? 1f : 0f);
            }
            _featureAvailable = isAvailable;
        }

        private void OnFoldingToggleValueChanged(bool value)
        {
            SetOpen(value);
        }

        protected virtual void SetOpen(bool isOpen)
        {
            if (!_featureAvailable && isOpen)
            {
                if (_panelManager != null)
                {
                    var unlockInfoPanel = _panelManager.ShowPanel(PanelViewIdentifier.UNLOCK_INFO, false, true, true) as UnlockInfoPanel;
                    var progressionFeatureInfo = _config.GetFeatureUnlockData(_requiredProgressionId);
                   
                    if (unlockInfoPanel != null)
                    {
                        unlockInfoPanel.ShowUnlockInfo(
                            progressionFeatureInfo.FeatureName,
                            progressionFeatureInfo.IconPath,
                            progressionFeatureInfo.FeatureDescription,
                            _featureManager.GetRequiredLevel(_requiredProgressionId));
                    }
                }

                if (_foldingToggle != null)
                {
                    // If the player had just switched the toggle on, this change fires
                    // onValueChanged(false), which re-enters SetOpen(false), takes the else branch
                    // and closes the animator.
                    _foldingToggle.isOn = false;
                }
            }
            else
            {

                if (_foldingToggle != null)
                {
                    // Setting isOn from code raises onValueChanged only when the value actually
                    // changes, so the nested SetOpen call ends after one round.
                    _foldingToggle.isOn = isOpen;
                }

                AnimatorUtils.SetBool(_foldingAnimator, "IsOpen", isOpen);
            }

        }
        #endregion
    }
}

/*
 * Base class for buttons that are gated behind a feature unlock. Awake registers with the feature
 * manager, which sets availability from the player level and greys the button out while it is
 * locked. It then picks the home or visiting sprite variant and routes clicks to TryPerformAction.
 * While locked, a click shows an unlock info panel. Once unlocked, a click calls the virtual
 * PerformAction that subclasses override. The feature manager calls OnFeatureUnlocked to enable
 * the button later, and OnDestroy unregisters it.
 */
using UnityEngine.UI;
using UnityEngine;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Guarantees that GetComponent&lt;Button&gt; in SetupButton finds a button.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class BaseButton : AvatarMonoBehaviour, IProgressionControlled
    {
        [SerializeField]
        private FeatureUnlockIdentifier _requiredProgressionId = FeatureUnlockIdentifier.NONE;

        [SerializeField]
        private GrayscaleUIGroup _grayscaleGroup = null;

        [SerializeField]
        private ButtonInfo _buttonInfoInHomeInstance;

        [SerializeField]
        private ButtonInfo _buttonInfoWhenVisiting;

        [SerializeField]
        private Image _buttonIcon = null;

        [SerializeField]
        private Image _buttonNameIcon = null;

        /// <summary>
        /// Protected so that subclasses can choose their own home or visiting data by the same
        /// rule.
        /// </summary>
        [SerializeField]
        protected bool _alwaysUseHomeVariant = true;

        /// <summary>
        /// Set by HandleAvailability. It stays false until Register runs, and clicks are blocked
        /// while it is false.
        /// </summary>
        private bool _featureAvailable;

        public FeatureUnlockIdentifier RequiredProgressionId => _requiredProgressionId;

        protected virtual void Awake()
        {
            // Runs before SetupButton, so availability and greying are settled before any click is
            // wired.
            Register();

            if(_alwaysUseHomeVariant)
            {
				SetupButton(_buttonInfoInHomeInstance);
            }
            else if (_levelInstanceService == null ||
                (_levelInstanceService.CurrentPermissions & PermissionsType.OWN) ==
                PermissionsType.OWN)
            {
                // No level instance service, or all OWN permission bits set, counts as being in
                // the home instance.
                SetupButton(_buttonInfoInHomeInstance);
            }
            else
            {
                SetupButton(_buttonInfoWhenVisiting);
            }
        }

        protected virtual void OnDestroy()
        {
            Unregister();
        }

        private void SetupButton(ButtonInfo buttonInfo)
        {
            _buttonIcon.SetSprite(buttonInfo.ButtonIcon);
            _buttonNameIcon.SetSprite(buttonInfo.ButtonNameSprite);

            Button targetButton = GetComponent<Button>();
            // Clears earlier listeners so a repeated setup doesn't call TryPerformAction twice.
            targetButton.RemoveAllActions();
            targetButton.AddAction(TryPerformAction);
        }

        private void TryPerformAction()
        {
            if (!_featureAvailable)
            {
                if (_panelManager != null)
                {
                    UnlockInfoPanel unlockInfoPanel =
                        _panelManager
                        .ShowPanel(PanelViewIdentifier.UNLOCK_INFO, false, true, true)
                        as UnlockInfoPanel;

                    FeatureUnlockInfoTuple featureUnlockData = _config.GetFeatureUnlockData(_requiredProgressionId);

                    if (unlockInfoPanel != null)
                    {
                        unlockInfoPanel.ShowUnlockInfo(
                            featureUnlockData.FeatureName,
                            featureUnlockData.IconPath,
                            featureUnlockData.FeatureDescription,
                            _featureManager.GetRequiredLevel(_requiredProgressionId));
                    }
                }
                // Returns without PerformAction while locked, whether or not the panel could be
                // shown.
                return;
            }

            PerformAction();
        }

        protected virtual void PerformAction() { }

        public void Register()
        {
            if (_featureManager == null)
            {
                if (GameConfig.DebugAllFlag)
                {
                    Debug.LogError("BaseButton -- No access to Feature Manager");
				}
                // Without a feature manager the button is treated as unlocked.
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

        public void OnFeatureUnlocked(FeatureUnlockIdentifier unlockedFeature)
        {
            // Only ever unlocks; nothing in this class locks the button again after registration.
            if(unlockedFeature == _requiredProgressionId)
            {
                HandleAvailability(true);
            }
        }

        void HandleAvailability(bool isAvailable)
        {
            if(_grayscaleGroup != null)
            {
                // Saturation 0 greys the group out and the override is on while unavailable; at 1
                // the override is cleared.
                _grayscaleGroup.SetSaturation(isAvailable ? 1f : 0f, true);
				_grayscaleGroup.SetOverride(!isAvailable);
			}
            _featureAvailable = isAvailable;
        }
    }
}

/*
 * Opens a panel when clicked, once the base class finds the feature unlocked. Awake picks the home
 * or visiting panel id by the same rule the base uses for sprites. The RETURN_HOME id switches to
 * the home instance instead of opening a panel.
 */
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    public class OpenPanelButton : BaseButton
    {
        [SerializeField]
        private PanelViewIdentifier _panelIdInHomeInstance = PanelViewIdentifier.NONE;

        [SerializeField]
        private PanelViewIdentifier _panelIdWhenVisiting = PanelViewIdentifier.NONE;

        // Do we want to keep track of previous panel?
        [Tooltip("Do we want to keep track of previous panel?")]
        [SerializeField]
        private bool _openPanelAdditive;

        private PanelViewIdentifier _currentPanelId;

        protected override void Awake()
        {
            // Runs first so registration and click wiring are done before the panel id is chosen.
            base.Awake();

            if(_alwaysUseHomeVariant)
            {
                _currentPanelId = _panelIdInHomeInstance;
			}
			else if (_levelInstanceService == null ||
                (_levelInstanceService.CurrentPermissions & PermissionsType.OWN) ==
                PermissionsType.OWN)
            {
                _currentPanelId = _panelIdInHomeInstance;
            }
            else 
            {
                _currentPanelId = _panelIdWhenVisiting;
            }
        }

        protected override void PerformAction()
        {
            base.PerformAction();

            if (_panelManager == null)
            {
                return;
            }

            // RETURN_HOME is an action here, not a panel to show.
            if (_currentPanelId == PanelViewIdentifier.RETURN_HOME)
            {
                _levelInstanceService.ChangeToHomeInstance();
            }
            else
            {
                _panelManager.ShowPanel(_currentPanelId, _openPanelAdditive, true, true);
            }
        }
    }
}

/*
 * Wires its required Button to make the panel manager show the previous panel, doing nothing when
 * there is no panel manager.
 */
using UnityEngine.UI;
using UnityEngine;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    [RequireComponent(typeof(Button))]
    public class ShowPreviousPanelButton : AvatarMonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Button>().AddAction(ShowPreviousPanel);
        }

        private void ShowPreviousPanel()
        {
            if (_panelManager == null)
            {
                return;
            }

            _panelManager.ShowPreviousPanel();
        }
    }
}

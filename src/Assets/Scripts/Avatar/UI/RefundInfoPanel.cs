/*
 * Shows a one-time notice whose confirm button records that it was seen, grants gems to the player
 * and returns to the idle panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class RefundInfoPanel : BasePanel
    {
        [SerializeField]
        private Button _confirmButton = null;

        public override void Setup()
        {
            base.Setup();

            // Clearing first keeps repeated Setup calls from binding Confirm more than once.
            _confirmButton.RemoveAllActions();
            _confirmButton.AddAction(Confirm);
        }

        private void Confirm()
        {
            if (_playerDataService == null || _panelManager == null)
            {
                return;
            }

            // Only show this panel once
            PlayerPrefs.SetInt("ShowRefundInfo", 0);

            _playerDataService.AddItem(ItemIdentifier.GEMS, 150);

            _panelManager.ShowIdlePanel();
        }
    }
}

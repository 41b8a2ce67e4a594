/*
 * Turns a button into a town battle alert. Pressing it shows a toast through the panel manager
 * and, when the input and click blocker controllers exist, moves the camera to the closest minion.
 */
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class PlayerTownBattleIndicator : AvatarMonoBehaviour
    {
        [SerializeField]
        Button _toastButton;

        void Start()
        {
            // Existing listeners are cleared so the handler is bound only once.
            UIUtils.RemoveAllActions(_toastButton);
            UIUtils.AddAction(_toastButton, HandleButtonPressed);
        }

        void HandleButtonPressed()
        {
            _panelManager.ShowToast("Minions are attacking the town!");

            if(_inputController != null && _clickBlockerController != null)
            {
                _cameraManager.FocusCameraOnClosestObjectOfType<BaseMinion>();
            }
        }
    }
}

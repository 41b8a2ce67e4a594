/*
 * Shared popup plumbing. PopupArgs bundles string, int, object and callback lists whose meaning
 * each popup fixes by position. BaseBuildingPopup shows a popup by rebinding its close button and
 * letting the subclass's Setup read the arguments. It activates and animates the popup only when
 * Setup succeeds.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI {
    public class PopupArgs {
        public List<string> StringArgs;
        public List<int> IntArgs;
        public List<object> ObjectArgs;
        public List<Action> CallbackArgs;

        /// <summary>
        /// All lists start empty, not null, so Setup implementations can check Count directly.
        /// </summary>
        public PopupArgs() {
            StringArgs = new List<string>();
            IntArgs = new List<int>();
            ObjectArgs = new List<object>();
            CallbackArgs = new List<Action>();
        }
    }

    public abstract class BaseBuildingPopup : AvatarMonoBehaviour {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BaseBuildingPopup));

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Button _closePopupButton = null;

        public void ShowPopup(Action closePopupCallback, PopupArgs args) {
            if (args == null) {
                _logger.Error("PopupArgs cannot be null");
                return;
            }
            
            _closePopupButton.RemoveAllActions();
            _closePopupButton.AddAction(closePopupCallback);
            // A false result leaves the popup inactive, so a subclass rejects bad arguments simply
            // by returning false.
            var didSetup = Setup(args);
            gameObject.SetGameObjectActive(didSetup);
            if (didSetup) {
                _animator.SetTrigger("Open");
                _animator.UpdateAnimator();
            }
        }

        protected abstract bool Setup(PopupArgs args);
        protected virtual void OnClose() {}

        public void Close() {
            gameObject.SetGameObjectActive(false);
            OnClose();
        }
    }
}

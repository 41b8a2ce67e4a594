using System;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Base for all Popups - in general, a Popup just opens on top of the current view
    /// </summary>
    public class BasePopup : AvatarMonoBehaviour
    {
        [SerializeField] protected Button _closePopupButton;
        protected Action _closePopupCallback;

        /// <summary>
        /// Setup the popup and pass the optional callback to get called upon closing of the popup.
        /// </summary>
        public virtual void Setup(Action closePopupCallback, PopupArgs args)
        {
            gameObject.SetActive(true);

            ResetPopup();

            _closePopupCallback = closePopupCallback;
            _closePopupButton.AddAction(() =>
            {
                Close();
            });

            if (args != null)
            {
                ParseArgs(args);
            }
        }

        protected virtual void ResetPopup()
        {                       
            _closePopupButton.RemoveAllActions();
        }

        protected virtual void ParseArgs(PopupArgs args)
        {            
        }

        public virtual void Close()
        {
            gameObject.SetActive(false);

            if (_closePopupCallback != null)
            {
                Action closePopupCallback = _closePopupCallback;
                _closePopupCallback = null;
                closePopupCallback();
            }
        }
    }
}

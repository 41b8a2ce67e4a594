/*
 * TextMesh Pro counterpart of the plain input field. Selecting it opens the iPhone touch keyboard,
 * hides the keyboard's own text box and raises KeyboardOpened. Every LateUpdate checks the stored
 * keyboard and raises KeyboardDone while it reports done. CloseKeyboard releases the keyboard and
 * ends editing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DraroZo.Avatar
{
    public class AvatarInputFieldTMPro : TMP_InputField
    {
        public KeyboardStatusChangeHandler KeyboardOpened;
        public KeyboardStatusChangeHandler KeyboardDone;
        
        private TouchScreenKeyboard _touchKeyboard;

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _touchKeyboard        = TouchScreenKeyboard.Open(text);
                _touchKeyboard.active = true;
            }

            // Set on every platform, not only inside the iPhone branch above.
            TouchScreenKeyboard.hideInput = true;
            ActivateInputField();

            if (KeyboardOpened != null) KeyboardOpened();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
        }

        public void CloseKeyboard()
        {
            if (_touchKeyboard != null)
            {
                _touchKeyboard.active = false;
                _touchKeyboard        = null;
            }

            DeactivateInputField();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Fires on every frame that done stays true, until CloseKeyboard clears the reference,
            // so handlers can run more than once.
            if (KeyboardDone != null && _touchKeyboard != null && _touchKeyboard.done) 
                KeyboardDone();
        }   
    }
}

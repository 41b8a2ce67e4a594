/*
 * Extends the uGUI InputField so that selecting it on an iPhone player also opens a native
 * touch-screen keyboard filled with the current text, then raises KeyboardOpened. OnDeselect is
 * empty, so editing stays active until CloseKeyboard runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace DraroZo.Avatar
{
    public class AvatarInputField : InputField
    {
        public KeyboardStatusChangeHandler KeyboardOpened;
        
        private TouchScreenKeyboard _touchKeyboard;


        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _touchKeyboard        = TouchScreenKeyboard.Open(text);
                _touchKeyboard.active = true;
            }

            ActivateInputField();

            KeyboardOpened?.Invoke();
        }
        
        /// <summary>
        /// Left empty so the base class does not end editing when selection moves to another
        /// object.
        /// </summary>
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
    }
}

/*
 * Shows a message toast through the animator's Visible flag and hides it again after a set time.
 * ShowToast sets the text, raises the flag if the toast is hidden and restarts the countdown. A
 * new message while the toast is visible therefore extends the display instead of replaying the
 * show animation. Update counts down only while visible.
 */
using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class Toast : MonoBehaviour 
    {
        [SerializeField]
        Animator _animator;
        [SerializeField]
        TMPro.TextMeshProUGUI _toastLabel;

        float _timer;

        bool _isVisible;

        [SerializeField]
        float _visibilityTime = 5.0f;

        void Awake()
        {
            AnimatorUtils.SetBool(_animator, "Visible", false);
            _isVisible = false;
        }

        void Update()
        {
            if(!_isVisible) { return; } 

            // Keep counting down until we are hidden
            if(_timer > 0.0f)
            {
                _timer -= Time.deltaTime;
                
                if(_timer <= 0.0f)
                {
                    AnimatorUtils.SetBool(_animator, "Visible", false);
                    _isVisible = false;
                }
            }
        }

        public void ShowToast(string message)
        {
            UIUtils.SetText(_toastLabel, message);
            
            if(!_isVisible)
            {
                AnimatorUtils.SetBool(_animator, "Visible", true);
                _isVisible = true;
            }

            // With the default 5 seconds, a toast shown at t=0 and again at t=3 hides at t=8.
            _timer = _visibilityTime;
        }
    }
}

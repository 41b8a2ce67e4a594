/*
 * Plays a short shake on an IconWithText. ShakeIt starts a 0.55 s countdown and tints the label
 * red. Update then offsets the label and icon along x and resizes the icon from two curves until
 * the countdown ends and the color is restored. Awake records the resting color, positions and
 * icon size that every shake frame is computed from.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public partial class LabelShaker : IconWithText
    {
        [SerializeField]
        private AnimationCurve  _verticalShakeCurve;
        [SerializeField]
        private AnimationCurve  _scaleCurve;
        
        /// <summary>
        /// Each shake frame adds offsets to these recorded values rather than to the current ones,
        /// so frames don't drift.
        /// </summary>
        private Color           _originalLabelColor;
        private Vector2         _originalLabelPosition;
        private Vector2         _originalIconPosition;
        private Vector2         _originalIconScale;
        /// <summary>
        /// Shake length in seconds and the largest horizontal offset in anchored-position units.
        /// </summary>
        private const float     SHAKE_TIME          = 0.55f;
        private const float     SHAKE_MAGNITUDE     = 25f;
        private float           _shakeTimer;

        public void ShakeIt()
        {
            // Calling again mid-shake restarts from progress 0 while the label stays red.
            _shakeTimer         = SHAKE_TIME;
            _label.color        = Color.red;
        }

        void Awake()
        {
            // Without a label, white becomes the color the shake later restores.
            if (_label != null)
            {
                _originalLabelColor         = _label.color;
                _originalLabelPosition      = _label.rectTransform.anchoredPosition;
            }
            else
                _originalLabelColor = Color.white;
            if (_icon != null)
            {
                _originalIconPosition       = _icon.rectTransform.anchoredPosition;
                _originalIconScale          = _icon.rectTransform.sizeDelta;
            }
        }

        void Update()
        {
            if (_shakeTimer > 0)
            {
                _shakeTimer         -= Time.deltaTime;
                // Setting the timer to exactly 0 makes this frame evaluate the curves at 1 and
                // stops later frames from entering the block, so the resting offset is 25 × the
                // curve's value at 1.
                if (_shakeTimer <= 0)
                {
                    _shakeTimer             = 0;
                    _label.color            = _originalLabelColor;
                }
                
                if (_label != null && _icon != null)
                {
                    if (_verticalShakeCurve != null)
                    {
                        // Progress runs from 0 to 1: with 0.275 s left, (0.55 − 0.275) / 0.55 =
                        // 0.5, and a curve value of 0.4 moves both by 10 units along x.
                        _label.rectTransform.anchoredPosition       = _originalLabelPosition + Vector2.right * SHAKE_MAGNITUDE * _verticalShakeCurve.Evaluate((SHAKE_TIME - _shakeTimer) / SHAKE_TIME);
                        _icon.rectTransform.anchoredPosition        = _originalIconPosition  + Vector2.right * SHAKE_MAGNITUDE * _verticalShakeCurve.Evaluate((SHAKE_TIME - _shakeTimer) / SHAKE_TIME);
                    }
                    if (_scaleCurve != null)
                        _icon.rectTransform.sizeDelta = _originalIconScale * _scaleCurve.Evaluate((SHAKE_TIME - _shakeTimer) / SHAKE_TIME);
                }
            }
        }
    }
}

/*
 * Collapses a layout row while its toggle is off by easing minHeight from the row's current height
 * toward 0 each frame. While the toggle is on, minHeight is -1, which LayoutElement treats as
 * unset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class ToggleableVerticalGroupItem : MonoBehaviour
    {
        [SerializeField]
        private Toggle _control;
        [SerializeField]
        private LayoutElement _layoutElement;

        private void Update()
        {
            if (_control != null && _layoutElement != null)
            {
                // A factor of deltaTime × 10 is about 0.17 at 60 fps, so roughly a sixth of the
                // height goes each frame.
                if (_control.isOn)
                    _layoutElement.minHeight = -1;
                else
                    _layoutElement.minHeight = Mathf.Lerp((_layoutElement.transform as RectTransform).sizeDelta.y, 0, Time.deltaTime * 10);
            }
        }
    }

}

/*
 * Shows an item icon that hides itself after a countdown: Setup hides it and zeroes the timer, and
 * Show sets the icon, restarts the timer from _visibilityTime and activates it. Calling Show while
 * it is visible restarts the full time.
 */
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class PurchasedItemFloatingUIItem : BaseFloatingUIItem
    {
        [SerializeField] private Image _itemIcon;

        private float _visibilityTimer;

        [SerializeField] private float _visibilityTime = 2.0f;

        /// <summary>
        /// A timer at zero means idle; the countdown deactivates the object once it drops to zero
        /// or below.
        /// </summary>
        private void Update()
        {
            if (_visibilityTimer > 0f)
            {
                _visibilityTimer -= Time.deltaTime;
                if (_visibilityTimer <= 0f)
                {
                    gameObject.SetGameObjectActive(false);
                }
            }
        }

        public override void Setup(Transform origin, bool dynamic = false)
        {
            base.Setup(origin, dynamic);

            _visibilityTimer = 0.0f;

            gameObject.SetGameObjectActive(false);
        }

        public void Show(string iconPath)
        {
            _visibilityTimer = _visibilityTime;

            _itemIcon.SetSprite(iconPath);

            gameObject.SetGameObjectActive(true);
        }
    }
}

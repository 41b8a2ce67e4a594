/*
 * Tracks a hit-point count and mirrors it on an array of icons, one icon per remaining point.
 * Fires DeathCallback when damage leaves HP at zero or below.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    public class HealthController : AvatarMonoBehaviour
    {
        [SerializeField] private GameObject[] _tempHealthIcons = null;

        public delegate void DeathCallbackHandler();
        public DeathCallbackHandler DeathCallback;

        private int _hp;
        
        public int HP
        {
            get
            {
                return _hp;
            }
            set
            {
                _hp = value;
                UpdateHealth();
            }
        }
        
        /// <summary>
        /// Each call takes one point. DeathCallback runs whenever HP is then zero or less, so hits
        /// after death call it again.
        /// </summary>
        public void ReceiveDamage()
        {
            HP--;

            if (HP <= 0 && DeathCallback != null)
            {
                DeathCallback();
            }
        }

        /// <summary>
        /// Hides every icon without changing _hp; the next HP assignment shows them again.
        /// </summary>
        public void HideHealth()
        {
            if (_tempHealthIcons != null &&
                _tempHealthIcons.Length > 0)
            {
                for (int i = 0; i < _tempHealthIcons.Length; i++)
                {
                    Utils.GameObjectUtils.SetGameObjectActive(_tempHealthIcons[i], false);
                }
            }
        }

        private void UpdateHealth()
        {
            if (_tempHealthIcons != null &&
                _tempHealthIcons.Length > 0)
            {
                for (int i = 0; i < _tempHealthIcons.Length; i++)
                {
                    // Icon i is active while _hp > i. With 3 icons and HP 2, icons 0 and 1 show
                    // and icon 2 hides.
                    Utils.GameObjectUtils.SetGameObjectActive(_tempHealthIcons[i], _hp > i ? true : false);
                }
            }
        }
    }
}

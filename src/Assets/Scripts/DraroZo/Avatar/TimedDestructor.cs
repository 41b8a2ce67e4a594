/*
 * Destroys its own game object after a serialized number of seconds. Start copies the duration
 * into the timer, and Update subtracts frame time only while counting down, so pausing keeps the
 * remaining time instead of resetting it.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public class TimedDestructor : AvatarMonoBehaviour
	{
        #region *** Editor Exposed ***
        [SerializeField]
		private float _destructionTime;
		private float _destructionTimer;
        [SerializeField]
        private bool _isCountingDown = true;
        #endregion

        #region *** Properties ***
        public bool IsCountingDown
        {
            get { return _isCountingDown; }
            set { _isCountingDown = value; }
        }
        #endregion


        #region *** Monobehaviour ***
        // Use this for initialization
        private void Start()
		{
			_destructionTimer = _destructionTime;
		}

		private void Update()
		{
			if(_isCountingDown)
            {
                _destructionTimer -= Time.deltaTime;
                // A zero or negative duration destroys the object on the first frame that counts
                // down.
                if (_destructionTimer <= 0)
                {
                    Destroy(gameObject);
                }
            }
		}
        #endregion
	}
}

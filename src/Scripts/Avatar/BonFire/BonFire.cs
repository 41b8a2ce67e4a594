/*
 * A tappable bonfire that alternates between an active phase (fire) and an inactive phase (smoke)
 * on a fixed repeating schedule read from _config. UpdateStatus aligns the rotation window to UTC
 * time counted from the configured start. It then toggles the fire and smoke objects and reports
 * the state and time left through BonFireUpdate. Interact plays a tap animation and restarts the
 * star particles. Update counts down a cooldown so repeated taps within
 * _starParticleInteractionInterval do not restart the particles.
 */
using DraroZo.Avatar.UI;
using System;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class BonFire : AvatarMonoBehaviour, IInteractable
    {
        #region Events

        public delegate void BonFireEventHandler(bool isActive, TimeSpan stateTimeRemaining);

        public event BonFireEventHandler BonFireUpdate;

        #endregion Events

        #region IInteractable Methods

        public int Priority
        {
            get { return _interactablePriority; }
        }

        public bool RequireMovement
        {
            get { return false; }
        }

		public bool AllowChainedInteractions
		{
			get { return true; }
		}

		public bool EndPreviousInteractionOnChainedInteractions
		{
			get { return true; }
		}

		public FeatureUnlockIdentifier RequiredProgressionId
        {
            get { return FeatureUnlockIdentifier.BONFIRE; }
        }

        #endregion IInteractable Methods

        #region Unity Lifecycle

        private void Awake()
        {
            GameObjectUtils.SetGameObjectActive(_fireParticleObject, true);
            GameObjectUtils.SetGameObjectActive(_smokeParticleObject, false);
        }

        private void Update()
        {
            if (_starParticleTimer > 0)
            {
                // Counts the star cooldown down each frame; TriggerAnimation replays the particles
                // only once the cooldown reaches zero or below.
                _starParticleTimer -= Time.deltaTime;
            }
        }

        private void OnDestroy()
        {
            LevelInstanceService.InstanceChangeBegan -= OnInstanceChangeBegan;
            _timesTappedWhenActive = 0;
        }

        #endregion Unity Lifecycle

        #region Public Methods

        public Vector3 GetInteractionPoint()
        {
            return transform.position;
        }

        public Vector3 GetPanningPoint()
        {
            return transform.position;
        }

        public void Interact(PermissionsType permissions)
        {
            // If either service is missing, a tap has no effect at all, not even the animation.
            if (_panelManager == null || _playerDataService == null)
            {
                return;
            }

            TriggerAnimation();
        }

        public void EndInteraction()
        {
        }

        #endregion Public Methods

        #region Private Members

        [SerializeField]
        private int _interactablePriority;

        [SerializeField]
        private GameObject _fireParticleObject;

        [SerializeField]
        private GameObject _smokeParticleObject;

        [SerializeField]
        private ParticleSystem _starParticles;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private float _starParticleInteractionInterval = 0.1f;

        private DateTime _currentRotationStartTime;
        private DateTime _nextRotationStartTime;

        private TimeSpan _stateTimeRemaining;

        private int _fullRotationLength;
        private int _activeTime;
        private const float UPDATE_INTERVAL = 1.0f;
        private float _updateTimer;
        private float _starParticleTimer;

        private bool _isActive;
        private bool _featureAvailable;
        private bool _initialized;

        private int _timesTappedWhenActive;

        #endregion Private Members

        #region Private Methods

        private void UpdateStatus()
        {
            if (_config == null)
            {
                return;
            }
            _updateTimer = UPDATE_INTERVAL;
            if (!_initialized)
            {
                _fullRotationLength = _config.BonFireSingleRotationLength;
                _activeTime = _config.BonFireActiveTime;
                // Finds the current rotation by counting whole rotations since the configured
                // start. With a 3600-second rotation and 7500 seconds elapsed, the double is
                // truncated first and then divided, so completedRotations is 2. The current
                // rotation therefore began at start + 7200 and the next begins at start + 10800.
                // _fullRotationLength must be non-zero or the integer division throws.
                double ellapsedSeconds = DateTime.UtcNow.Subtract(_config.BonFireRotationStartTime).TotalSeconds;
                int completedRotations = (int)ellapsedSeconds / _fullRotationLength;
                _currentRotationStartTime = _config.BonFireRotationStartTime.AddSeconds(completedRotations * _fullRotationLength);
                _nextRotationStartTime = _currentRotationStartTime.AddSeconds(_fullRotationLength);
                _initialized = true;
            }

            // Once the next start time is reached, the window moves forward by exactly one
            // rotation per call.
            if (DateTime.UtcNow >= _nextRotationStartTime)
            {
                _currentRotationStartTime = _nextRotationStartTime;
                _nextRotationStartTime = _currentRotationStartTime.AddSeconds(_fullRotationLength);
            }

            // The fire is active for the first _activeTime seconds of each rotation. Continuing
            // the example with 600 active seconds: at start + 7500 it has burned for 300 seconds,
            // so it is active with 300 seconds left. At start + 8000 it is inactive, with 2800
            // seconds until start + 10800.
            _isActive = DateTime.UtcNow.Subtract(_currentRotationStartTime).TotalSeconds <= _activeTime;
            if (_isActive)
            {
                _stateTimeRemaining = _currentRotationStartTime.AddSeconds(_activeTime).Subtract(DateTime.UtcNow);
            }
            else
            {
                _stateTimeRemaining = _nextRotationStartTime.Subtract(DateTime.UtcNow);
            }

            GameObjectUtils.SetGameObjectActive(_fireParticleObject, _isActive);
            GameObjectUtils.SetGameObjectActive(_smokeParticleObject, !_isActive);

            if (BonFireUpdate != null)
            {
                BonFireUpdate(_isActive, _stateTimeRemaining);
            }
        }

        private void TriggerAnimation()
        {
            if (_animator != null)
            {
                _animator.SetTrigger("Tap");
            }

            // Stop and Clear before Play make each tap restart the burst from nothing rather than
            // add to particles still alive. The timer then blocks another restart for the length
            // of the interval.
            if (_starParticles != null && _starParticleTimer <= 0)
            {
                _starParticles.Stop();
                _starParticles.Clear();
                _starParticles.Play();
                _starParticleTimer = _starParticleInteractionInterval;
            }
        }

        private void OnInstanceChangeBegan(InstanceType oldInstanceType, InstanceType newInstanceType)
        {
        }

        #endregion Private Methods
    }
}

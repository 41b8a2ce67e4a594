/*
 * Moves a projectile in a straight line from ShootTo's origin toward its target at a fixed speed,
 * then lets its particles fade before deactivating the object. Update runs two phases. The
 * projectile flies until it reaches the target or its range time runs out, then waits _disableTime
 * seconds before switching off. Reaching the target fires a particle burst and the hit callback;
 * running out of range only stops emission.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
    public partial class ProjectileTranslator : AvatarMonoBehaviour
    {
        [SerializeField]
        private float   _speed              = 24f;
        /// <summary>
        /// Maximum flight time. Start replaces it with the configured distance ÷ speed, e.g. 6 / 24
        /// = 0.25 s, so it acts as a range cap.
        /// </summary>
        [SerializeField]
        private float   _duration           = 0.25f;
        [SerializeField]
        private float   _disableTime        = 0.5f;
        [SerializeField]
        private float   _projectileYOffset  = 1.2f;

        private bool    _flying             = false;
        private float   _flyTime            = 0f;
        
        private bool    _disabling          = false;
        private float   _disableTimer       = 0f;

        private float   _timeToTarget;
        private Vector3 _origin;
        private Vector3 _target;
        private Vector3 _directionVector;
        
        private Action  _attackHitCallback;

        void Start()
        {
            if (_config != null && _config.CommonAreaConfig != null && _config.CommonAreaConfig.PlayerBattleConfig != null)
            {
                _speed      = _config.CommonAreaConfig.PlayerBattleConfig.ProjectileSpeed;
                _duration   = _config.CommonAreaConfig.PlayerBattleConfig.ProjectileDistance / _speed;
            }
            else
                Debug.LogWarning("Player Battle Config not found, using fallback value");
        }

        public void ShootTo(Vector3 origin, Vector3 target, Action attackHitCallback)
        {
            // Both ends are raised by the same offset, so the path runs parallel to the one
            // between the given points.
            _origin                 = origin + Vector3.up * _projectileYOffset;
            _target                 = target + Vector3.up * _projectileYOffset;
            transform.position      = _origin;

            Vector3 direction       = _target - _origin;

            _directionVector        = direction.normalized;

            ParticleSystem fxParticles              = gameObject.GetComponent<ParticleSystem>();
            if (fxParticles != null)
            {
                fxParticles.Play();
            }
            // Example: a target 12 units away at speed 24 gives 0.5 s. A zero-length shot gives 0
            // and hits on the next Update.
            _timeToTarget           = direction.magnitude / _speed;

            _attackHitCallback      = attackHitCallback;

            _flyTime                = 0f;
            _flying                 = true;
            // Clearing _disabling lets a reused projectile be fired again even if it is still
            // fading from the last shot.
            _disabling              = false;
        }
    
        void Update()
        {
            if (_flying)
            {
                _flyTime        += Time.deltaTime;

                // Clamping flyTime makes the position line below land exactly on the target on
                // this frame.
                if (_flyTime >= _timeToTarget)
                {
                    _flyTime        = _timeToTarget;

                    _flying         = false;
                    _disabling      = true;
                    _disableTimer   = 0f;
                    
                    ParticleSystem fxParticles              = gameObject.GetComponent<ParticleSystem>();
                    if (fxParticles != null)
                    {
                        fxParticles.Emit(20);
                        fxParticles.Stop();
                    }
                    
                    
                    if (_attackHitCallback != null)
                        _attackHitCallback();
                }

                // This is checked after the hit branch in the same frame. With a target time of
                // 0.5 s and a duration of 0.25 s, the projectile halts 6 units out and the
                // callback never runs. With 0.2 s the hit branch has clamped flyTime to 0.2, so
                // this stays false. If one long frame passes both times, the hit still counts but
                // the position is cut back to range.
                if (_flyTime >= _duration)
                {
                    _flyTime        = _duration;
                    
                    _flying         = false;
                    _disabling      = true;
                    _disableTimer   = 0f;

                    ParticleSystem fxParticles              = gameObject.GetComponent<ParticleSystem>();
                    if (fxParticles != null)
                    {
                        fxParticles.Stop();
                    }
                }

                // Position is recomputed from the origin and elapsed time, not accumulated: 0.1 s
                // at speed 24 puts it 2.4 units along the path.
                transform.position = _origin + _directionVector * (_flyTime * _speed);
            }
            else if (_disabling)
            {
                _disableTimer      += Time.deltaTime;
                // Keeps the object alive for _disableTime seconds after Stop so already-emitted
                // particles stay visible; after it deactivates, ShootTo must be called again.
                if (_disableTimer >= _disableTime)
                {
                    _disabling          = false;
                    gameObject.SetActive(false);
                }
            }  
        }
    }
}

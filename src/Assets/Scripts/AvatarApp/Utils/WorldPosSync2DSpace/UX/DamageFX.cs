/*
 * Shows hit effects driven by a damage stage counter. CauseDamage emits one particle,
 * DisplayDamage emits five and advances the stage, and DisplayDeath advances it and reveals the
 * death sprite. UpdateDamageStage shows the stage-1 object only at stage 1 and the stage-2 object
 * only at stage 2.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    public class DamageFX : AvatarMonoBehaviour
    {
        [SerializeField]
        private ParticleSystem  _damageParticleSystem;

        [SerializeField]
        private ParticleSystem  _damageStage1Particles;
        
        [SerializeField]
        private ParticleSystem  _damageStage2Particles;
        
        [SerializeField]
        private SpriteRenderer  _deathAnimator;

        [SerializeField]
        private const int _damageReceivedParticles = 5;
        
        [SerializeField]
        private const int _damageCauseParticles = 1;


        /// <summary>
        /// Rises by one per hit or death and is reset only in Awake. After two hits the stage-2
        /// effect shows; a third hit or a death reaches 3, which hides both.
        /// </summary>
        private int             _damageStage;

        void Awake()
        {
            _damageStage        = 0;
        }

        public void CauseDamage()
        {
            if (_damageParticleSystem != null)
                _damageParticleSystem.Emit(_damageCauseParticles);
        }

        public void DisplayDamage()
        {
            if (_damageParticleSystem != null)
                _damageParticleSystem.Emit(_damageReceivedParticles);
            _damageStage++;
            UpdateDamageStage();
        }

        public void DisplayDeath()
        {
            _damageStage++;
            UpdateDamageStage();
            _deathAnimator.gameObject.SetActive(true);
        }

        private void UpdateDamageStage()
        {
            if (_damageStage1Particles != null)
                _damageStage1Particles.gameObject.SetActive(_damageStage == 1 ? true : false);

            if (_damageStage2Particles != null)
                _damageStage2Particles.gameObject.SetActive(_damageStage == 2 ? true : false);
        }
    }
}

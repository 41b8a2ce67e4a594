/*
 * Minion that registers an idle and an attack behaviour. Its current target properties can be set
 * only from within this class.
 */
using DraroZo.Avatar.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class PricklerMinion : BaseMinion
    {
        private const string FALLBACK_BOMB_PATH = "Prefabs/Items/Item_PricklerBomb";
        private const float TARGET_EVALUATION_INTERVAL = 1f;

        public Transform CurrentTargetTransform { get; private set; }
        public AvoidMinionsBehaviour CurrentTargetNPCBehaviour { get; private set; }
        public CharacterIdentifier CurrentTargetId { get; private set; }
        

        private float _targetEvaluationTimer = 0f;

        protected override void OnServerUpdate()
        {
        }

        protected override void SetupBehaviours()
        {
            // The IDLE and ENEMY_ATTACK identifiers map to the prickler's own behaviour types.
            TryAddBehaviour<PricklerIdleBehaviour>(NPCBehaviourIdentifier.IDLE);
            TryAddBehaviour<PricklerAttackBehaviour>(NPCBehaviourIdentifier.ENEMY_ATTACK);
        }
    }
}

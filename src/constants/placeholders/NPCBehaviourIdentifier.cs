/*
 * Behaviour states for NPCs; NONE is -1, so IDLE takes zero and is the default value.
 */
namespace DraroZo.Avatar
{
    public enum NPCBehaviourIdentifier : int
    {
        NONE = -1,
        IDLE,
        TRADING,
        ONBOARDING,
        FOLLOWING,
        UNUSED_ID,
        CLUCKER_SPAWN_EGG,
        CLUCKER_DANCE,
        QUEST_PREWARM,
        QUEST_PROLOGUE,
        QUEST_ACTIVE,
        PATROLLING,
        MOVING_TO_TARGET,
        ENEMY_ATTACK,
        ENEMY_DAMAGE,
        ENEMY_ESCAPE,
        ENEMY_DIE,
        ENEMY_SPECIAL,
        GRABBER_MOVE_NEXT_TO_TARGET,
        GRABBER_MOVE_ONTO_TARGET,
        /// <summary>
        /// Fixed at 20, which skips 19, the value that would otherwise follow
        /// GRABBER_MOVE_ONTO_TARGET at 18; BUILDER, AVOID_MINIONS and COMMON_TOWN then take 21 to
        /// 23.
        /// </summary>
        UNUSED_ID_2 = 20,
        BUILDER,
        AVOID_MINIONS,
        COMMON_TOWN
    }
}

/*
 * Keys for tunable minion stats; NONE is zero, so a default-initialised field selects no stat.
 */
namespace DraroZo.Avatar
{
    public enum MinionStatIdentifier
    {
        NONE,
        SPEED,
        HEALTH,
        HEALTH_REGENERATION,
        INITIAL_ACTION_DELAY,
        DEFAULT_ACTION_DELAY,
        MAX_ACTIONS,
        DETECTION_RANGE,
        FORGET_RANGE,
        ATTACK_RANGE
    }
}

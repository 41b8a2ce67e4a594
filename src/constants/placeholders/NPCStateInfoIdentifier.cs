/*
 * Keys for per-NPC state entries, with NONE as the zero default.
 */
namespace DraroZo.Avatar
{
    public enum NPCStateInfoIdentifier : int
    {
        NONE,
        PREWARM_TIME,
        CURRENT_QUEST,
        REMAINING_ACTIONS,
        LAST_ACTION_TIME,
        CURRENT_TARGET,
        ACTIONS_TAKEN
    }
}

/*
 * Quest dependency kinds numbered 1 to 7; a default zero value names none of them.
 */
namespace DraroZo.Avatar
{
    public enum QuestDependencyIdentifier : int
    {
        QUEST_COMPLETED = 1,
        PREVIOUSLY_COMPLETED_QUEST,
        QUEST_NOT_COMPLETED,
        MILESTONE_REACHED,
        ONBOARDING_QUEST_COMPLETED,
        PLAYER_IDLE,
        QUEST_VIEWED,
    }
}

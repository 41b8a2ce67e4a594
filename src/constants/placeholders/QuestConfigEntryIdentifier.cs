/*
 * Quest config entry keys numbered from 1, so zero matches no named member.
 */
namespace DraroZo.Avatar
{
    public enum QuestConfigEntryIdentifier : int
    {
        NPC_ID = 1,
        RANDOMIZED,
        SETTING_PREWARM_DURATION,
        DIALOGUE,
        RANDOMIZED_ITEM_COUNT,
        PROLOGUE,
    }
}

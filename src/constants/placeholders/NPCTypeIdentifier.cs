/*
 * Distinguishes NPC types, with NONE at zero and QUEST_GIVER at one.
 */
namespace DraroZo.Avatar
{
    public enum NPCTypeIdentifier
    {
        NONE,
        QUEST_GIVER
    }
}

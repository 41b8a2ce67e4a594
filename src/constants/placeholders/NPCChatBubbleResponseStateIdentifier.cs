/*
 * Stages of the delays in an NPC chat bubble reply, starting from NONE at zero.
 */
namespace DraroZo.Avatar
{
    public enum NPCChatBubbleResponseStateIdentifier
    {
        NONE,
        REACTION_DELAY,
        TYPING_DELAY,
        AFTER_SEND_DELAY
    }
}

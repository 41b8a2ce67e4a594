/*
 * Answers an NPC dialogue can receive, with NONE as the zero default.
 */
namespace DraroZo.Avatar
{
    public enum NPCAnswerIdentifier : int
    {
        NONE,
        CONTINUE,

        // quest-select answers
        ACCEPT,
        DECLINE,
        IGNORE,

        // quest-offer answers
        ACCEPT_OFFER
    }
}

/*
 * Quest status stages; PREWARMING is zero, so it is the default.
 */
namespace DraroZo.Avatar
{
    public enum QuestStatusIdentifier
    {
        PREWARMING,
        PROLOGUE,
        IN_PROGRESS,
    }
}

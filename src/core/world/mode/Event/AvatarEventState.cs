/*
 * Event states with explicit values, from NONE at 0 up to COMPLETE at 3.
 */
namespace DraroZo.Avatar.Events
{
    public enum AvatarEventState
    {
        NONE = 0,
        PREWARM = 1,
        ACTIVE = 2,
        COMPLETE = 3
    }
}

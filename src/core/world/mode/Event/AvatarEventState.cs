namespace DraroZo.Avatar.Events
{
    public enum AvatarEventState
    {
        PREWARM = 1,
        ACTIVE = 2,
        COMPLETE = 3
    }
}

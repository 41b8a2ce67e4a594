namespace DraroZo.Avatar.Core
{
    /// <summary>
    /// Numbers of seconds in the units of time that the timers convert between.
    /// </summary>
    public static class SecondValueIdentifier
    {
        public const int SECONDS_PER_MINUTE = 60;
    }
}

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Defines the intended behaviour when the same audio event happens
    /// more than once at the same time. 
    /// </summary>
    public enum AudioEventDuplicateActionIdentifier
    {
        OVERLAY,
        RESET,
        IGNORE
    }
}

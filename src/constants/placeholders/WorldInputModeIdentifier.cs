namespace DraroZo.Avatar
{
    /// <summary>
    /// Represents the three different world input modes. May be used for querying the
    /// current mode, to determine desired behavior or controls visibility.
    /// </summary>
    public enum WorldInputModeIdentifier
    {
        NONE,
        CHARACTER_CONTROL,
        OBJECT_CONTROL,
        MINIGAME_CONTROL,
        CAMERA_CONTROL
    }
}

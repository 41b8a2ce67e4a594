namespace DraroZo.Server.Model
{
    /// <summary>
    /// Identifies the presence state of a player.
    /// </summary>
    public enum PlayerPresenceState
    {
        CONNECTED = 1,
        NOT_USED = 0,
        DISCONNECTED = -1,
        TIMED_OUT = -2,
        ERROR = -10,
        NOT_FOUND = -11
    }
}

namespace DraroZo.Services.Shared.Identifiers
{
    /// <summary>
    /// The action of a presence message (AvatarMessageCode.Presence): which list of player profiles it carries.
    /// </summary>
    public enum PresenceUpdateIdentifier
    {
        ONLINE_PLAYERS = 0,
        RECENT_PLAYERS = 1
    }
}

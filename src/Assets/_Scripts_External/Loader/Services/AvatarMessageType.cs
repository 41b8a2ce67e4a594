namespace DraroZo.Server
{
    /// <summary>
    /// Identifies the type of the custom message.
    /// </summary>
    public enum AvatarMessageType : byte
    {
        Request = 1,
        Response = 2,
        Event = 3
    }
}

/*
 * Connection states of a social platform, with NOT_INITIALIZED as the zero default.
 */
namespace DraroZo.Avatar
{
    public enum SocialPlatformStatus
    {
        NOT_INITIALIZED,
        INITIALIZED,
        CONNECTED,
        DISCONNECTED
    }
}

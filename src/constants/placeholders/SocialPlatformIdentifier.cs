/*
 * Social platform identifiers, with FACEBOOK at zero as the default value.
 */
namespace DraroZo.Avatar
{
    public enum SocialPlatformIdentifier
    {
        FACEBOOK,
        LINE,
        WE_CHAT
    }
}

/*
 * Contract for a social platform backend: availability can be toggled, and it initializes,
 * connects and disconnects. Status changes are raised together with the platform identifier.
 */
using DraroZo.Avatar;

namespace DraroZo.Services
{
    public delegate void SocialPlatformEventHandler(SocialPlatformIdentifier platformIdentifier, SocialPlatformStatus status);

    public interface ISocialPlatformProvider
    {
        event SocialPlatformEventHandler SocialPlatformStatusChanged;

        bool IsPlatformAvailable { get; }
        bool IsConnected { get; }
        void Initialize();
        void Connect();
        void Disconnect();
        void TogglePlatform(bool isAvailable);
    }
}

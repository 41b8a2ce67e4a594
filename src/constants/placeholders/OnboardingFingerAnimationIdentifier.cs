/*
 * Animation states for the onboarding finger, with IDLE as the zero default.
 */
namespace DraroZo.Avatar
{
    public enum OnboardingFingerAnimationIdentifier
    {
        IDLE,
        HELD,
        TAP,
        POINT
    }
}

namespace DraroZo.Avatar
{
    public enum OnboardingQuestEventTypeIdentifier
    {
        CLICK_GUIDE,
        DIALOG,
        ONBOARDING_WORLD_EVENT, // has to be checked manually by the server, since we listen to multiple events
        NPC_COMMENT
    }
}

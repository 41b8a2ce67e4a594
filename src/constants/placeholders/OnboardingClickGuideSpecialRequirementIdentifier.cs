namespace DraroZo.Avatar
{
    /// <summary>
    /// Enumerates possible special requirements for onboarding click guide steps.
    /// </summary>
    public enum OnboardingClickGuideSpecialRequirementIdentifier
    {
        NONE,
        BLOCK,
        APPLIED_PAINTING,
        PLAYER_HARVESTING,
        HINTS_POPUP_OPEN,
        HINTS_POPUP_CLOSED,
        CURRENT_PANEL_ACTIVE,
        CURRENT_PANEL_INACTIVE,
        UI_STATE_SYNC_PENDING,
        UI_STATE_SYNC_NOT_PENDING,
        NPC_CHAT_ACTIVE,
        NPC_CHAT_INACTIVE
    }
}

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Describes the different event types.
    /// </summary>
    public enum AvatarEventType
    {
        NONE = 0,
        
        PLAYER_TOWN_BATTLE = 1,
        PLAYER_TOWN_SARAH = 2,
        PLAYER_TOWN_NPC_QUEST = 3,

        // client-only events will have IDs > 100, since onboarding is not sent back via webservices
        ONBOARDING_SAVE_NPC = 100,
        ONBOARDING_ASK_NAME,
        ONBOARDING_INTERACT,
        ONBOARDING_SPAWN_NPC,
        ONBOARDING_TRIGGER_QUEST,
        ONBOARDING_ROCK_HARVEST,
        ONBOARDING_SHOW_POPUP,
        ONBOARDING_TILE_PAINTING,
        ONBOARDING_SHOW_CUTSCENE
    }
}

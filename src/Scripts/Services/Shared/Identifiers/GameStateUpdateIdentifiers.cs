namespace DraroZo.Services.Shared.Identifiers
{
    /// <summary>
    /// The action of a game state update: the ActionId of a GameStateUpdateRequestMessage (client to server,
    /// AvatarMessageCode.GameStateUpdateReadStatic) and of the ActionPayloadEventMessage the server answers with
    /// (AvatarMessageCode.GameState).
    /// </summary>
    public enum GameStateUpdateIdentifiers
    {
        MILESTONE = 0,
        PLAYER_NAME = 1,
        PERSONAL_QUOTE = 2,
        AVATAR_ID = 3,
        CUSTOMIZATION_ID = 4,
        ONBOARDING_QUEST_ADD = 5,
        ONBOARDING_QUEST_UPDATE = 6,
        ONBOARDING_QUEST_COMPLETE = 7,
        ONBOARDING_QUEST_REMOVE = 8,
        EXPERIENCE_AND_LEVEL = 9,
        PROFILE_BACKGROUND = 10,
        STATUS = 11,
        UNLOCKED_AREAS = 12,
        ONGOING_QUEST_ADD = 13,
        ONGOING_QUEST_REMOVE = 14,
        QUEST_COMPLETE = 15
    }
}

/*
 * Names the integer keys of a town data update message's parameters. Each value is written out, so
 * a key keeps its number even if members are reordered, and changing a number changes which key
 * the message carries.
 */
namespace DraroZo.Services.Shared
{
    /// <summary>
    /// The keys of a TownDataUpdateRequestMessage's parameters (AvatarMessageCode.UpdateTownDataRequest).
    /// </summary>
    public enum TownDataParameterIdentifier
    {
        OBJECT_ID = 0,
        OBJECT_TYPE = 1,
        OBJECT_AMOUNT = 2,
        OBJECT_ROTATION = 3,
        OBJECT = 4,
        INITIAL_STATE = 5,
        SINGLE_TILE = 6,
        MULTI_TILE = 7,
        POSITION = 8,
        LOOT_POSITION = 9,
        PLACER_ID = 10,
        PLAYER_LEVEL = 11,
        SENDER_NAME = 12,
        SENDER_AVATAR_ID = 13,
        MESSAGE = 14,
        GIFT_OPEN = 15,
        HAT_ID = 16,
        MASK_ID = 17,
        MINIGAME_ID = 18,
        ACTIVE_LURES = 19,
        FISHES_IN_THE_POND = 20,
        LAST_PASSIVE_FISH_SPAWN = 21
    }
}

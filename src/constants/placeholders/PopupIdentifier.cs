/*
 * Popup identifiers in numbered blocks, in which values count up from each block's explicit start.
 */
namespace DraroZo.Avatar
{
    public enum PopupIdentifier : int
    {
        NONE,
        HINT_ITEM,
        HINT_TILE_PAINTING,
        HINT_MOVEMENT,
        HINT_JOURNAL,

        EXPANSION_AREA = 50,
        QUEST_INFO,
        DISCARD_QUEST,

        SOCIAL_INTERACTION = 100,

        CLOSE_APP = 200,

        MAX_LURES = 300,
        FISHING_TUTORIAL_LURE = 400,
        /// <summary>
        /// Counts on from 400, so BOBBER is 401, QTE 402 and RARITY 403.
        /// </summary>
        FISHING_TUTORIAL_BOBBER,
        FISHING_TUTORIAL_QTE,
        FISHING_TUTORIAL_RARITY,
    }
}

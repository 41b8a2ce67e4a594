/*
 * Names the minigames, with NONE as the zero, and therefore default, value.
 */
namespace DraroZo.Avatar
{

    public enum MinigameIdentifier
    {
        NONE,
        FISHING,
        COOP_ICE_MINING
    }
}

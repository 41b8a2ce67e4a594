/*
 * Identifies the kind of placeholder, from item to fishing minigame; NONE is zero and the default.
 */
namespace DraroZo.Avatar
{
    public enum PlaceholderTypeIdentifier
    {
        NONE,
        ITEM,
        STATUE,
        BUILDING,
        HARVESTABLE,
        MINIGAME_GENERIC,
        FISHING_MINIGAME
    }
}

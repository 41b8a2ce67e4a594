/*
 * Unlock categories, with NONE at zero as the default value.
 */
namespace DraroZo.Avatar
{
    public enum UnlockCategoryIdentifier
    {
        NONE,
        BUILDING,
        BUILDING_LEVEL,
        NPC,
        AREA,
        FEATURE
    }
}

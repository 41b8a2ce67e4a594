/*
 * Quest categories, with NONE at zero and therefore the default value.
 */
namespace DraroZo.Avatar
{
    public enum QuestCategoryIdentifier
    {
        NONE,
        ONBOARDING,
        TRADING,
        CUSTOMIZATION,
        FIND_NPC
    }
}

/*
 * Kinds of onboarding quest condition, from building level to lifetime production; NONE is zero
 * and the default.
 */
namespace DraroZo.Avatar
{
    public enum OnboardingQuestConditionTypeIdentifier
    {
        NONE,
        BUILDING_LEVEL,
        MILESTONE,
        ITEM_AMOUNT,
        CURRENT_AREA,
        QUEST_STATUS,
        PLAYER_LEVEL,
        ONBOARDING_QUEST_STATUS,
        AREA_UNLOCK_STATUS,
        HAS_ROOM_FOR_BUILDING,
        BUILDING_LIFETIME_PRODUCTION,
    }
}

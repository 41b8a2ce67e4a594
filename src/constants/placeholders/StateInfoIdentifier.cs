/*
 * Keys for stored state entries, in which the six sale slots take the values 3 to 8.
 */
namespace DraroZo.Avatar
{
    public enum StateInfoIdentifier : int
    {
        NONE,
        BUILD_TARGET,
        CURRENT_PRODUCTION,
        SALE_SLOT_1,
        SALE_SLOT_2,
        SALE_SLOT_3,
        SALE_SLOT_4,
        SALE_SLOT_5,
        SALE_SLOT_6,
        BUILDER,
        REPLENISHABLE_RESOURCE_COUNT,
        UNCOLLECTED_XP_ID,
        PLACEMENT_TIME,
        BOOST_START_TIME,
        LIFETIME_PRODUCTION,

        /// <summary>
        /// Jumps to 20 after LIFETIME_PRODUCTION at 14, which leaves 15 to 19 unassigned; TARGET_ID
        /// is 21 and CANS_REMAINING is 22.
        /// </summary>
        ANIMAL_AMOUNT = 20,
        TARGET_ID,
        CANS_REMAINING
    }
}

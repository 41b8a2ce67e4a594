/*
 * NONE is -1, so the default zero value is GACHA_TIER_LOW.
 */
namespace DraroZo.Avatar
{
    public enum RewardBoxIdentifier : int
    {
        NONE = -1,

        GACHA_TIER_LOW,
        GACHA_TIER_MED,
        GACHA_TIER_HIGH,
        REWARD_BOX_GENERIC
    }
}

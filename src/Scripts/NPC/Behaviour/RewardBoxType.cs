namespace DraroZo.Avatar
{
    /// <summary>
    /// Reward box types (RewardBoxContentTuple.RewardBoxType) of the reward screen: the gift box of a quest's rewards.
    /// </summary>
    public static class RewardBoxType
    {
        public const int GIFT_BOX = 4;
    }
}

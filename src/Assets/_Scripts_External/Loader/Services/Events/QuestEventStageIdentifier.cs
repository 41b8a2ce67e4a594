namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Identifies the state of the current event instance.
    /// </summary>
    public enum QuestEventStageIdentifier
    {
        NONE = 0,
        NPC_ARRIVED = 1,
        QUEST_DECLINED = 2,
        QUEST_ONGOING = 3,
        COOLDOWN = 4
    }
}

namespace DraroZo.Avatar
{
    /// <summary>
    /// Describes topic based quest parameter lists that will be cleaned up with the release of the NPC System
    /// update. After that, the quest can still holt dependencies, but the config doesn't become this weirdly
    /// structured any more.
    /// </summary>
    public enum QuestParameterTypeIdentifier : int
    {
        NONE,        
        CONFIG,
        OBJECTIVE,
        REWARD,
        STATUS_DEPENDENCY,
        BUILDING_LEVEL_DEPENDENCY,
        RESOURCE_DEPENDENCY,
    }
}

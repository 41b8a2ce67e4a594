namespace DraroZo.Services.Client
{
    /// <summary>
    /// Identifies the type of an instance.
    /// </summary>
    public enum InstanceType
    {
        UNKNOWN = 0,
        HOME = 1,
        COMMON = 2,
        NPC = 3,
        PLAYER = 4,
        PUBLIC = 5
    }
}

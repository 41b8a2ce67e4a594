/// <summary>
/// The subsystem a debug message comes from; DebugUtils colour codes the messages by it.
/// </summary>
public enum DebugIdentifier
{
    LEVEL_INSTANCE,
    MESSAGING_SYSTEM,
    PLAYER_DATA,
    NPC_SYSTEM
}

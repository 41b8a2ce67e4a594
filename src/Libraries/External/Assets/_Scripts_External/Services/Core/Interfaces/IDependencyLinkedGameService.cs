namespace DraroZo.Services
{
    /// <summary>
    /// A game service whose status changes drive the ServiceManager's sequential online chain
    /// (scene control, player data, messaging, multiplayer): its StatusChanged is linked to the manager.
    /// </summary>
    public interface IDependencyLinkedGameService : IGameService
    {
    }
}

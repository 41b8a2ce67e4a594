namespace DraroZo.Services
{
    /// <summary>
    /// A service of the game group: initialized once the first session info arrives and
    /// reachable from the scenes through ServiceManager.GetGameService.
    /// </summary>
    public interface IGameService : IService
    {
    }
}

namespace DraroZo.Services
{

    /// <summary>
    /// Requires the consuming service to implement IService and to request using the enabled services parameter.
    /// </summary>
    public interface IRequireAppStateUpdate : IService
    {
        void OnApplicationPaused(bool isPaused);
        void OnApplicationQuit();
    }
}

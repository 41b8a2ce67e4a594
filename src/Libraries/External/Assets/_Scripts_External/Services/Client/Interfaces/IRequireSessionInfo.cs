namespace DraroZo.Services.Client.Internal
{
    public interface IRequireSessionInfo : IService //NOTE IService required, because the container will explicitly cast on Serves.
    {
        void OnSessionInfoReceived(SessionInfo sessionInfo, bool initial);
    }
}

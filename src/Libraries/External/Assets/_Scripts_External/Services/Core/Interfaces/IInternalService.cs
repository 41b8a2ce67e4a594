namespace DraroZo.Services
{
    /// <summary>
    /// A service of the internal group (analytics, server proxy): goes online once the identity is known,
    /// the ServiceManager looks these up in its internal container.
    /// </summary>
    public interface IInternalService : IService
    {
    }
}

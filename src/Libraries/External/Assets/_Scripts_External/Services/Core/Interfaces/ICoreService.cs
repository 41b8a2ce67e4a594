namespace DraroZo.Services
{
    /// <summary>
    /// A service of the core group (identity, version check, cache, cloud data): created and initialized first,
    /// the ServiceManager looks these up in its core container.
    /// </summary>
    public interface ICoreService : IService
    {
    }
}

namespace DraroZo.Services.Shared.Core
{
    public delegate void CacheEventHandler();

    /// <summary>
    /// A core service that keeps serialized data between sessions, by file name.
    /// </summary>
    public interface ICacheService : ICoreService
    {
        event CacheEventHandler CacheCleared;

        bool WriteToCache<T>(string fileName, T data);
        T ReadFromCache<T>(string fileName);
        void DeleteFromCache(string fileName);
        void ClearCache();
    }
}

/*
 * Service hook that receives the previous and current game version strings.
 */
namespace DraroZo.Services
{
    public interface IRequireGameVersionMerge : IService
    {
        void OnMergeGameVersions(string previousVersion, string currentVersion);
    }
}

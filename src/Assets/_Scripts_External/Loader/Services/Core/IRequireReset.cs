/*
 * Service contract with a single parameterless reset hook, OnResetData.
 */
namespace DraroZo.Services
{
    public interface IRequireReset : IService
    {
        void OnResetData();
    }
}

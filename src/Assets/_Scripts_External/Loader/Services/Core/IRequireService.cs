namespace DraroZo.Services
{
    /// <summary>
    /// Requires the implementing class to be IService and allows to link another IService to it.
    /// </summary>
    public interface IRequireService<ServiceType> where ServiceType : IService
    {
        void LinkService(ServiceType service);
    }
}

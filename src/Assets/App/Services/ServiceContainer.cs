namespace DraroZo.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DraroZo.Services.Utils;

    /// <summary>
    /// Service container that handles all currently present services.
    /// </summary>
    public class ServiceContainer
    {
        /// <summary>
        /// Registered services.
        /// </summary>
        private Dictionary<Type, IService> _services;

        /// <summary>
        /// Initializes a new instance of the <see cref="DraroZo.Services.ServiceContainer"/> class.
        /// </summary>
        public ServiceContainer()
        {
            _services = new Dictionary<Type, IService>();
        }

        /// <summary>
        /// Gets the amount of services.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get { return _services.Count; } }

        /// <summary>
        /// Initializes every service registered, called when game starts up.
        /// </summary>
        public void Initialize()
        {
            var serviceList = new List<IService>(_services.Values);
            serviceList.Sort((serviceA, serviceB) => ServiceUtils.GetInitializationPriority(serviceB).CompareTo(ServiceUtils.GetInitializationPriority(serviceA)));
            foreach (IService service in serviceList)
            {
                service.Initialize();
            }
        }

        /// <summary>
        /// Goes trough services, configures for and starts online mode.
        /// </summary>
        public void GoOnline()
        {
            foreach (IService service in _services.Values)
            {
                service.GoOnline();
            }
        }

        /// <summary>
        /// Goes trough services, configures for and starts offline mode.
        /// </summary>
        public void GoOffline()
        {
            foreach (IService service in _services.Values)
            {
                service.GoOffline();
            }
        }

        /// <summary>
        /// Gets the service of given type.
        /// </summary>
        /// <typeparam name="ServiceType">Specific service to get with type.</typeparam>
        public ServiceType GetService<ServiceType>() where ServiceType : IService
        {
            var type = typeof(ServiceType);
            IService serv = null;
            if (_services.ContainsKey(type) && _services.TryGetValue(type, out serv))
            {
                return (ServiceType)_services[type];
            }

            foreach (var entry in _services)
            {
                if (entry.Key.IsAssignableFrom(type))
                {
                    serv = entry.Value;
                }
            }

            if (serv != null)
            {
                return (ServiceType)serv;
            }

            return default(ServiceType);
        }

        /// <summary>
        /// Returns a list of currently available services.
        /// </summary>
        /// <returns>The services.</returns>
        public List<IService> GetServices()
        {
            return new List<IService>(_services.Values);
        }

        /// <summary>
        /// Adds the service to service container.
        /// </summary>
        /// <param name="service">Service to be added.</param>
        public void AddService(IService service) {
            _services.Add(service.GetIType(), service);
        }

        /// <summary>
        /// Removes the service from service container.
        /// </summary>
        /// <param name="service">Service to be removed.</param>
        public void RemoveService(Type type) {
            _services.Remove(type);
        }
    }
}

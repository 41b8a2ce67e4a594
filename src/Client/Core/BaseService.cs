/*
 * Abstract base for services: subclasses implement the lifecycle calls and GetIType, then call
 * ChangeStatus, which stores the status and raises StatusChanged with it and GetIType's result
 * when anyone subscribed.
 */
using System;

namespace DraroZo.Services
{
    public abstract class BaseService : IService
    {
        protected ServiceStatus _status;
        public ServiceStatus Status { get { return _status; } }

        public event ServiceStatusEventHandler StatusChanged;

        public abstract void Initialize ();

        public abstract void GoOnline ();

        public abstract void GoOffline ();

        public abstract Type GetIType ();

        protected void ChangeStatus (ServiceStatus status)
        {
            _status = status;
            if (StatusChanged != null)
            {
                StatusChanged (_status, GetIType ());
            }
        }
    }
}

/*
 * Base service contract: Initialize, GoOnline and GoOffline, a Status that ranges over
 * NOT_INITIALIZED, OFFLINE, GOING_ONLINE and ONLINE, and a StatusChanged event that also passes a
 * Type.
 */
using System;

namespace DraroZo.Services{
    
    public delegate void ServiceStatusEventHandler(ServiceStatus status, Type type);
    
    public enum ServiceStatus
    {
        NOT_INITIALIZED,
        OFFLINE,
        GOING_ONLINE,
        ONLINE
    }

    public interface IService
    {
        event ServiceStatusEventHandler StatusChanged;

        ServiceStatus Status { get; }

        void Initialize();
        void GoOnline();
        void GoOffline();
        
        /// <summary>
        /// Returns the class' type.
        /// </summary>
        Type GetIType();
    }
}

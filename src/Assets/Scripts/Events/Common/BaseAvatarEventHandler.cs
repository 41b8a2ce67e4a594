using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar.Events
{
    public abstract class BaseAvatarEventHandler : NetworkedAvatarMonoBehaviour
    {
        [SyncVar]
        protected bool _eventActive = default;

        protected abstract AvatarEventType EventType { get; }

        protected Dictionary<Guid, BaseAvatarEvent> _currentEvents = new Dictionary<Guid, BaseAvatarEvent>();


        #region NETWORK MONOBEHAVIOUR

        protected override void SetupAsClient(bool localClientReady)
        {

        }


        protected override void SetupAsLocalClient()
        {

        }


        protected override void SetupAsServer()
        {

        }


        protected override void OnClientUpdate()
        {

        }


        protected override void OnServerUpdate()
        {

        }

        #endregion // NETWORK MONOBEHAVIOUR




        public void Init()
        {
            Cleanup();
            _currentEvents = new Dictionary<Guid, BaseAvatarEvent>();
            OnInitialize();
        }


        protected abstract void OnInitialize();


        /// <summary>
        /// Called when this event manager should stop all current event processing.
        /// Event data should be removed and all events should call their respective cleanup methods.
        /// </summary>
        public virtual void Cleanup()
        {
            foreach(BaseAvatarEvent evt in _currentEvents.Values)
            {
                evt.Cleanup();
            }

            _currentEvents.Clear();
        }


        /// <summary>
        /// Assigned to the Update on a mono behaviour, this contains the guts of the logic that
        /// is constantly ticked when the owner is active and initialized.
        /// </summary>
        public virtual void Process()
        {

        }


        /// <summary>
        /// Checks all the active events. If any are active, this returns true.
        /// </summary>
        public virtual bool IsEventActive()
        {
            // If we don't have any events, return false
            if (_currentEvents == null)
                return false;

            // Check if any events are active
            foreach(BaseAvatarEvent evt in _currentEvents.Values)
            {
                if (evt.Active)
                    return true;
            }

            // No events are active
            return _eventActive;
        }
    }
}

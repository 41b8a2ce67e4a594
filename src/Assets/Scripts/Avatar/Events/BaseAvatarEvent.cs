using System;
using DraroZo.Services.Shared;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// BaseAvatarEvent  - Base class for all events
    /// </summary>
    public abstract class BaseAvatarEvent
    {
        #region Core Functionality

	    protected readonly EventManager         _eventManager;
	    protected readonly BaseAvatarEventHandler   _eventHandler;

		protected BaseEventStateData    _stateData           { get; set; }
        public Guid                     UniqueId             => _stateData.UniqueId;
        
        public AvatarYieldInstruction PrewarmYieldInstruction { get; protected set; }
        public AvatarYieldInstruction ActiveYieldInstruction { get; protected set; }
        
        public virtual bool Active => _stateData != null && _stateData.EventState == AvatarEventState.ACTIVE;
        
        /// <summary>
        /// Cleanup - Cleanup for the avatar event.
        /// </summary>
        public abstract void Cleanup();
        
		/// <summary>
		/// BeginEvent -- Called when the event is being initialized and made active
		/// </summary>
		public virtual void BeginEvent()
	    {
		    _stateData.ChangeState(AvatarEventState.ACTIVE);
	    }
	    
	    /// <summary>
	    /// EndEvent -- Called when the event is no longer active and is now inactive
	    /// </summary>
	    public virtual void EndEvent() => _stateData.ChangeState(AvatarEventState.COMPLETE);

		public BaseAvatarEvent(EventManager eventManager, BaseAvatarEventHandler eventHandler, BaseEventStateData stateData )
        {
            _eventManager  = eventManager;
            _eventHandler = eventHandler;
            _stateData     = stateData;
        }

        #endregion
    }
}

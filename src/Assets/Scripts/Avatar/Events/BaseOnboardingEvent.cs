using System;
using DraroZo.Avatar.UI;
using DraroZo.Services.Shared;
using UnityEngine;
using UnityEngine.AI;
using DraroZo.Services.Client;
using Random = UnityEngine.Random;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Base class for every individual onboarding event.
    /// </summary>
    public abstract class BaseOnboardingEvent : BaseAvatarEvent
    {
        protected int                       _targetId;
        protected int                       _targetAction;

        public BaseOnboardingEvent(int targetId, int targetAction, EventManager eventManager,
            OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(eventManager, eventHandler, stateData)
        {
            _targetId = targetId;
            _targetAction = targetAction;
            ActiveYieldInstruction = new AvatarYieldInstruction(() => _stateData.CurrentStage < _stageAmount);
        }
        
        #region Stage logic
        
        protected OnboardingEventData _stateData
        {
            get { return base._stateData as OnboardingEventData;}
            set { base._stateData = value; }
        }

        protected abstract int _stageAmount { get; }
        
        /// <summary>
        /// BeginEvent -- Handle event start -- Configure UI / Play sounds / etc. Coroutines can be used to Progress stages
        /// </summary>
        public override void BeginEvent()
        {
            base.BeginEvent();
            SetStage(0);
        }

        /// <summary>
        /// Sets current stage to specified value and notifies of a stage change
        /// </summary>
        protected void SetStage(int stage)
        {
            _stateData.CurrentStage = stage;
            HandleStageChange();
        }
        
        /// <summary>
        /// Gets called every time stage is changed, override in derived classes to implement logic.
        /// </summary>
        protected virtual void HandleStageChange() {}
        
        #endregion
    }
}

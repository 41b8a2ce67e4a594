using System;
using DraroZo.Avatar.Events;
using UnityEngine;
using UnityEngine.AI;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Event designed for handling player name selection during onboarding
    /// </summary>
    public class OnboardingAskNameEvent : BaseOnboardingEvent
    {
        public OnboardingAskNameEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }

        protected override int _stageAmount => 1;
                
        /// <summary>
        /// BeginEvent -- Handle event start -- Configure UI / Play sounds / etc. Coroutines can be used to Progress stages
        /// </summary>
        public override void BeginEvent()
        {
            base.BeginEvent();
            
            _eventManager.PanelManager.ShowUsernameDialogPanel(() => _stateData.CurrentStage++);
        }
        
        public override void Cleanup()
        {
        }
    }
}

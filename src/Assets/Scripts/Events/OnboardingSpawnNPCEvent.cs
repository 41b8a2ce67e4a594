using UnityEngine;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    ///     An event that spawns a given NPC by its id via Onboarding.
    /// </summary>
    public class OnboardingSpawnNpcEvent : BaseOnboardingEvent
    {
        /// <summary>
        ///     Enumerative that defines the stages of this event.
        /// </summary>
        private enum EventStageIdentifier
        {
            /// <summary>
            /// setup of npc
            /// </summary>
            SETUP_NPC,

            /// <summary>
            /// triggering event end.
            /// </summary>
            EVENT_END,
        }

        /// <summary>
        ///     How many Interactables we tried to wait to get started
        /// </summary>
        private int _interactableAmount;
        
        #region Public Interface
        
        public OnboardingSpawnNpcEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : 
            base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }

        protected override int _stageAmount => 1;

        protected override void HandleStageChange()
        {
            EventStageIdentifier currentStage = (EventStageIdentifier)_stateData.CurrentStage;
            switch (currentStage)
            {
                case EventStageIdentifier.SETUP_NPC:
                    if (_eventManager.NpcManager != null)
                    {
                        Debug.LogFormat("OnboardingSpawnNPCEvent -- Spawning NPC {0} via Onboarding", _targetId);

                        SetStage(_stageAmount);
                    } 
                    break;
            }
        }
        
        #endregion

        #region Internal Helper Methods

        public override void Cleanup()
        {
        }

        #endregion
    }
}

/*
 * Waits for the player to interact with every object in a group. At stage 0, a scene helper
 * enables the group selected by the target id and returns how many objects it enabled. Each
 * interaction callback lowers that count, and reaching zero moves the event to its final stage.
 * With no helper or an empty group, the event completes at once.
 */
using DraroZo.Avatar.Events;
using UnityEngine;
using UnityEngine.AI;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    /// Event designed for making player interact with named game objects during the onboarding process
    /// </summary>
    public class OnboardingInteractableEvent : BaseOnboardingEvent
    {
        private enum EventStageIdentifier
        {
            SETUP_INTERACTABLES = 0,
            EVENT_END = 1
        }
        
        private int _interactableAmount;

        public OnboardingInteractableEvent(int targetId, int targetAction, EventManager eventManager,
            OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(targetId, targetAction,
            eventManager, eventHandler, stateData) { }

        protected override int _stageAmount => 1;

        protected override void HandleStageChange()
        {
            var stage = (EventStageIdentifier) _stateData.CurrentStage;

            switch (stage)
            {
                case EventStageIdentifier.SETUP_INTERACTABLES:
                {
                    // Takes the first helper of this type found in the loaded scenes.
                    var helper = Object.FindObjectOfType<OnboardingInteractableEventHelper>();
                    if (helper == null)
                    {
                        // Stage 1 equals _stageAmount, so the base ActiveYieldInstruction stops
                        // waiting.
                        SetStage(_stageAmount);
                        break;
                    }

                    _interactableAmount = helper.EnableInteractableGroup(_targetId, OnObjectInteracted);
                    if (_interactableAmount == 0)
                    {
                        SetStage(_stageAmount);
                    }
                    
                    break;
                }
            }
        }

        private void OnObjectInteracted(OnboardingInteractableObject obj)
        {
            --_interactableAmount;

            if (_eventManager.OnboardingManager != null &&
                _eventManager.OnboardingManager.ClickGuideController != null)
            {
                _eventManager.OnboardingManager.ClickGuideController.EndCurrentSet();
            }
            
            // For example, a group of 3 finishes on the third callback as the count goes 3, 2, 1,
            // 0.
            if (_interactableAmount == 0)
            {
                SetStage(_stageAmount);
            }
        }

        public override void Cleanup() {}
    }
}

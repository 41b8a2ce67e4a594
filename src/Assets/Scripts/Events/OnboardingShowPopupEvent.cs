/*
 * Shows the popup whose identifier is the event's target id and finishes the event when the
 * popup's completion callback fires. Without a panel manager it logs an error and finishes at
 * once, so onboarding is not left waiting.
 */
using UnityEngine;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar.Events
{
    public class OnboardingShowPopupEvent : BaseOnboardingEvent
    {
        public OnboardingShowPopupEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }

        protected override int _stageAmount => 1;
        
        public override void BeginEvent()
        {
            base.BeginEvent();
            if (_eventManager.PanelManager != null)
            {
                // The target id is cast directly to PopupIdentifier, and no popup arguments are
                // passed.
                _eventManager.PanelManager.ShowPopup((PopupIdentifier)_targetId, () => SetStage(_stageAmount), (PopupArgs)null, true);
            }
            else
            {
                Debug.LogError("Could not find panel manager when attempting to show an onboarding pop-up. Skipping.");
                SetStage(_stageAmount);
            }
        }

        public override void Cleanup()
        {
        }
    }
}

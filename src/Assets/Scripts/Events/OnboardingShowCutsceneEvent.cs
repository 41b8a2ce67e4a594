/*
 * Plays the cutscene whose id is the event's target id, and when the panel manager calls back on
 * completion it sets the final stage, which ends the event.
 */
namespace DraroZo.Avatar.Events
{
    public class OnboardingShowCutsceneEvent : BaseOnboardingEvent
    {
        public OnboardingShowCutsceneEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }

        protected override int _stageAmount => 1;
        
        public override void BeginEvent()
        {
            base.BeginEvent();
            _eventManager.PanelManager.ShowCutscenePanel(_targetId, () => SetStage(_stageAmount));
        }

        public override void Cleanup()
        {
        }
    }
}

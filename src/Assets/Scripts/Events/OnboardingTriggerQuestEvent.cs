/*
 * Starts a quest on the NPC named by the target id and finishes the event when the action handler
 * reports the quest as triggered.
 */
namespace DraroZo.Avatar.Events
{
    public class OnboardingTriggerQuestEvent : BaseOnboardingEvent
    {
        /// <summary>
        /// QUEST_TRIGGERED is 1, equal to _stageAmount, so the callback's SetStage ends the event.
        /// </summary>
        private enum EventStageIdentifier
        {
            TRIGGER_QUEST,
            QUEST_TRIGGERED,
        }
        
        /// <summary>
        ///     How many Interactables we tried to wait to get started
        /// </summary>
        private int _interactableAmount;

        public OnboardingTriggerQuestEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : 
            base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }

        protected override int _stageAmount => 1;

        protected override void HandleStageChange()
        {
            EventStageIdentifier currentStage = (EventStageIdentifier)_stateData.CurrentStage;
            switch (currentStage)
            {
                case EventStageIdentifier.TRIGGER_QUEST:
                    // Unlike the other onboarding events, a missing dependency returns without
                    // changing stage, so the event stays at TRIGGER_QUEST rather than being
                    // skipped.
                    if (_eventManager.Config == null || _eventManager.PlayerDataService == null || _eventManager.NpcManager == null)
                        return;

                    // The same target id is used both as the character identifier here and as the
                    // quest id in the config lookup below.
                    _eventManager.OnboardingActionHandler.StartQuestOnNPC((CharacterIdentifier)_targetId, _targetAction, () => SetStage((int)EventStageIdentifier.QUEST_TRIGGERED));
                    
                    QuestConfigData quest = _eventManager.Config.GetQuest(_targetId);
                    if (quest == null)
                        return;
                    
                    break;
            }
        }
        
        public override void Cleanup()
        {
        }
    }
}

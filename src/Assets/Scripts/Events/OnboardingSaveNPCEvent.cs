/*
 * Runs an onboarding step that spawns minions around a fixed NPC and finishes once they are gone.
 * Setup finds the scene helper and the NPC, switches the NPC to a minion-avoiding behaviour,
 * spawns the minions and starts a tap click guide. If any of these pieces is missing or nothing
 * spawns, setup jumps straight to the end stage. Completion can come two ways that share the
 * spawned count: a static minion-death handler counts deaths down, and a polling coroutine watches
 * the scene for live minions. The end stage returns the NPC to idle.
 */
using System.Collections;
using UnityEngine;

namespace DraroZo.Avatar.Events
{
    /// <summary>
    ///     An event that spawns minions around an NPC. Once all minions are cleared, move on to the next stage.
    /// </summary>
    public class OnboardingSaveNpcEvent : BaseOnboardingEvent
    {
        /// <summary>
        /// Stage values map onto _stateData.CurrentStage by cast, so SETUP_MINIONS is 0 and
        /// EVENT_END is 1, matching _stageAmount.
        /// </summary>
        private enum EventStageIdentifier
        {
            SETUP_MINIONS,
            EVENT_END,
        }
        
        private const CharacterIdentifier SAVED_NPC_ID = CharacterIdentifier.KIYU;

        private const int TAP_MINION_CLICK_GUIDE_ID = 31;

        private NPC _savedNpc;
        private OnboardingSaveNpcHelper _saveNpcEventHelper;
        /// <summary>
        /// Counts down from the number SpawnMinions reported, and every death raised through the
        /// static event lowers it, whatever minion it came from.
        /// </summary>
        private int _enemyAmount;
        /// <summary>
        /// Kept so the death handler can stop the polling once the count reaches zero.
        /// </summary>
        private Coroutine _allMinionsDeadCheckCoroutine;
        
        public OnboardingSaveNpcEvent(int targetId, int targetAction, EventManager eventManager, OnboardingEventHandler eventHandler, OnboardingEventData stateData) : base(targetId, targetAction, eventManager, eventHandler, stateData)
        {
        }

        protected override int _stageAmount => 1;

        public override void BeginEvent()
        {
            // Subscribed before base.BeginEvent runs; EndEvent removes it, since a handler left on
            // a static event would keep firing for this instance after the event is over.
            BaseMinion.MinionDied += OnMinionDied;
            base.BeginEvent();
        }

        public override void EndEvent()
        {
            BaseMinion.MinionDied -= OnMinionDied;
            base.EndEvent();
        }

        protected override void HandleStageChange()
        {
            EventStageIdentifier currentStage = (EventStageIdentifier)_stateData.CurrentStage;
            switch (currentStage)
            {
                case EventStageIdentifier.SETUP_MINIONS:
                    _saveNpcEventHelper = Object.FindObjectOfType<OnboardingSaveNpcHelper>();
                    if (_saveNpcEventHelper == null)
                    {
                        // Jumping to _stageAmount skips to EVENT_END, and because _savedNpc is
                        // still null here that stage leaves NPC behaviour untouched.
                        SetStage(_stageAmount);
                        return;
                    }

                    _savedNpc = _eventManager.NpcManager.GetNPC(SAVED_NPC_ID);
                    if (_savedNpc == null)
                    {
                        SetStage(_stageAmount);
                        return;
                    }
                    
                    if(_eventManager.NPCActionHandler != null)
                        _eventManager.NPCActionHandler.ChangeBehaviour(_savedNpc, NPCBehaviourIdentifier.AVOID_MINIONS, true, null);
            
                    _enemyAmount = _saveNpcEventHelper.SpawnMinions();
                    if (_enemyAmount == 0)
                    {
                        SetStage(_stageAmount);
                        return;
                    }
                    
                    if(_eventManager.OnboardingManager != null && _eventManager.OnboardingManager.ClickGuideController != null)
                        _eventManager.OnboardingManager.ClickGuideController.BeginClickGuideSet(TAP_MINION_CLICK_GUIDE_ID, null, 0, 0);
                    _allMinionsDeadCheckCoroutine = _eventManager.StartEventProcessing(AllMinionsDeadCheckCoroutine());
                    break;
                case EventStageIdentifier.EVENT_END:
                    if(_savedNpc != null && _eventManager.NPCActionHandler != null)
                        _eventManager.NPCActionHandler.ChangeBehaviour(_savedNpc, NPCBehaviourIdentifier.IDLE, false, null);
                    break;
            }
        }
        
        /// <summary>
        ///     Waits until minions have spawned and then until all of them are out of the scene.
        /// </summary>
        private IEnumerator AllMinionsDeadCheckCoroutine()
        {
            WaitForSeconds wfs = new WaitForSeconds(0.25f);

            // The first loop waits until at least one minion exists, so polling cannot finish
            // before spawned minions appear; the second waits until none remain, checking every
            // 0.25 seconds.
            do
                yield return wfs;
            while (Object.FindObjectsOfType<BaseMinion>().Length == 0);

            do
                yield return wfs;
            while (Object.FindObjectsOfType<BaseMinion>().Length > 0);

            SetStage(1);
        }

        /// <summary>
        /// Waits for time and goes to the next step
        /// </summary>
        private IEnumerator DelayNextStepCoroutine(int nextStep, float time = 1f)
        {
            yield return new WaitForSeconds(time);
            SetStage(nextStep);
        }

        /// <summary>
        ///     Update the minion count when a minion dies.
        /// </summary>
        private void OnMinionDied(long uniqueId, BaseMinion minion)
        {
            // Example: three spawned minions give a count of 3, and the third death brings it to
            // 0, which ends the click guide, stops polling and moves to stage 1 after a one-second
            // delay.
            _enemyAmount--;
            if (_enemyAmount <= 0)
            {
                if(_eventManager.OnboardingManager != null && _eventManager.OnboardingManager.ClickGuideController != null)
                    _eventManager.OnboardingManager.ClickGuideController.EndCurrentSet();
                _eventManager.StopEventProcessing(_allMinionsDeadCheckCoroutine);
                _eventManager.StartEventProcessing(DelayNextStepCoroutine(1,1f));
            }
        }

        public override void Cleanup()
        {
          
        }
    }
}

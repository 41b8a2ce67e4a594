/*
 * Drives onboarding quests. It caches quest configs from the config service, rebuilds the ongoing
 * list from player data, and then each frame counts down per-quest delays. Roughly every half
 * second it tries to trigger ongoing quests and re-evaluates which quests should be requested,
 * skipped or marked complete. A requested quest joins the ongoing list only when the player data
 * service raises OnboardingQuestAdded, and its id blocks triggering while it waits. Only one quest
 * is active at a time, and each of its events finishes by calling BeginActiveQuestStep for the
 * next step. Start must wait for the event manager before Setup, and the subscriptions made there
 * are undone in OnDestroy.
 */
using DraroZo.Avatar.Events;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Manages the lifecycle of onboarding quests from request through triggering, step-by-step
    /// execution and completion; the click guide component it requires is used for CLICK_GUIDE
    /// steps.
    /// </summary>
    [RequireComponent(typeof(OnboardingClickGuideController))]
    public class OnboardingManager : AvatarMonoBehaviour
    {
        public delegate void OnboardingQuestStateChangedEventHandler(OnboardingQuestStateData quest);
        public static event OnboardingQuestStateChangedEventHandler OnboardingQuestStateChanged;

        /// <summary>
        /// The single quest whose steps are running, or null. Assigning through this property
        /// rather than _activeQuestReference also pushes ActiveQuestID to _onboardingActionHandler
        /// when one is set, so clearing it reports NONE.
        /// </summary>
        private OnboardingTriggerrableQuest _activeQuest
        {
            get { return _activeQuestReference; }
            set
            {
                _activeQuestReference = value;
                if (_onboardingActionHandler != null)
                {
                    _onboardingActionHandler.SetActiveQuestId(ActiveQuestID);
                }
            }
        }

        public const OnboardingQuestIdentifier ONLINE_STATUS_CHECK_QUEST = OnboardingQuestIdentifier.SAVE_KIYU;
        public const OnboardingQuestIdentifier NOTIFICATION_REQUEST_QUEST = OnboardingQuestIdentifier.NOTIFICATIONS;
        /// <summary>
        /// Seconds between rounds of trigger checks and EvaluateQuests in Update; per-quest
        /// TriggerTimer delays still count down every frame.
        /// </summary>
        private const float QUEST_TRIGGER_CHECK_TIME = 0.5f;

        /// <summary>
        /// Every configured quest keyed by its Id; filled by CacheOnboardingQuestData and read by
        /// EvaluateQuests, SkipToOnboardingQuest and CompleteQuest by id.
        /// </summary>
        private Dictionary<int, OnboardingQuestConfigData> _onboardingQuests;
        /// <summary>
        /// Quests held as ongoing by player data, in the order they were loaded or added; Update
        /// scans it every frame.
        /// </summary>
        private List<OnboardingTriggerrableQuest> _ongoingQuests;
        private OnboardingTriggerrableQuest _activeQuestReference;

        /// <summary>
        /// Ids with a pending request, either an add sent to player data or an NPC onboarding
        /// behaviour being set up. MakeQuestOngoing will not re-request them and
        /// CheckIfQuestTriggerrable will not trigger them.
        /// </summary>
        private HashSet<int> _questsWaitingForServerResponse;
        /// <summary>
        /// Id mirror of _ongoingQuests for fast checks; every add to or remove from the list in
        /// this class is paired with one here.
        /// </summary>
        private HashSet<int> _ongoingQuestsLookup;
        /// <summary>
        /// Ids completed in this session, including quests found already complete in player data;
        /// EvaluateQuests skips them and ONBOARDING_QUEST_STATUS conditions read them.
        /// </summary>
        private HashSet<int> _completedQuests;

        /// <summary>
        /// Starts at zero, so the first Update after Setup already runs a check round.
        /// </summary>
        private float _questTriggerCheckTimer;

        [SerializeField]
        private OnboardingClickGuideController _clickGuideController;

        private OnboardingEventHandler _onboardingEventHandler;

        private IPlayer _player;

        public OnboardingQuestIdentifier ActiveQuestID {
            get {
                if(_activeQuest != null)
                {
                    return (OnboardingQuestIdentifier)_activeQuest.Config.Id;
                }
                return OnboardingQuestIdentifier.NONE;
            }
        }

        public bool AllowFreeSpeedup {
            get {
                return false;
            }
        }

        /// <summary>
        /// Uses the serialized reference when assigned, otherwise fetches the required component
        /// from the same GameObject and keeps it.
        /// </summary>
        public OnboardingClickGuideController ClickGuideController {
            get {
                if (_clickGuideController == null)
                {
                    _clickGuideController = GetComponent<OnboardingClickGuideController>();
                }
                return _clickGuideController;
            }
        }

        /// <summary>
        /// Stage of the onboarding world event currently running, or -1 when no handler has been
        /// created yet or it has no current event.
        /// </summary>
        public int CurrentEventStage {
            get {
                if(_onboardingEventHandler == null || _onboardingEventHandler.CurrentEvent == null)
                {
                    return -1;
                }
                return _onboardingEventHandler.CurrentEvent.CurrentStage;
            }
        }

        /// <summary>
        /// Runs as a coroutine: waits until _eventManager is assigned, then builds the caches and
        /// subscribes to events before the first evaluation.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitUntil(() => _eventManager != null);

            Setup();

            RegisterEventListeners();

            yield return null; // Wait a frame for other managers to do their setup

            EvaluateQuests();
        }

        /// <summary>
        /// Quests with a positive TriggerTimer only count down. Once a quest's delay has run out,
        /// it is passed to HandleQuestTriggerType when no quest is active and the shared check
        /// timer has expired. Example: with Delay 2, a quest waits about 2 seconds, then triggers
        /// in the next round in which the shared timer is below zero.
        /// </summary>
        private void Update()
        {
            // Null until Setup runs in Start, so Update does nothing while Start waits for the
            // event manager.
            if(_ongoingQuests == null)
            {
                return;
            }

            _questTriggerCheckTimer -= Time.deltaTime;

            OnboardingTriggerrableQuest quest;
            for (int i = 0; i < _ongoingQuests.Count; i++)
            {
                quest = _ongoingQuests[i];

                // A quest still in its delay skips trigger checks this frame; several quests can
                // count down at the same time.
                if (quest.TriggerTimer > 0f)
                {
                    quest.TriggerTimer -= Time.deltaTime;
                    continue;
                }

                // _activeQuest is read again on each iteration, so once an AUTO_TRIGGER quest
                // becomes active, later quests in the same loop are not started.
                if (_activeQuest == null && _questTriggerCheckTimer < 0f && CheckIfQuestTriggerrable(quest))
                {
                    HandleQuestTriggerType(quest);
                }
            }

            // Evaluation runs after the trigger loop in the same round, and the shared timer then
            // restarts at QUEST_TRIGGER_CHECK_TIME.
            if(_questTriggerCheckTimer < 0f)
            {
                EvaluateQuests();
                _questTriggerCheckTimer = QUEST_TRIGGER_CHECK_TIME;
            }
        }

        /// <summary>
        /// Static events would keep this destroyed component referenced and still calling
        /// EvaluateQuests, so every subscription from RegisterEventListeners is removed.
        /// </summary>
        private void OnDestroy()
        {
            UnregisterEventListeners();
        }

        /// <summary>
        /// Order matters: the sets must exist and the configs must be cached before
        /// CacheOngoingQuests, which looks up configs and may complete or activate quests.
        /// </summary>
        private void Setup()
        {
            _questsWaitingForServerResponse = new HashSet<int>();
            _completedQuests = new HashSet<int>();
            _ongoingQuestsLookup = new HashSet<int>();

            CacheOnboardingQuestData();

            CacheOngoingQuests();
        }

        /// <summary>
        /// Repeats Setup's rebuild from the config and player data services without touching event
        /// subscriptions.
        /// </summary>
        public void HandleResetData()
        {
            _questsWaitingForServerResponse = new HashSet<int>();
            _completedQuests = new HashSet<int>();
            _ongoingQuestsLookup = new HashSet<int>();

            CacheOnboardingQuestData();

            CacheOngoingQuests();
        }

        /// <summary>
        /// A later config with a duplicate Id overwrites the earlier one; the capacity passed to
        /// the dictionary is only a size hint.
        /// </summary>
        private void CacheOnboardingQuestData()
        {
            List<OnboardingQuestConfigData> quests = _config.GetAllOnboardingQuests();
            _onboardingQuests = new Dictionary<int, OnboardingQuestConfigData>(quests.Count);
            for (int i = 0; i < quests.Count; i++)
            {
                _onboardingQuests[quests[i].Id] = quests[i];
            }
        }

        /// <summary>
        /// Restores ongoing quests saved in player data. Entries whose Id has no config are left
        /// out of the local list but not removed from player data. A quest past step 0 was already
        /// running, so it is completed if its skip conditions hold and is otherwise resumed
        /// directly, with no delay or trigger checks. Only the first such resume can succeed,
        /// because SetActiveQuest refuses while another quest is active.
        /// </summary>
        private void CacheOngoingQuests()
        {
            List<OnboardingQuestStateData> ongoingQuests = _playerDataService.GetAllOngoingOnboardingQuests();
            _ongoingQuests = new List<OnboardingTriggerrableQuest>(ongoingQuests.Count);
            for (int i = 0; i < ongoingQuests.Count; i++)
            {
                if(!_onboardingQuests.TryGetValue(ongoingQuests[i].Id, out OnboardingQuestConfigData config))
                {
                    continue;
                }
                var quest = new OnboardingTriggerrableQuest(config, ongoingQuests[i]);
                // The giver may not be found at this point; CheckIfQuestTriggerrable looks it up
                // again before the quest triggers.
                if(config.GiverId != CharacterIdentifier.NONE && _npcManager != null)
                {
                    var npc = _npcManager.GetNPC(config.GiverId);
                    quest.Giver = npc;
                }
                _ongoingQuests.Add(quest);
                _ongoingQuestsLookup.Add(quest.Config.Id);

                if(quest.StateData.CurrentStep > 0)
                {
                    // The Count check is needed because EvaluateConditionGroup returns true for an
                    // empty list, which would otherwise skip every quest.
                    if (config.SkipConditions.Count > 0 && EvaluateConditionGroup(config.SkipConditions))
                    {
                        CompleteQuest(config.Id, true);
                    }
                    else
                    {
                        SetActiveQuest(quest);
                    }
                }
            }
        }

        /// <summary>
        /// For each configured quest not completed locally, one of three things happens. Completion
        /// already stored in player data is mirrored. The quest is completed when its skip
        /// conditions hold. Otherwise it is requested as ongoing once its requirements hold.
        /// Requests go through MakeQuestOngoing, and the quest reaches _ongoingQuests only in
        /// OnOnboardingQuestAdded.
        /// </summary>
        private void EvaluateQuests()
        {
            foreach (var dataPair in _onboardingQuests)
            {
                var config = dataPair.Value;

                if (_completedQuests.Contains(config.Id))
                {
                    continue;
                }

                // Mirroring completion into _completedQuests makes later rounds skip this quest at
                // the first check.
                if (_playerDataService.IsOnboardingQuestComplete((OnboardingQuestIdentifier)config.Id))
                {
                    CompleteQuest(config.Id, false);
                    continue;
                }

                if (config.SkipConditions.Count > 0 && EvaluateConditionGroup(config.SkipConditions))
                {
                    // Requested as ongoing before it is completed, so player data also receives an
                    // add unless the quest is already ongoing or pending.
                    MakeQuestOngoing(config);
                    CompleteQuest(config.Id, true);
                    continue;
                }

                // A quest already ongoing is left to Update; its requirements are checked again
                // only when it is activated.
                if (!_ongoingQuestsLookup.Contains(config.Id))
                {
                    // An empty requirements list counts as met, so such a quest is requested on
                    // the first evaluation.
                    if (EvaluateConditionGroup(config.Requirements))
                    {
                        MakeQuestOngoing(config);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// EvaluateQuests runs often and an add is confirmed only later, when
        /// OnOnboardingQuestAdded removes the id from the waiting set. This guard stops duplicate
        /// requests in the meantime.
        /// </summary>
        private void MakeQuestOngoing(OnboardingQuestConfigData config)
        {
            if (_ongoingQuestsLookup.Contains(config.Id) || _questsWaitingForServerResponse.Contains(config.Id))
            {
                return;
            }
            _questsWaitingForServerResponse.Add(config.Id);
            _playerDataService.AddOngoingOnboardingQuest(config.Id);
        }

        /// <summary>
        /// Skip conditions are checked again here because they may have become true while the quest
        /// waited out its delay.
        /// </summary>
        private void HandleQuestTriggerType(OnboardingTriggerrableQuest quest)
        {
            if(quest.Config.SkipConditions.Count > 0 && EvaluateConditionGroup(quest.Config.SkipConditions))
            {
                CompleteQuest(quest, true);
                return;
            }

            switch (quest.Config.TriggerType)
            {
                case OnboardingQuestTriggerTypeIdentifier.AUTO_TRIGGER:
                    SetActiveQuest(quest);
                    break;
                // GIVER_CHAT proceeds only while the giver is idle. The quest is marked as waiting
                // so it is not triggered again while the NPC takes on its onboarding behaviour.
                // The first callback clears that mark, and the second activates the quest.
                case OnboardingQuestTriggerTypeIdentifier.GIVER_CHAT:
                    if(quest.Giver != null && quest.Giver.CurrentBehaviourId == NPCBehaviourIdentifier.IDLE && _npcActionHandler != null)
                    {
                        _questsWaitingForServerResponse.Add(quest.Config.Id);
                        _npcActionHandler.BeginOnboardingBehaviour(
                            quest.Giver,
                            () => {
                                _questsWaitingForServerResponse.Remove(quest.Config.Id);
                            },
                            () => SetActiveQuest(quest)
                        );
                    }
                    // If the giver is missing or busy, nothing happens and the quest is tried
                    // again in a later check round.
                    break;
                default:
                    Debug.LogErrorFormat("Unhandled quest trigger type ({0}). Treating as if Auto Trigger.", quest.Config.TriggerType);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the quest actually starts, and an existing active quest wins
        /// unless overrideCurrent is set. Skip conditions complete the quest and failed
        /// requirements cancel it, so a false result may still have removed the quest from the
        /// ongoing list.
        /// </summary>
        private bool SetActiveQuest(OnboardingTriggerrableQuest quest, bool overrideCurrent = false)
        {
            if(quest == null)
            {
                Debug.LogError("Attempting to activate null onboarding quest");
                return false;
            }
            if (!overrideCurrent && _activeQuest != null)
            {
                return false;
            }

            if (quest.Config.SkipConditions.Count > 0 && EvaluateConditionGroup(quest.Config.SkipConditions))
            {
                CompleteQuest(quest.Config.Id, true);
                return false;
            }

            if(!EvaluateConditionGroup(quest.Config.Requirements))
            {
                CancelOngoingQuest(quest);
                return false;
            }

            // Assigned before the first step starts because BeginActiveQuestStep reads
            // _activeQuest.
            _activeQuest = quest;

            // Once the quest it offered has started, the giver's onboarding behaviour is switched
            // back to IDLE.
            if(quest.Giver != null && quest.Giver.CurrentBehaviourId == NPCBehaviourIdentifier.ONBOARDING && _npcActionHandler != null)
            {
                _npcActionHandler.ChangeBehaviour(quest.Giver, NPCBehaviourIdentifier.IDLE);
            }

            // Starts from the saved step, so a quest restored by CacheOngoingQuests continues
            // where it stopped instead of restarting.
            BeginActiveQuestStep(quest.StateData.CurrentStep);

            return true;
        }

        /// <summary>
        /// Runs one event of the active quest and hands it a callback that calls this method with
        /// stepIndex + 1, so events run strictly in list order. A negative index cancels the quest,
        /// and an index at or past the event count completes it. Example: with 3 events, finishing
        /// step 2 calls this with 3, which completes the quest.
        /// </summary>
        private void BeginActiveQuestStep(int stepIndex)
        {
            if(stepIndex < 0)
            {
                CancelActiveQuest();
                return;
            }

            // Stored before the range check, so the state keeps the index even when the quest
            // completes here.
            _activeQuest.StateData.CurrentStep = stepIndex;

            if (stepIndex >= _activeQuest.Config.Events.Count)
            {
                CompleteActiveQuest();
                return;
            }

            // Progress is saved before the event starts, so after a restart the quest resumes at
            // this step, not after it.
            _playerDataService.UpdateOngoingOnboardingQuest(_activeQuest.StateData.Id, _activeQuest.StateData.CurrentStep);

            var questEvent = _activeQuest.Config.Events[stepIndex];
            switch (questEvent.Type)
            {
                case OnboardingQuestEventTypeIdentifier.CLICK_GUIDE:
                    ClickGuideController.BeginClickGuideSet(
                        questEvent.Id,
                        () =>  // on guide complete
                        {
                            BeginActiveQuestStep(stepIndex + 1);
                        },
                        questEvent.Target, // target object tag
                        questEvent.Action  // action label
                    );
                    break;
                case OnboardingQuestEventTypeIdentifier.DIALOG:
                    if(_npcChatController != null && _npcManager != null)
                    {
                        CharacterIdentifier characterId;
                        // A positive Target names the character to speak; zero or less falls back
                        // to the quest giver.
                        if (questEvent.Target > 0)
                        {
                            characterId = (CharacterIdentifier)questEvent.Target;
                        }
                        else
                        {
                            characterId = _activeQuest.Config.GiverId;
                        }
                        var npc = _npcManager.GetNPC(characterId);
                        if(npc != null)
                        {
                            _npcChatController.StartChat(npc, questEvent.Id, () => BeginActiveQuestStep(stepIndex + 1));
                            break;
                        }
                    }
                    // Reached when the chat controller, the NPC manager or the NPC is missing. The
                    // dialog is skipped and the quest advances at once, which can recurse through
                    // several steps.
                    BeginActiveQuestStep(stepIndex + 1);
                    break;
                case OnboardingQuestEventTypeIdentifier.ONBOARDING_WORLD_EVENT:
                    // A single handler is created lazily, typed by the first world event's id. It
                    // is reused for every later world event and is also what CurrentEventStage
                    // reads.
                    if(_onboardingEventHandler == null)
                    {
                        _onboardingEventHandler = _eventManager.RegisterEventHandler((AvatarEventType)questEvent.Id, false) as OnboardingEventHandler;
                        if(_onboardingEventHandler == null)
                        {
                            Debug.LogErrorFormat("Could not create an instance of OnboardingEventHandler. Skipping onboarding world event {0}.", questEvent.Id);
                            BeginActiveQuestStep(stepIndex + 1);
                            break;
                        }
                    }
                    _onboardingEventHandler.RegisterEvent(
                        (AvatarEventType)questEvent.Id,
                        questEvent.Target,
                        questEvent.Action,
                        () => BeginActiveQuestStep(stepIndex + 1)
                    );
                    break;
                // Chooses the NPC the same way as DIALOG but shows a chat bubble; without a usable
                // NPC the comment is skipped.
                case OnboardingQuestEventTypeIdentifier.NPC_COMMENT:
                    if(_npcActionHandler != null && _npcManager != null)
                    {
                        CharacterIdentifier characterId;
                        if (questEvent.Target > 0)
                        {
                            characterId = (CharacterIdentifier)questEvent.Target;
                        }
                        else
                        {
                            characterId = _activeQuest.Config.GiverId;
                        }
                        var npc = _npcManager.GetNPC(characterId);
                        if (npc != null)
                        {
                            _npcActionHandler.TriggerChatBubble(npc, questEvent.Id, () => BeginActiveQuestStep(stepIndex + 1));
                            break;
                        }

                    }
                    BeginActiveQuestStep(stepIndex + 1);
                    break;
                // Unknown event types are logged and skipped so one bad config entry cannot stall
                // the quest.
                default:
                    Debug.LogErrorFormat("Unhandled quest event type: {0}. Skipping to next event.", questEvent.Type);
                    BeginActiveQuestStep(stepIndex + 1);
                    break;
            }
        }

        /// <summary>
        /// Player data drops the quest as ongoing, and the active slot is emptied so Update can
        /// trigger another quest.
        /// </summary>
        private void CancelActiveQuest()
        {
            CancelOngoingQuest(_activeQuest);
            _activeQuest = null;
        }

        /// <summary>
        /// Iterates backwards because CancelOngoingQuest removes entries from _ongoingQuests inside
        /// the loop.
        /// </summary>
        public void CancelOngoingQuestFromNPC(CharacterIdentifier id)
        {
            for (int i = _ongoingQuests.Count - 1; i >= 0; i--)
            {
                if (_ongoingQuests[i].Giver != null && _ongoingQuests[i].Giver.CharacterIdentifier == id)
                {
                    CancelOngoingQuest(_ongoingQuests[i]);
                }
            }
        }

        /// <summary>
        /// Undoes what triggering set up. The giver, looked up again by id, leaves its onboarding
        /// behaviour, and the quest is removed from the list, the lookup and player data. It is not
        /// added to _completedQuests, so EvaluateQuests can request it again once its requirements
        /// hold.
        /// </summary>
        private void CancelOngoingQuest(OnboardingTriggerrableQuest quest)
        {
            if(quest == null)
            {
                Debug.LogError("Attempting to cancel null ongoing onboarding quest.");
                return;
            }
            if (_npcManager != null)
            {
                var npc = _npcManager.GetNPC(quest.Config.GiverId);
                if (npc != null && npc.CurrentBehaviourId == NPCBehaviourIdentifier.ONBOARDING && _npcActionHandler != null)
                {
                    _npcActionHandler.ChangeBehaviour(npc, NPCBehaviourIdentifier.IDLE);
                }
            }

            _ongoingQuestsLookup.Remove(quest.Config.Id);
            _ongoingQuests.Remove(quest);

            _playerDataService.RemoveOngoingOnboardingQuest(quest.StateData.Id);
        }

        /// <summary>
        /// _activeQuest is cleared before CompleteQuest, so the setter publishes NONE as the quest
        /// finishes.
        /// </summary>
        private void CompleteActiveQuest()
        {
            var quest = _activeQuest;
            _activeQuest = null;
            CompleteQuest(quest, true);
        }

        /// <summary>
        /// Completes a quest by id. When the quest is not in the ongoing list, a wrapper with null
        /// state data is built from its config. An id absent from _onboardingQuests makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private void CompleteQuest(int id, bool giveReward)
        {
            var ongoingQuest = _ongoingQuests.Find((OnboardingTriggerrableQuest trq) => trq.Config.Id == id);

            if (ongoingQuest == null)
            {
                ongoingQuest = new OnboardingTriggerrableQuest(_onboardingQuests[id], null);
            }
            CompleteQuest(ongoingQuest, giveReward);
        }

        /// <summary>
        /// Removes the quest locally, records it as complete, switches its giver out of onboarding
        /// behaviour and reports the completion to player data.
        /// </summary>
        private void CompleteQuest(OnboardingTriggerrableQuest quest, bool giveReward)
        {
            if(quest == null || quest.Config == null)
            {
                return;
            }

            _ongoingQuests.Remove(quest);
            _ongoingQuestsLookup.Remove(quest.Config.Id);

            _completedQuests.Add(quest.Config.Id);

            if (quest.Giver != null && quest.Giver.CurrentBehaviourId == NPCBehaviourIdentifier.ONBOARDING && _npcActionHandler != null)
            {
                _npcActionHandler.ChangeBehaviour(quest.Giver, NPCBehaviourIdentifier.IDLE);
            }

            _playerDataService.CompleteOnboardingQuest(quest.Config.Id);
        }

        /// <summary>
        /// Completes every configured quest whose Id is below the given id and is not yet completed
        /// here, requesting each as ongoing first. Example: with configs 1 to 6 and id 5, quests 1
        /// to 4 are completed and 5 and 6 are left to normal evaluation.
        /// </summary>
        public void SkipToOnboardingQuest(int id)
        {
            foreach(var quest in _onboardingQuests.Values)
            {
                if(quest.Id < id && !_completedQuests.Contains(quest.Id))
                {
                    MakeQuestOngoing(quest);
                    CompleteQuest(quest.Id, true);
                }
            }
        }

        /// <summary>
        /// With true, every ongoing quest with a giver starts the NPC onboarding behaviour and
        /// stays marked as waiting until the first callback. With false, givers currently in
        /// onboarding behaviour go back to IDLE.
        /// </summary>
        private void SetNPCOnboardingBehavioursActive(bool active)
        {
            OnboardingTriggerrableQuest trq;
            for (int i = 0; i < _ongoingQuests.Count; i++)
            {
                trq = _ongoingQuests[i];
                if(trq != null && trq.Giver != null && trq.Config != null && _npcActionHandler != null)
                {
                    if (active)
                    {
                        _questsWaitingForServerResponse.Add(trq.Config.Id);
                        _npcActionHandler.BeginOnboardingBehaviour(
                            trq.Giver,
                            () => {
                                _questsWaitingForServerResponse.Remove(trq.Config.Id);
                            },
                            () => SetActiveQuest(trq)
                        );
                    }
                    else if(trq.Giver.CurrentBehaviourId == NPCBehaviourIdentifier.ONBOARDING)
                    {
                        _npcActionHandler.ChangeBehaviour(trq.Giver, NPCBehaviourIdentifier.IDLE);
                    }
                }
            }
        }

        /// <summary>
        /// True when the stage is non-negative and the quest is either complete or saved at a step
        /// beyond it. Example: for stage 2, a quest saved at step 3 passes and one saved at step 2
        /// does not.
        /// </summary>
        public bool IsQuestStageValid(OnboardingQuestStageTuple stage)
        {
            if(_playerDataService == null)
            {
                return false;
            }
            return stage.Stage >= 0 && (_playerDataService.IsOnboardingQuestComplete((OnboardingQuestIdentifier)stage.Quest) || _playerDataService.GetOngoingOnboardingQuestStage(stage.Quest) > stage.Stage);
        }

        /// <summary>
        /// A quest can trigger only when no reply is pending for it and the player counts as idle
        /// if the quest requires that. World input must also be unblocked, none of the listed
        /// panels open, and its giver, if it has one, present. The giver is looked up on every
        /// check, so a giver missing at load time is picked up later.
        /// </summary>
        private bool CheckIfQuestTriggerrable(OnboardingTriggerrableQuest quest)
        {
            if (_questsWaitingForServerResponse.Contains(quest.Config.Id))
            {
                return false;
            }
            if (quest.Config.RequirePlayerIdle && !IsPlayerIdle())
            {
                return false;
            }
            if(_inputController != null && _inputController.IsWorldInputBlocked)
            {
                return false;
            }
            if (_panelManager != null)
            {
                switch (_panelManager.CurrentPanelId)
                {
                    case PanelViewIdentifier.LEVEL_UP:
                    case PanelViewIdentifier.REFUND_INFO:
                    case PanelViewIdentifier.CUSTOMIZATION:
                    case PanelViewIdentifier.CHARACTER_SELECTION:
                    case PanelViewIdentifier.REWARD_SCREEN:
                    case PanelViewIdentifier.LEVEL_UP_REWARD_PANEL:
                        return false;
                }
            }

            if (quest.Config.GiverId != CharacterIdentifier.NONE)
            {
                if(_npcManager == null)
                {
                    return false;
                }
                quest.Giver = _npcManager.GetNPC(quest.Config.GiverId);
                if(quest.Giver == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// All conditions must hold; an empty list returns true, and a missing player data service
        /// makes every group false. Each condition is turned into one integer and compared with its
        /// Value. Example: BUILDING_LEVEL with BIGGER_THAN and Value 2 needs a building of that
        /// type at level 3 or higher.
        /// </summary>
        private bool EvaluateConditionGroup(List<OnboardingQuestCondition> conditions)
        {
            if(_playerDataService == null)
            {
                if(GameConfig.DebugAllFlag)
                {
                    Debug.LogError("Null PDS when evaluating Onboarding Quest conditions. Abandon ship?");
                }
                return false;
            }

            OnboardingQuestCondition condition;
            for (int i = 0; i < conditions.Count; i++)
            {
                condition = conditions[i];
                int result;

                switch (condition.Type)
                {
                    case OnboardingQuestConditionTypeIdentifier.BUILDING_LEVEL:
                        result = GetMaxBuildingLevel(condition.Id);
                        break;
                    case OnboardingQuestConditionTypeIdentifier.ITEM_AMOUNT:
                        result = _playerDataService.GetItemCount(condition.Id);
                        break;
                    case OnboardingQuestConditionTypeIdentifier.MILESTONE:
                        // Yes-or-no checks yield 1 or 0 for the comparison below.
                        result = _playerDataService.IsMilestoneComplete(condition.Id) ? 1 : 0;
                        break;
                    case OnboardingQuestConditionTypeIdentifier.QUEST_STATUS:
                        result = _playerDataService.IsQuestComplete(condition.Id) ? 1 : 0;
                        break;
                    case OnboardingQuestConditionTypeIdentifier.ONBOARDING_QUEST_STATUS:
                        // Reads the local completed set, so a quest completed in player data
                        // counts only after EvaluateQuests has mirrored it.
                        result = _completedQuests.Contains(condition.Id) ? 1 : 0;
                        break;
                    case OnboardingQuestConditionTypeIdentifier.CURRENT_AREA:
                        result = (int)_levelInstanceService.CurrentInstanceType;
                        break;
                    case OnboardingQuestConditionTypeIdentifier.PLAYER_LEVEL:
                        result = _playerDataService.PlayerLevel;
                        break;
                    case OnboardingQuestConditionTypeIdentifier.AREA_UNLOCK_STATUS:
                        result = _levelInstanceService.IsAreaUnlocked(condition.Id, true) ? 1 : 0;
                        break;
                    case OnboardingQuestConditionTypeIdentifier.BUILDING_LIFETIME_PRODUCTION:
                        result = GetBuildingLifetimeProduction(condition.Id);
                        break;
                    // Uses the building's footprint from config, or a 1x1 grid when the building
                    // has no config. It then asks the tile map for a grid of that size whose tiles
                    // are not occupied, obstructed or polluted.
                    case OnboardingQuestConditionTypeIdentifier.HAS_ROOM_FOR_BUILDING:
                        if(_config == null)
                        {
                            if (GameConfig.DebugAllFlag)
                            {
                                Debug.LogError("Null GCS when evaluating Onboarding Quest conditions.");
                            }
                            return false;
                        }
                        if(_tileMapController == null)
                        {
                            if (GameConfig.DebugAllFlag)
                            {
                                Debug.LogError("Null TileMapController when evaluating Onboarding Quest conditions.");
                            }
                            return false;
                        }
                        SerializableVector2i gridSize = SerializableVector2i.One;
                        var buildingConfig = _config.GetBuilding(condition.Id);
                        if(buildingConfig != null)
                        {
                            gridSize = new SerializableVector2i((int)buildingConfig.BuildingSize.x, (int)buildingConfig.BuildingSize.y);
                        }
                        result = _tileMapController.HasValidTileGrid(gridSize, (TileData tile) => !tile.TileOccupied && !tile.TileObstructed && !tile.TilePolluted) ? 1 : 0;
                        break;
                    // Unknown condition types yield 0 and are still compared, so for example
                    // EQUALS 0 passes.
                    default:
                        result = 0;
                        break;
                }

                // A comparison type not listed here lets the condition pass.
                switch (condition.Comparison)
                {
                    case IntegerComparisonIdentifier.BIGGER_THAN:
                        if (result <= condition.Value)
                        {
                            return false;
                        }
                        break;
                    case IntegerComparisonIdentifier.EQUALS:
                        if (result != condition.Value)
                        {
                            return false;
                        }
                        break;
                    case IntegerComparisonIdentifier.NOT_EQUALS:
                        if (result == condition.Value)
                        {
                            return false;
                        }
                        break;
                    case IntegerComparisonIdentifier.SMALLER_THAN:
                        if (result >= condition.Value)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Highest level among all buildings of the type, or 0 when none exist. Example: levels 2
        /// and 3, with the level-3 building upgrading, gives 4.
        /// </summary>
        private int GetMaxBuildingLevel(int id)
        {
            var buildingList = BaseBuilding.GetAllBuildingsOfType<BaseBuilding>((BuildingIdentifier)id);
            int result = 0;
            for(int i = 0; i < buildingList.Count; i++)
            {
                if(buildingList[i] != null && buildingList[i].StateData != null)
                {
                    // if currently upgrading, building level will be 1 less than it should be.
                    int buildingLevel = buildingList[i].StateData.Level;
                    if(buildingList[i].StateData.IsStateActive(BuildingStateIdentifier.UPGRADING))
                    {
                        buildingLevel++;
                    }
                    result = Mathf.Max(result, buildingLevel);
                }
            }
            return result;
        }

        /// <summary>
        /// Sum of lifetime production over all production buildings of this type, skipping null
        /// entries; 0 when there are none.
        /// </summary>
        private int GetBuildingLifetimeProduction(int id)
        {
            int result = 0;
            var productionBuildings = BaseBuilding.GetAllBuildingsOfType<ProductionBuilding>((BuildingIdentifier)id);
            for (int i = 0; i < productionBuildings.Count; i++)
            {
                if (productionBuildings[i] != null)
                {
                    result += productionBuildings[i].LifetimeProduction;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts the player as idle when no panel manager exists; otherwise returns the fullscreen
        /// handler's IsFullscreen value.
        /// </summary>
        private bool IsPlayerIdle()
        {
            if(_panelManager == null)
            {
                return true;
            }
            return _panelManager.PanelFullscreenHandler.IsFullscreen;
        }

        private OnboardingQuestEventTuple GetQuestEvent(OnboardingTriggerrableQuest quest)
        {
            if (quest == null)
            {
                return null;
            }
            if(quest.StateData.CurrentStep >= quest.Config.Events.Count)
            {
                return null;
            }
            return quest.Config.Events[quest.StateData.CurrentStep];
        }

        /// <summary>
        /// Static subscriptions, each paired with an unsubscription in UnregisterEventListeners.
        /// OnPlayerChanged is also called once directly, so _player is set even if the player
        /// spawned before this subscription.
        /// </summary>
        private void RegisterEventListeners()
        {
            PlayerDataService.InventoryChanged += OnInventoryChanged;
            PlayerDataService.OngoingQuestUpdated += OnOngoingQuestUpdated;
            PlayerDataService.OngoingQuestAdded += OnOngoingQuestUpdated;
            PlayerDataService.MilestoneCompleted += OnMilestoneCompleted;
            PlayerDataService.OnboardingQuestAdded += OnOnboardingQuestAdded;
            PlayerDataService.OnboardingQuestCompleted += OnOnboardingQuestCompleted;
            SceneControlService.SceneLoaded += OnSceneLoaded;
            PlayerSpawner.PlayerChanged += OnPlayerChanged;
            if(_playerSpawner != null)
            {
                OnPlayerChanged(_playerSpawner.Player);
            }
            PlayerTownBattleEventHandler.PlayerTownBattleBegan += OnPlayerTownBattleBegan;
            PlayerTownBattleEventHandler.PlayerTownBattleEnded += OnPlayerTownBattleEnded;
        }

        private void UnregisterEventListeners()
        {
            PlayerDataService.InventoryChanged -= OnInventoryChanged;
            PlayerDataService.OngoingQuestUpdated -= OnOngoingQuestUpdated;
            PlayerDataService.OngoingQuestAdded -= OnOngoingQuestUpdated;
            PlayerDataService.MilestoneCompleted -= OnMilestoneCompleted;
            PlayerDataService.OnboardingQuestAdded -= OnOnboardingQuestAdded;
            PlayerDataService.OnboardingQuestCompleted -= OnOnboardingQuestCompleted;
            SceneControlService.SceneLoaded -= OnSceneLoaded;
            PlayerSpawner.PlayerChanged -= OnPlayerChanged;
            PlayerTownBattleEventHandler.PlayerTownBattleBegan -= OnPlayerTownBattleBegan;
            PlayerTownBattleEventHandler.PlayerTownBattleEnded -= OnPlayerTownBattleEnded;
        }

        /// <summary>
        /// Givers' onboarding behaviours are switched off only when no quest is active; an active
        /// quest keeps running through the battle.
        /// </summary>
        private void OnPlayerTownBattleBegan()
        {
            if(_activeQuest == null)
            {
                SetNPCOnboardingBehavioursActive(false);
            }
        }

        /// <summary>
        /// Only re-evaluates; behaviours switched off when the battle began are not turned back on
        /// here.
        /// </summary>
        private void OnPlayerTownBattleEnded()
        {
            EvaluateQuests();
        }

        private void OnPlayerChanged(IPlayer player)
        {
            _player = player;
        }

        /// <summary>
        /// Adds only quests this manager requested. The id must be in the waiting set, and removing
        /// it both confirms the request and unblocks triggering. The new quest's TriggerTimer
        /// starts at its configured Delay, so Update waits that long before checking it.
        /// </summary>
        private void OnOnboardingQuestAdded(OnboardingQuestStateData stateData)
        {
            if(_questsWaitingForServerResponse.Remove(stateData.Id))
            {
                var config = _config.GetOnboardingQuest(stateData.Id);
                if (config != null)
                {
                    var quest = new OnboardingTriggerrableQuest(config, stateData);
                    NPC npc = null;
                    if (config.GiverId != CharacterIdentifier.NONE && _npcManager != null)
                    {
                        npc = _npcManager.GetNPC(config.GiverId);
                        quest.Giver = npc;
                    }
                    _ongoingQuests.Add(quest);
                    _ongoingQuestsLookup.Add(config.Id);
                }
            }
        }

        /// <summary>
        /// Re-evaluates first, since one completion can satisfy other quests' conditions. It then
        /// shows a floating indicator at the player's position for each reward in the quest's
        /// config.
        /// </summary>
        private void OnOnboardingQuestCompleted(OnboardingQuestStateData stateData)
        {
            EvaluateQuests();
            if (_config != null)
            {
                var config = _config.GetOnboardingQuest(stateData.Id);
                if (config != null)
                {
                    foreach (var reward in config.Rewards)
                    {
                        if (_player != null && _floatingUIManager != null)
                        {
                            _floatingUIManager.SpawnItemCollectionIndicator(_player.transform.position, new ItemTuple { Id = reward.Key, Value = reward.Value });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inventory, quest, milestone and scene events each run a full EvaluateQuests on top of
        /// the timed rounds in Update.
        /// </summary>
        private void OnInventoryChanged(int itemId, int itemAmount)
        {
            EvaluateQuests();
        }

        private void OnOngoingQuestUpdated(Quest questStateData)
        {
            EvaluateQuests();
        }

        private void OnMilestoneCompleted(int milestoneId)
        {
            EvaluateQuests();
        }

        private void OnBuildingUpdated(BuildingStateData buildingStateData)
        {
            EvaluateQuests();
        }

        private void OnSceneLoaded(string sceneName)
        {
            EvaluateQuests();
        }

        /// <summary>
        /// Pairs a quest's config with its saved state, plus a runtime countdown taken from the
        /// config's Delay and the giver NPC once found. StateData is null for wrappers built only
        /// to complete a quest by id, and config must not be null because the constructor reads its
        /// Delay.
        /// </summary>
        [System.Serializable]
        private class OnboardingTriggerrableQuest
        {
            public OnboardingQuestConfigData Config;
            public OnboardingQuestStateData StateData;
            public float TriggerTimer;
            public NPC Giver;

            public OnboardingTriggerrableQuest(OnboardingQuestConfigData config, OnboardingQuestStateData state)
            {
                Config = config;
                StateData = state;
                TriggerTimer = config.Delay;
            }
        }
    }
}

/*
 * Holds serializable state records for avatar events. The base class keeps an identifier, the
 * event type, the current state and when that state began. Three subclasses add fields for NPC
 * quest, onboarding and town battle events. Only the state and its start time can change after
 * construction, and only through ChangeState.
 */
using System;

namespace DraroZo.Avatar.Events
{
    [Serializable]
    public abstract class BaseEventStateData
    {
        private Guid _uniqueId = default;
        private AvatarEventType _eventType = AvatarEventType.NONE;
        private AvatarEventState _eventState = AvatarEventState.NONE;
        /// <summary>
        /// DateTime.MinValue is the start time before the constructor assigns one.
        /// </summary>
        private DateTime _stateStartTime = DateTime.MinValue;


        public BaseEventStateData(Guid uniqueId, AvatarEventType eventType, AvatarEventState eventState, DateTime stateStartTime)
        {
            _uniqueId = uniqueId;
            _eventType = eventType;
            _eventState = eventState;
            _stateStartTime = stateStartTime;
        }


        public Guid UniqueId
        {
            get { return _uniqueId; }
        }


        public AvatarEventType EventType
        {
            get { return _eventType; }
        }


        public AvatarEventState EventState
        {
            get { return _eventState; }
        }


        public DateTime StateStartTime
        {
            get { return _stateStartTime; }
        }


        public void ChangeState(AvatarEventState eventState)
        {
            // The stamp comes from DateTime.UtcNow, so StateStartTime is in UTC when this overload
            // is used.
            ChangeState(eventState, DateTime.UtcNow);
        }


        public void ChangeState(AvatarEventState eventState, DateTime startTime)
        {
            // Setting the same state again does nothing and keeps the first start time. Calling
            // ACTIVE twice does not reset timing measured from StateStartTime.
            if (eventState != _eventState)
            {
                _eventState = eventState;
                _stateStartTime = startTime;
            }
        }
    }


    [Serializable]
    public class NPCQuestEventStateData : BaseEventStateData
    {
        public CharacterIdentifier CharacterId = default;
        public int QuestId = default;
        public QuestEventStageIdentifier Stage = default;
        public float StageTimer = default;


        /// <summary>
        /// A new NPC quest record starts with no character, quest 0, stage NONE and a zero stage
        /// timer.
        /// </summary>
        public NPCQuestEventStateData(Guid uniqueId, AvatarEventType eventType, AvatarEventState eventState, DateTime stateStartTime) :
            base(uniqueId, eventType, eventState, stateStartTime)
        {
            CharacterId = CharacterIdentifier.NONE;
            QuestId = 0;
            Stage = QuestEventStageIdentifier.NONE;
            StageTimer = 0f;
        }
    }


    [Serializable]
    public class OnboardingEventData : BaseEventStateData
    {
        public int CurrentStage = default;


        /// <summary>
        /// Onboarding records always start at stage 0, whatever state is passed in.
        /// </summary>
        public OnboardingEventData(Guid uniqueId, AvatarEventType eventType, AvatarEventState eventState, DateTime stateStartTime) :
            base(uniqueId, eventType, eventState, stateStartTime)
        {
            CurrentStage = 0;
        }
    }


    [Serializable]
    public class PlayerTownBattleEventData : BaseEventStateData
    {
        public float Delay = default;
        public bool BattleBegan = default;
        public int WaveId = default;
        public DateTime EventStartTime = default;
        // The time when the player entered the town and triggered a battle
        public DateTime PlayerEntryTime = default;
        public int PenaltyAmount = default;
        /// <summary>
        /// The constructor leaves this list null, along with every other battle field at its
        /// default, so it must be created before items are added.
        /// </summary>
        public System.Collections.Generic.List<int> MinionList = default;


        public PlayerTownBattleEventData(Guid uniqueId, AvatarEventType eventType, AvatarEventState eventState, DateTime stateStartTime) :
            base(uniqueId, eventType, eventState, stateStartTime)
        { }
    }
}

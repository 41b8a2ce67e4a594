using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
	/// <summary>
	/// NOTE: This class is not thread safe. It operates with the assumption that no outside object will ever access any methods
	/// unless it is on the main thread. Ideally, one should always assume that these methods are not thread safe. If you fail to make
	/// these methods thread safe, you may cause unexpected crash errors/bugs/race conditions in the future, when those future programmers modifying the method
	/// assume it will ALWAYS be accessed from the main thread.
    /// 
    /// Bottom line: If a new method starts having multithreading issues, we should make it thread safe. If not, do not waste company time adding thread safety features.
    /// IT IS OUR RESPONSIBILITY TO ALWAYS RESTRICT ACCESS TO METHODS THAT ARE NOT THREAD SAFE IN THE FIRST PLACE.
	/// </summary>
    [Serializable]
    public class QuestStateData : BaseStateData
    {
        //serialized.
        private int _categoryId; //the category this quest belongs to. Mirrors the NPC's category this quest originated from.
        private int _dialogueId; // the dialogue id used to find the quest dialogue for text data.
        private int _prologueId; // the prologue id used to find the prologue dialogue for text data.
        private int _questId; // this is not unique in the universe, but we simply track the ID because we don't actually need to track multiple quest state data with the same reference ID. If a quest is deleted, we NEED to remove its unique id from the npc clutter. The QuestManager handles that.
        private int _npcId; //the id of the NPC that originally instantiated this quest. (Only useful for tutorial/onboarding)
        public Dictionary<int, int> Rewards; //reward amount as values, item id as keys.
        public Dictionary<int, int> Objectives; //objective amounts, as values, item id as keys.
        public Dictionary<int, int> Progression; //the progress values for every item in Objectives. Objectives and Progression should always share the same ids as keys.
        public QuestStatusIdentifier Status;
        private SerializableVector3 _questTargetPosition;

        public QuestStateData(int npcId, int questId, int categoryId, int dialogueId, int prologueId, SerializableVector3 questTargetPosition, Dictionary<int, int> objectives, Dictionary<int, int> rewards, long uniqueId) : base(uniqueId)
        {
            _npcId = npcId;
            _questId = questId;
            _categoryId = categoryId;
            _dialogueId = dialogueId;
            _prologueId = prologueId;
            _questTargetPosition = questTargetPosition;
            Rewards = rewards;
            Objectives = objectives;
            Status = QuestStatusIdentifier.PREWARMING;
            Progression = new Dictionary<int, int>();
        }

        public override string InternalName => string.Empty;

        #region Serialization

        public int CategoryId => _categoryId;
        public int DialogueId => _dialogueId;
        public int PrologueId => _prologueId;
        public int QuestId => _questId;
        public int NPCId => _npcId;
        public SerializableVector3 QuestTargetPosition => _questTargetPosition;

        #endregion

        #region Progression Management

        public void UpdateProgress(int progressionId, int progression, bool increment = true)
        {
            if (Progression == null)
            {
                Progression = new Dictionary<int, int>();
            }

            if (!Progression.ContainsKey(progressionId))
            {
                Progression.Add(progressionId, progression);
            }
            else
            {
                if (increment)
                {
                    Progression[progressionId] += progression;
                }
                else
                {
                    Progression[progressionId] = progression;
                }
            }
        }

        public bool GetProgress(int progressionId, out int progression)
        {
            if (Progression == null)
            {
                progression = -1;
                return false;
            }

            return Progression.TryGetValue(progressionId, out progression);
        }

        #endregion
    }
}

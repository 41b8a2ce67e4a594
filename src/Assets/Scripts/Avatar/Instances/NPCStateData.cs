using System;
using System.Collections.Generic;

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
    public class NPCStateData : CharacterStateData
    {
        // Serialization
        public NPCBehaviourIdentifier PreviousBehaviourId;
        public NPCBehaviourIdentifier CurrentBehaviourId;
        public Dictionary<NPCBehaviourIdentifier, DateTime> LatestBehaviourStartTimes;
        public Dictionary<NPCBehaviourIdentifier, DateTime> LatestBehaviourEndTimes;
        public Dictionary<NPCStateInfoIdentifier, long> NpcStateInfo;

	    public NPCStateData(int characterId, SerializableVector3 position, long uniqueId) : base(characterId, position, uniqueId)
		{
	    }

		public override string InternalName => string.Empty;
		
	    #region State Management

	    /// <summary>
	    /// Handles transition of currentBehaviour to the specified behaviour.
	    /// </summary>
	    /// <param name="behaviourId"></param>
		/// <param name="ignoreCurrentBehaviour"></param>
	    public void ChangeBehaviour(NPCBehaviourIdentifier behaviourId, bool ignoreCurrentBehaviour = false)
	    {
		    if (CurrentBehaviourId == behaviourId && !ignoreCurrentBehaviour)
		    {
			    return;
		    }

		    //prepare data if null
		    if (LatestBehaviourStartTimes == null)
		    {
			    LatestBehaviourStartTimes = new Dictionary<NPCBehaviourIdentifier, DateTime>();
		    }

		    if (LatestBehaviourEndTimes == null)
		    {
			    LatestBehaviourEndTimes = new Dictionary<NPCBehaviourIdentifier, DateTime>();
		    }

		    //record ends (for previous behaviour)
			DateTime latestEndTime = DateTime.UtcNow;
		    if (LatestBehaviourEndTimes.ContainsKey(CurrentBehaviourId))
		    {
			    LatestBehaviourEndTimes[CurrentBehaviourId] = latestEndTime;
		    }
		    else
		    {
			    LatestBehaviourEndTimes.Add(CurrentBehaviourId, latestEndTime);
		    }

		    //copy current to previous, set the new current
		    PreviousBehaviourId = CurrentBehaviourId;
		    CurrentBehaviourId = behaviourId;


            //record starts (for new behaviour)
			if (LatestBehaviourStartTimes.ContainsKey(behaviourId))
		    {
			    LatestBehaviourStartTimes[behaviourId] = latestEndTime;
		    }
		    else
		    {
			    LatestBehaviourStartTimes.Add(behaviourId, latestEndTime);
		    }
	    }

	    /// <summary>
	    /// Gets the most recent DateTime an NPC started the given behaviour
	    /// </summary>
	    /// <param name="behaviourId"></param>
	    /// <param name="startTime">Output parameter for the startTime. If method is false, startTime recieves the Default DateTime as described by (System.DateTime.MinValue).</param>
	    /// <returns>False if the NPC has never been in the behaviour (startTime will be default), true otherwise.</returns>
	    public bool GetLatestBehaviourStartTime(NPCBehaviourIdentifier behaviourId, out DateTime startTime)
	    {
		    if (LatestBehaviourStartTimes == null)
		    {
				startTime = DateTime.MinValue;
				return false;
		    }

		    return LatestBehaviourStartTimes.TryGetValue(behaviourId, out startTime);
	    }

		/// <summary>
		/// Gets the most recent DateTime an NPC ended the given behaviour (stopped being in that behaviour)
		/// </summary>
		/// <param name="behaviourId"></param>
		/// <param name="endTime">Output parameter for the endTime. If method is false, endTime recieves the Default DateTime as described by (System.DateTime.MinValue).</param>
		/// <returns>False if the NPC has never been in the behaviour (and therefore never left it) (endTime will be default), true otherwise.</returns>
		public bool GetLatestBehaviourEndTime(NPCBehaviourIdentifier behaviourId, out DateTime endTime)
	    {
		    if (LatestBehaviourEndTimes == null)
		    {
			    endTime = DateTime.MinValue;
			    return false;
		    }

		    return LatestBehaviourEndTimes.TryGetValue(behaviourId, out endTime);
	    }

	    #endregion

        #region NPC State Info

        public void AddNPCStateInfo(NPCStateInfoIdentifier npcStateInfoId, long value, bool overrideExisting = true)
        {
            if (NpcStateInfo == null)
            {
                NpcStateInfo = new Dictionary<NPCStateInfoIdentifier, long>();
            }

            if (!NpcStateInfo.ContainsKey(npcStateInfoId))
            {
                NpcStateInfo.Add(npcStateInfoId, value);
            }
            else if (overrideExisting)
            {
                NpcStateInfo[npcStateInfoId] = value;
            }
        }

        public bool GetNPCStateInfo(NPCStateInfoIdentifier npcStateInfoId, out long value)
        {
            if (NpcStateInfo == null)
            {
                NpcStateInfo = new Dictionary<NPCStateInfoIdentifier, long>();
            }

            return NpcStateInfo.TryGetValue(npcStateInfoId, out value);
        }

        public void RemoveNPCStateInfo (NPCStateInfoIdentifier npcStateInfoId)
        {
            if (NpcStateInfo == null)
            {
                NpcStateInfo = new Dictionary<NPCStateInfoIdentifier, long>();
            }

            if (NpcStateInfo.ContainsKey(npcStateInfoId))
            {
                NpcStateInfo.Remove(npcStateInfoId);
            }
        }

        #endregion
    }
}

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
    public class BuildingStateData : BaseStateData
    {
		private int _buildingId;
		public int AreaId;
        public int Level;

        public BuildingStateIdentifier CurrentState;

        public SerializableVector2i OriginTile;
        public CardinalRotationIdentifier Rotation;

        public List<SerializableVector2i> BuildingsTiles;
        public bool PreplacedBuilding;
        public Dictionary<BuildingStateIdentifier, DateTime> StateStartTimes;

        public BuildingStateData(int buildingId, int areaId, long uniqueId, List<SerializableVector2i> buildingsTiles, SerializableVector2i originTile, CardinalRotationIdentifier rotation) : base(uniqueId)
        {
	        Level = 1;
			_buildingId = buildingId;
			AreaId = areaId;
            Rotation = rotation;
            OriginTile = originTile;
            BuildingsTiles = buildingsTiles;
            StateStartTimes = new Dictionary<BuildingStateIdentifier, DateTime>();
            PreplacedBuilding = false;
        }

	    // SERIALIZATION
	    public int BuildingId => _buildingId;

	    public override string InternalName => string.Empty;

	    #region State Management

        public void SetBuildingState(BuildingStateIdentifier newState, bool cancelOtherStates, bool ignoreCurrentState = false)
        {
            SetBuildingState(newState, DateTime.UtcNow, cancelOtherStates, ignoreCurrentState);
        }

        public void SetBuildingState(BuildingStateIdentifier newStateId, DateTime stateStartTime, bool cancelOtherStates, bool ignoreCurrentState = false)
        {
            if (!ignoreCurrentState && IsStateActive(newStateId))
            {
                return;
            }
            if (cancelOtherStates)
            {
                CurrentState = newStateId;
                StateStartTimes.Clear();
            }
            else
            {
                CurrentState |= newStateId;
            }
            StateStartTimes[newStateId] = stateStartTime;
        }

        public void CancelBuildingState(BuildingStateIdentifier stateId)
        {
            if (!IsStateActive(stateId))
            {
                return;
            }
            CurrentState = CurrentState & ~stateId;
            StateStartTimes.Remove(stateId);
        }

        public bool IsStateActive(BuildingStateIdentifier stateId)
        {
            return (CurrentState & stateId) == stateId;
        }

        public bool IsStateActive(params BuildingStateIdentifier[] stateIds)
        {
            for (int i=0; i < stateIds.Length; i++)
            {
                if (IsStateActive(stateIds[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public DateTime GetStateStartTime(BuildingStateIdentifier stateId)
        {
            if (StateStartTimes.ContainsKey(stateId))
            {
                return StateStartTimes[stateId];
            }
            return DateTime.MinValue;
        }

        public void UpdateStateStartTimes(TimeSpan timeSpan)
        {
            foreach (BuildingStateIdentifier stateId in new List<BuildingStateIdentifier>(StateStartTimes.Keys))
            {
                StateStartTimes[stateId] = StateStartTimes[stateId].Add(timeSpan);
            }
        }

        public void UpdateBuildingState(BuildingStateIdentifier stateId, Dictionary<BuildingStateIdentifier, DateTime> startTimes)
        {
            CurrentState = stateId;
            StateStartTimes = startTimes;
        }

        #endregion
    }
}

/*
 * Base for state records that carry a fixed unique id plus a map of long values keyed by
 * StateInfoIdentifier. Every accessor recreates the map when it is null, since the field is public
 * and can be set to null. AddStateInfo keeps an existing value, UpdateStateInfo overwrites or
 * adds, RemoveStateInfo ignores missing keys, and GetStateInfo returns false with value 0 for an
 * absent key.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    public abstract class BaseStateData : BaseData
    {
        /// <summary>
        /// Set only by the constructor; UniqueId has no setter.
        /// </summary>
        private long _uniqueId;
        public Dictionary<StateInfoIdentifier, long> StateInfo;

        public long UniqueId
        {
            get { return _uniqueId; }
        }

        public BaseStateData( long uniqueId )
        {
            _uniqueId = uniqueId;
            StateInfo = new Dictionary<StateInfoIdentifier, long>();
        }

        public bool GetStateInfo(StateInfoIdentifier stateInfoId, out long value)
        {
            if(StateInfo == null)
            {
                StateInfo = new Dictionary<StateInfoIdentifier, long>();
            }

            return StateInfo.TryGetValue(stateInfoId, out value);
        }

        public void AddStateInfo(StateInfoIdentifier stateInfoId, long value)
        {
            if (StateInfo == null)
            {
                StateInfo = new Dictionary<StateInfoIdentifier, long>();
            }

            if(StateInfo.ContainsKey(stateInfoId))
            {
                return;
            }

            StateInfo.Add(stateInfoId, value);
        }

        public void UpdateStateInfo(StateInfoIdentifier stateInfoId, long value)
        {
            if (StateInfo == null)
            {
                StateInfo = new Dictionary<StateInfoIdentifier, long>();
            }

            StateInfo[stateInfoId] = value;
        }

        public void RemoveStateInfo(StateInfoIdentifier stateInfoId )
        {
            if (StateInfo == null)
            {
                StateInfo = new Dictionary<StateInfoIdentifier, long>();
            }
            if (StateInfo.ContainsKey(stateInfoId))
            {
                StateInfo.Remove(stateInfoId);
            }
        }
    };
}

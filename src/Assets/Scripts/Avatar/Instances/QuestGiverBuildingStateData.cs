using System;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    /// <summary>
    /// QuestGiverBuildings (represented by a QuestGiverBuildingEntity and managed by QuestGiverBuildingManager)
    /// check with the QuestManager every so often in order to see if their quests have expired, and are therefore invalid. When they realize their quests are expired, they start a procedure to
    /// roll their next quest, which takes a configurable amount of seconds. This class holds the state data for those building and tracks when a building has expired.
    /// </summary>
    public class QuestGiverBuildingStateData : BaseStateData
    {
        public Dictionary<int, DateTime> SlotAvailableTimes; // the time at which the slot is set to come back online

        public QuestGiverBuildingStateData(long uniqueId) : base(uniqueId)
        {
            SlotAvailableTimes = new Dictionary<int, DateTime>();
        }
    }
}

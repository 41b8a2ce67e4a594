/*
 * Plain quest record with public fields for the id, ordering, size, giver, rewards and required
 * items. The constructor sets the id, size, sequence and level, and creates an empty RequiredItems
 * list; RewardItems stays null until it is assigned. ToString builds a one-line summary, and its
 * helper lists every required item as [value x id].
 */
using DraroZo.Avatar;
using System.Collections.Generic;

namespace DraroZo.Services.Shared
{
    public class Quest
    {
        public int QuestId;
        public int Sequence;
        public QuestSize Size;

        public int Giver;

        public int GoldReward;
        public int ExpReward;
        public List<ItemTuple> RequiredItems;
        public List<ItemTuple> RewardItems;
        public int RequiredPlayerLevel;

        public Quest(int questId, QuestSize size, int sequence, int requiredPlayerLevel)
        {
            QuestId = questId;
            RequiredItems = new List<ItemTuple>();
            Sequence = sequence;
            Size = size;
            RequiredPlayerLevel = requiredPlayerLevel;
        }

        public override string ToString()
        {
            return string.Format("QuestId: {0} - Sequence: {1} - Size: {2} - Giver: {3} - Gold: {4} - Exp: {5} - ReqItems: {6}", QuestId, Sequence, Size, Giver, GoldReward, ExpReward, ItemsToString());
        }

        /// <summary>
        /// Each required item appends "[ValuexId] " with a trailing space, so an empty list yields
        /// an empty string.
        /// </summary>
        private string ItemsToString()
        {
            string rString = string.Empty;
            foreach(ItemTuple t in RequiredItems)
            {
                rString += string.Format("[{0}x{1}] ", t.Value, t.Id);
            }

            return rString;
        }
    }
}

/*
 * A plain settable data holder with no logic: candidate quest-giver ids, requestable item ids and
 * reward item tuples, a count for each pool, an expected quest count and a flag. Every list
 * property starts null until it is assigned.
 */
using System.Collections.Generic;
using DraroZo.Avatar;

namespace DraroZo.Services.Shared {
    public class QuestData {
    
        public List<int> PotentialQuestGivers {
            get;
            set;
        }
        public int ExpectedQuestsToLevel {
            get;
            set;
        }
        public int NumberOfItemsToRequest {
            get;
            set;
        }
        public List<int> PotentialItemsToRequest {
            get;
            set;
        }
        public List<ItemTuple> PotentialRewardItems {
            get;
            set;
        }
        public int NumberOfItemRewards {
            get;
            set;
        }
        public bool IsForwardLooking {
            get;
            set;
        }
    }
}

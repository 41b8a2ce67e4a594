/*
 * Serializable reward table matched by RewardTableId, with a drop chance and weighted items.
 */
using System;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    [Serializable]
    public class ItemRarityTupleList
    {
        public int RewardTableId;

        public float RewardDropChance;

        public List<ItemRarityTuple> RewardList;
    }
}

/*
 * Serializable pairing of an item with its integer weight in a reward draw.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
    [Serializable]
    public class ItemRarityTuple
    {
        public ItemTuple Item;

        [Tooltip("Higher number means more common")]
        public int Rarity;
    }
}

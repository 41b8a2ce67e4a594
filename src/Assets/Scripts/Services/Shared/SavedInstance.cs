/*
 * Collects the saved state of a game instance into one serializable object made of sixteen lists,
 * one for each kind of record such as buildings, NPCs, tiles, events and quest-giver buildings.
 * The constructor creates every list empty, so none is null after construction. Clear empties each
 * list in place rather than replacing it, so any code holding one of these lists sees it emptied
 * and the object can be refilled and reused.
 */
using System;
using System.Collections.Generic;

using DraroZo.Avatar;
using DraroZo.Avatar.Events;

namespace DraroZo.Services.Shared
{


    /// <summary>
    /// This encapsulates the instance information that needs saving, to be decoupled from the actual avatar components
    /// </summary>
    [Serializable]
    public class SavedInstance
    {
        /// <summary>
        /// The fields are public and can be reassigned; if one is set to null, Clear throws on that
        /// list.
        /// </summary>
        public List<BuildingStateData> Buildings;
        public List<NPCStateData> NPCs;
        public List<ItemStateData> Items;
        public List<GiftStateData> Gifts;
        public List<StatueStateData> Statues;
        public List<SaleSlotStateData> SaleSlots;
        public List<SavedArea> Areas;
        public List<SavedTile> TileMap;
        public List<HarvestableStateData> Harvestables;
        public List<LootStateData> Loot;
        public List<CharacterStateData> Animals;
        public List<StoredEventStateData> Events;
        public List<MinionStateData> Minions;
        public List<RewardBoxStateData> LevelUpRewardBoxes;
        public List<FishingStateData> FishingMinigames;
        public List<QuestGiverBuildingStateData> QuestGiverBuildings;
        
        /// <summary>
        /// A new list field needs to be created here and also emptied in Clear, or it stays null or
        /// keeps old entries.
        /// </summary>
        public SavedInstance()
        {
            Buildings = new List<BuildingStateData>();
            NPCs = new List<NPCStateData>();
            Items = new List<ItemStateData>();
            Gifts = new List<GiftStateData>();
            Statues = new List<StatueStateData>();
            SaleSlots = new List<SaleSlotStateData>();
            Areas = new List<SavedArea>();
            TileMap = new List<SavedTile>();
            Harvestables = new List<HarvestableStateData>();
            Loot = new List<LootStateData>();
            Animals = new List<CharacterStateData>();
            Events = new List<StoredEventStateData>();
            Minions = new List<MinionStateData>();
            LevelUpRewardBoxes = new List<RewardBoxStateData>();
            FishingMinigames = new List<FishingStateData>();
            QuestGiverBuildings = new List<QuestGiverBuildingStateData>();

        }

        /// <summary>
        /// Clears in place to keep each list object and its capacity for the next save.
        /// </summary>
        public void Clear()
        {
            Buildings.Clear();
            NPCs.Clear();
            Items.Clear();
            Gifts.Clear();
            Statues.Clear();
            SaleSlots.Clear();
            Areas.Clear();
            TileMap.Clear();
            Harvestables.Clear();
            Loot.Clear();
            Animals.Clear();
            Events.Clear();
            Minions.Clear();
            LevelUpRewardBoxes.Clear();
            FishingMinigames.Clear();
            QuestGiverBuildings.Clear();
        }


    }

}

/*
 * Holds the saved state of one level as a set of dictionaries, most keyed by a long id, so state
 * objects can be found, added or removed by that id. The constructor creates every collection
 * empty, so no field starts null and callers can add entries without null checks. Events are
 * grouped twice: first by event type, then by a Guid per event.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Events;

namespace DraroZo.Avatar
{
    /// <summary>
    /// A data dump for the level/world being played, including building tiles, NPC tiles, buildings, and everything else in the world.
    /// </summary>
    [Serializable]
    public class LevelInstance : BaseData
    {
        /// <summary>
        /// Keyed by tile coordinate, so a tile is found by its position rather than by an id.
        /// </summary>
        public Dictionary<SerializableVector2i, TileData> TileMap;
        public Dictionary<long, BuildingStateData> Buildings;
        public Dictionary<long, NPCStateData> NPCs;
        public Dictionary<long, ItemStateData> Items;
        public Dictionary<long, GiftStateData> Gifts;
        public Dictionary<long, StatueStateData> Statues;
        public Dictionary<long, SaleSlotStateData> SaleSlots;
        /// <summary>
        /// Maps an int area id to a flag, so an absent key and a stored false are two separate
        /// cases for readers.
        /// </summary>
        public Dictionary<int, bool> UnlockedAreas;
        public Dictionary<long, HarvestableStateData> Harvestables;
        public Dictionary<long, LootStateData> Loot;
        /// <summary>
        /// Animals use plain CharacterStateData, without the behaviour tracking that NPCStateData
        /// adds.
        /// </summary>
        public Dictionary<long, CharacterStateData> Animals;
        public Dictionary<AvatarEventType, Dictionary<Guid, BaseEventStateData>> Events;
        public Dictionary<long, MinionStateData> Minions;
        public Dictionary<long, RewardBoxStateData> LevelUpRewardBoxes;
        public Dictionary<long, FishingStateData> FishingMinigames;
	    public Dictionary<long, QuestGiverBuildingStateData> QuestGiverBuildings;
	    

        public LevelInstance()
        {
            TileMap = new Dictionary<SerializableVector2i, TileData>();
            Buildings = new Dictionary<long, BuildingStateData>();
            NPCs = new Dictionary<long, NPCStateData>();
            Items = new Dictionary<long, ItemStateData>();
            Gifts = new Dictionary<long, GiftStateData>();
            Statues = new Dictionary<long, StatueStateData>();
            SaleSlots = new Dictionary<long, SaleSlotStateData>();
            UnlockedAreas = new Dictionary<int, bool>();
            Harvestables = new Dictionary<long, HarvestableStateData>();
            Loot = new Dictionary<long, LootStateData>();
            Animals = new Dictionary<long, CharacterStateData>();
            Events = new Dictionary<AvatarEventType, Dictionary<Guid, BaseEventStateData>>();
            Minions = new Dictionary<long, MinionStateData>();
            LevelUpRewardBoxes = new Dictionary<long, RewardBoxStateData>();
            FishingMinigames = new Dictionary<long, FishingStateData>();
	        QuestGiverBuildings = new Dictionary<long, QuestGiverBuildingStateData>();
        }

        public override string InternalName => string.Empty;

        /// <summary>
        /// Both permission values are constants, the same for every level instance.
        /// </summary>
        public PermissionsType OwnerPermissions => PermissionsType.OWN;
        public PermissionsType VisitorPermissions => PermissionsType.VISIT;
    }
}

/*
 * Declares the instance service contract and the types it hands off. It covers switching
 * instances, tiles, and per-kind state for buildings, NPCs, animals, items, loot, gifts, statues,
 * harvestables, sale slots, areas, events, minions, reward boxes and fishing minigames. Add calls
 * mostly take an int type id, while Get, Update and Remove take a long unique id, and events use a
 * Guid. Many getters take a fromHomeInstance flag that defaults to false.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DraroZo.Avatar;
using DraroZo.Avatar.Events;
using DraroZo.Services.Client;
using DraroZo.Services.Client.Core;

namespace DraroZo.Services.Shared
{
    #region Handoff Types and Enums
    /// <summary>
    /// Handler for AreaUnlocked; areaId is the same int that UnlockArea takes.
    /// </summary>
    public delegate void InstanceAreaEventHandler(int areaId);
    /// <summary>
    /// Delivers a batch of tiles in one call, as TilesUpdated does.
    /// </summary>
    public delegate void MultiTileEventHandler(List<TileData> tiles);

    /// <summary>
    /// Values run from 1 to 17 with no zero member, so default(QuestSize) is 0 and matches no name.
    /// </summary>
    public enum QuestSize
    {
        SHORT = 1,
        MEDIUM = 2,
        LONG = 3,
        COMMON_MARKET = 4,
        /// <summary>
        /// Values do not follow length: SHORT2 is 5 while LONG is 3.
        /// </summary>
        SHORT2 = 5,
        MEDIUM2 = 6,
        COMMON_TUNDRA = 7,
        QUEST_BUILDING_SHORT = 8,
        QUEST_BUILDING_MEDIUM = 9,
        QUEST_BUILDING_LONG = 10,
        QUEST_BUILDING_SHORT2 = 11,
        QUEST_BUILDING_MEDIUM2 = 12,
        QUEST_BUILDING_MEDIUM3 = 13,
        QUEST_BUILDING_LONG2 = 14,
        QUEST_BUILDING_LONG3 = 15,
        COMMON_CITY = 16,
        QUEST_BUILDING_MEDIUM4 = 17
    }

    /// <summary>
    /// Handoff struct used to save area data.
    /// </summary>
    public struct SavedArea
    {
        public int AreaId;
        public bool Unlocked;
    }

    /// <summary>
    /// Handoff struct used to save tile data.
    /// </summary>
    public struct SavedTile
    {
        /// <summary>
        /// Grid position of the tile, held in a serializable vector type.
        /// </summary>
        public SerializableVector2i Coordinates;
        public TileType Type;
        public RoadType Road;
        public RoadConnection Connection;
        /// <summary>
        /// Locked and TileOccupied are independent, so a tile can be either, both or neither.
        /// </summary>
        public bool Locked;
        public bool TileOccupied;
    }

    /// <summary>
    /// Identifies player relationship action types.
    /// </summary>
    public enum PlayerRelationshipActionIdentifier
    {
        NONE = 0,
        FOLLOW = 1,
        UNFOLLOW = 2,
        UPDATE = 3,
        NEW_FOLLOWER = 4,
        FOLLOWER_LOST = 5
    }

    /// <summary>
    /// Handoff structure for player relation updates.
    /// </summary>
    public struct PlayerRelationshipUpdateTuple
    {
        /// <summary>
        /// Followers and followed players are kept in separate lists of full profiles.
        /// </summary>
        public List<PlayerProfile> FollowerList;
        public List<PlayerProfile> FollowedPlayersList;
    }
    #endregion

    public interface IInstanceService : IGameService
    {
        //--- Events ---
        event InstanceAreaEventHandler AreaUnlocked;
        event MultiTileEventHandler TilesUpdated;

        //--- Properties ---
        PermissionsType CurrentPermissions { get; }
        /// <summary>
        /// Fully qualified as the client InstanceType enum, which runs from UNKNOWN to PUBLIC.
        /// </summary>
        Client.InstanceType CurrentInstanceType { get; }
        PlayerProfile OwnerProfile { get; }

        //--- Instance Control ---
        void ChangeInstance(string ownerId);
        /// <summary>
        /// Fixed-target switches; ChangeInstance takes an owner id for any other instance.
        /// </summary>
        void ChangeToHomeInstance();
        void ChangeToCommonArea();
        void ChangeToNPCInstance();
        /// <summary>
        /// Compares against a location id string rather than a player profile.
        /// </summary>
        bool IsPlayerInSameInstance(string locationId);

        //--- Tiles ---
        TileData GetTile(int x, int y);
        List<TileData> GetAllTiles();
        /// <summary>
        /// Takes changed tiles as a batch, the same shape that TilesUpdated reports.
        /// </summary>
        void UpdateTiles(List<TileData> updatedData);

        //--- Buildings ---
        void AddBuilding(int buildingId, List<TileData> buildingTiles, CardinalRotationIdentifier rotation, BuildingStateIdentifier initialState);
        /// <summary>
        /// Takes a long unique id, while AddBuilding takes an int building type id.
        /// </summary>
        void UpdateBuilding(long buildingId, List<TileData> buildingTiles, CardinalRotationIdentifier rotation);
        void RemoveBuilding(long uniqueId);
        BuildingStateData GetBuilding(long uniqueId, bool fromHomeInstance = false);
        BuildingStateData GetFirstBuildingOfType(int buildingId, bool fromHomeInstance = false);
        int GetBuildingCount(int buildingId, bool fromHomeInstance = false);
        int GetBuildingCountWithMinimumLevel(int buildingId, int minLevel, bool fromHomeInstance = false);
        /// <summary>
        /// The InState and NotInState counts filter on the same BuildingStateIdentifier in opposite
        /// ways.
        /// </summary>
        int GetBuildingCountWithBuildingInState(int buildingId, BuildingStateIdentifier stateId, bool fromHomeInstance = false);
        int GetBuildingCountWithBuildingNotInState(int buildingId, BuildingStateIdentifier stateId, bool fromHomeInstance = false);

        //--- NPCs ---
        void AddNPC(int characterId, SerializableVector3 position);
        /// <summary>
        /// Filters by the int character id used by AddNPC and returns a list.
        /// </summary>
        List<NPCStateData> GetNPCsOfType(int characterIdentifier);
        NPCStateData GetNPC(long uniqueId, bool fromHomeInstance = false);
        void RemoveNPC(long uniqueId);

        //--- Animals ---
        void AddAnimal(int characterId, SerializableVector3 position);
        /// <summary>
        /// Returns the general CharacterStateData type and has no fromHomeInstance flag.
        /// </summary>
        CharacterStateData GetAnimal(long uniqueId);
        void RemoveAnimal(long uniqueId);

        //--- Items ---
        void AddItem(int itemId, string placerId, TileData itemTile, List<TileData> occupiedTiles, CardinalRotationIdentifier rotation);
        /// <summary>
        /// Takes a unique id with a tile, occupied tiles and rotation, matching AddItem without the
        /// item id and placer.
        /// </summary>
        void UpdateItem(long uniqueId, TileData itemTile, List<TileData> occupiedTiles, CardinalRotationIdentifier rotation);
        void RemoveItem(long uniqueId);
        ItemStateData GetItem(long uniqueId, bool fromHomeInstance = false);
        /// <summary>
        /// Counts by the int item id, not by unique id.
        /// </summary>
        int GetItemCount(int itemId, bool fromHomeInstance = false);

        //--- Loot ---
        void AddLoot(int lootId, int lootAmount, SerializableVector3 spawnPosition, SerializableVector3 lootPosition, TileData lootTile);
        LootStateData GetLoot(long uniqueId, bool fromHomeInstance = false);
        void RemoveLoot(long uniqueId);

        //--- Gifts ---
        void AddGift(int itemId, int itemAmount, string senderName, int senderAvatarId, string senderId, string message, TileData giftTile);
        /// <summary>
        /// The open flag is the only value this changes.
        /// </summary>
        void UpdateGift(long uniqueId, bool isOpen);
        GiftStateData GetGift(long uniqueId, bool fromHomeInstance = false);
        void RemoveGift(long uniqueId);

        //--- Statues ---
        void AddStatue(string placerId, TileData statueTile, CardinalRotationIdentifier rotation);
        void UpdateStatue(long uniqueId, int hatId, int maskId);
        StatueStateData GetStatue(long uniqueId, bool fromHomeInstance = false);
        void RemoveStatue(long uniqueId);

        //--- Harvestables ---
        HarvestableStateData GetHarvestable(long uniqueId, bool fromHomeInstance = false);
        /// <summary>
        /// Harvestables have Get and Remove calls but no Add call.
        /// </summary>
        void RemoveHarvestable(long uniqueId);

        //--- Sale Slots ---
        void AddSaleSlot(long buildingUid, SaleSlotStateIdentifier slotState);
        SaleSlotStateData GetSaleSlot(long uniqueId, bool fromHomeInstance = false);
        List<SaleSlotStateData> GetAllSaleSlots(bool fromHomeInstance = false);
        /// <summary>
        /// Takes the whole SaleSlotStateData rather than an id and separate fields.
        /// </summary>
        void UpdateSaleSlot(SaleSlotStateData slotData);
        void RemoveSaleSlot(long uniqueId);

        //--- Areas ---
        void UnlockArea(int areaId);
        bool IsAreaUnlocked(int areaId, bool fromHomeInstance = false);

        //--- Events ---
        void AddEvent(BaseEventStateData eventData);
        /// <summary>
        /// T must derive from BaseEventStateData.
        /// </summary>
        List<T> GetEventData<T>(AvatarEventType eventType) where T : BaseEventStateData;
        /// <summary>
        /// Removal needs both the event type and the Guid.
        /// </summary>
        void RemoveEvent(AvatarEventType eventType, Guid uniqueId);

        //--- Minions ---
        void AddMinion(int minionId, SerializableVector3 position);
        /// <summary>
        /// Minion lookups have no fromHomeInstance flag.
        /// </summary>
        MinionStateData GetMinion(long uniqueId);
        List<MinionStateData> GetAllMinions();
        void RemoveMinion(long uniqueId);

        //--- Level Reward Boxes ---
        void AddLevelRewardBox(int playerLevel, string placerId);
        RewardBoxStateData GetLevelRewardBox(long uniqueId, bool fromHomeInstance = false);
        int CountSpawnedRewardBoxes(bool fromHomeInstance = false);
        void RemoveLevelRewardBox(long uniqueId);

        //--- Minigames ---
        void AddFishingMinigame(int fishesInThePond, DateTime lastPassiveFishSpawn, List<DateTime> activeLures, long uniqueId, MinigameIdentifier minigameIdentifier, SerializableVector3 origin);
        /// <summary>
        /// Fishing minigames can be listed, but this contract has no single get or remove call for
        /// them.
        /// </summary>
        List<FishingStateData> GetAllFishingMinigames();
    }
}

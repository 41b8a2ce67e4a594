/*
 * Static helpers for the services layer: a service initialization priority table, conversion of
 * server user profiles into player profiles, path joining, event payload deserialization, a town
 * id test, and the rebuild of a saved level into a LevelInstance. ConvertToLevelInstance fills the
 * tile map first, then links each placed object to its tile by coordinate, and uses
 * DeserializeEventData for stored event payloads. Any exception during that rebuild is logged and
 * turned into a null result, so callers must handle null.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using DraroZo.Avatar;
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.Events;

using DraroZo.Services.Shared;
using DraroZo.Services.Client;
using DraroZo.Services.Rest.API.Model;

using Newtonsoft.Json;

namespace DraroZo.Services.Utils
{
    public static class ServiceUtils
    {
        private static Dictionary<Type, int> _priorityLookup = new Dictionary<Type, int>
        {
            {typeof(BaseGameConfigurationService), 2},
            {typeof(PlayerDataService), 1},
        };

        /// <summary>
        /// Returns -1 for any service whose type is not in the table, so every unlisted service
        /// shares one value below both listed ones.
        /// </summary>
        public static int GetInitializationPriority(IService service)
        {
            if (_priorityLookup.ContainsKey(service.GetIType()))
            {
                return _priorityLookup[service.GetIType()];
            }

            return -1;
        }

        /// <summary>
        /// Missing avatar, customization and level values default to 1, and a null or empty quote
        /// becomes string.Empty; a null profile is logged and yields null rather than throwing.
        /// </summary>
        public static PlayerProfile ConvertToPlayerProfile(UserProfile userProfile)
        {
            if (userProfile == null)
            {
                Debug.LogError("Trying to convert a null user profile");
                return null;
            }

            return new PlayerProfile(userProfile.DisplayName,
                                     userProfile.AvatarId.HasValue ? userProfile.AvatarId.Value : 1,
                                     userProfile.CustomizationId.HasValue ? userProfile.CustomizationId.Value : 1,
                                     !string.IsNullOrEmpty(userProfile.Quote) ? userProfile.Quote : string.Empty)
            {
                LanroraTag = userProfile.UserId,
                PlayerLevel = userProfile.PlayerLevel.HasValue ? userProfile.PlayerLevel.Value : 1,
            };
        }

        /// <summary>
        /// Folds the parts left to right through Path.Combine, so ("a", "b", "c") becomes
        /// Combine(Combine("a", "b"), "c"); an empty argument list makes Aggregate throw
        /// InvalidOperationException.
        /// </summary>
        public static string CombinePath(params string[] paths)
        {
            return paths.Aggregate(System.IO.Path.Combine);
        }

        /// <summary>
        /// The tile pass must come first because every later pass looks tiles up by coordinate in
        /// TileMap.
        /// </summary>
        public static LevelInstance ConvertToLevelInstance(this SavedInstance savedInstance)
        {
            try
            {
                // Tiles, buildings, NPCs, animals, items, gifts, statues, reward boxes, sale slots
                // and areas are read without a null check, so a null list throws and ends in the
                // catch; the later optional lists are guarded.
                LevelInstance levelInstance = new LevelInstance();
                levelInstance.TileMap = new Dictionary<SerializableVector2i, TileData>();

                // Intialize all the tiles in the level instance
                for (int i = 0; i < savedInstance.TileMap.Count; i++)
                {
                    SavedTile tile = savedInstance.TileMap[i];
                    // Road, connection, lock and occupied flags are copied from the saved tile;
                    // later passes may still overwrite TileOccupied.
                    TileData tileData = new TileData(tile.Type, tile.Coordinates.x, tile.Coordinates.y);
                    tileData.RoadType = tile.Road;
                    tileData.RoadConnection = tile.Connection;
                    tileData.TileLocked = tile.Locked;
                    tileData.TileOccupied = tile.TileOccupied;

                    // Tiles are keyed by coordinate, and when two saved tiles share one, the first
                    // is kept and later ones are logged and dropped.
                    if (levelInstance.TileMap.ContainsKey(new SerializableVector2i(tileData.XCoordinate, tileData.YCoordinate)))
                    {
                        Debug.LogWarningFormat("Duplicate tile found from coords ({0}, {1}), ignoring", tileData.XCoordinate, tileData.YCoordinate);
                        continue;
                    }

                    levelInstance.TileMap.Add(new SerializableVector2i(tileData.XCoordinate, tileData.YCoordinate), tileData);
                }

                // Now the buildings
                for (int i = 0; i < savedInstance.Buildings.Count; i++)
                {
                    BuildingStateData buildingData = savedInstance.Buildings[i];
                    // Entities go into their dictionaries by indexer assignment, so a repeated
                    // UniqueId overwrites the earlier entry instead of throwing.
                    levelInstance.Buildings[buildingData.UniqueId] = buildingData;
                    // Only the origin tile records the building id; the footprint tiles below are
                    // only marked occupied. A coordinate missing from TileMap throws
                    // KeyNotFoundException here, which the catch turns into a null result.
                    levelInstance.TileMap[new SerializableVector2i(buildingData.OriginTile.x, buildingData.OriginTile.y)].BuildingId = buildingData.UniqueId;

                    for (int j = 0; j < buildingData.BuildingsTiles.Count; j++)
                    {
                        SerializableVector2i tile = buildingData.BuildingsTiles[j];
                        levelInstance.TileMap[tile].TileOccupied = true;
                    }
                }

                // Now the NPCs
                for (int i = 0; i < savedInstance.NPCs.Count; i++)
                {
                    // NPCs, animals and sale slots are stored by UniqueId only; no tile is touched
                    // for them.
                    levelInstance.NPCs[savedInstance.NPCs[i].UniqueId] = savedInstance.NPCs[i];
                }

                // Now the Animals
                for (int i = 0; i < savedInstance.Animals.Count; i++)
                {
                    levelInstance.Animals[savedInstance.Animals[i].UniqueId] = savedInstance.Animals[i];
                }

                // Now the items
                for (int i = 0; i < savedInstance.Items.Count; i++)
                {
                    ItemStateData itemData = savedInstance.Items[i];
                    levelInstance.Items[itemData.UniqueId] = itemData;
                    // Items, gifts and statues each write their own id field on the tile and mark
                    // it occupied.
                    levelInstance.TileMap[itemData.TileCoordinate].ItemId = itemData.UniqueId;
                    levelInstance.TileMap[itemData.TileCoordinate].TileOccupied = true;
                }

                // Now the gifts
                for (int i = 0; i < savedInstance.Gifts.Count; i++)
                {
                    GiftStateData giftData = savedInstance.Gifts[i];
                    levelInstance.Gifts[giftData.UniqueId] = giftData;
                    levelInstance.TileMap[giftData.TileCoordinate].GiftId = giftData.UniqueId;
                    levelInstance.TileMap[giftData.TileCoordinate].TileOccupied = true;
                }

                // Now the statues
                for (int i = 0; i < savedInstance.Statues.Count; i++)
                {
                    StatueStateData statueData = savedInstance.Statues[i];
                    levelInstance.Statues[statueData.UniqueId] = statueData;
                    levelInstance.TileMap[statueData.TileCoordinate].StatueId = statueData.UniqueId;
                    levelInstance.TileMap[statueData.TileCoordinate].TileOccupied = true;
                }

                // Now the reward boxes
                for (int i = 0; i < savedInstance.LevelUpRewardBoxes.Count; i++)
                {
                    RewardBoxStateData rewardBoxData = savedInstance.LevelUpRewardBoxes[i];
                    levelInstance.LevelUpRewardBoxes[rewardBoxData.UniqueId] = rewardBoxData;
                    levelInstance.TileMap[rewardBoxData.TileCoordinate].RewardBoxId = rewardBoxData.UniqueId;
                    levelInstance.TileMap[rewardBoxData.TileCoordinate].TileOccupied = false;
                }

                // Loot
                if (savedInstance.Loot != null)
                {
                    for (int i = 0; i < savedInstance.Loot.Count; i++)
                    {
                        LootStateData loot = savedInstance.Loot[i];
                        levelInstance.Loot[loot.UniqueId] = loot;
                        TileData tile;
                        // Loot is the only placement pass that uses TryGetValue, so loot whose
                        // tile is missing is still stored in Loot but left unlinked instead of
                        // failing the whole conversion.
                        if (levelInstance.TileMap.TryGetValue(loot.TileCoordinates, out tile))
                        {
                            tile.LootId = loot.UniqueId;
                            tile.TileOccupied = true;
                        }
                    }
                }

                // Sale Slots
                for (int i = 0; i < savedInstance.SaleSlots.Count; i++)
                {
                    levelInstance.SaleSlots[savedInstance.SaleSlots[i].UniqueId] = savedInstance.SaleSlots[i];
                }

                // Now the areas
                levelInstance.UnlockedAreas = new Dictionary<int, bool>();

                for (int i = 0; i < savedInstance.Areas.Count; i++)
                {
                    // A later entry for the same AreaId overwrites an earlier one.
                    levelInstance.UnlockedAreas[savedInstance.Areas[i].AreaId] = savedInstance.Areas[i].Unlocked;
                }

                // Now the harvestables
                levelInstance.Harvestables = new Dictionary<long, HarvestableStateData>();
                if (savedInstance.Harvestables != null)
                { // This check is here because we do not have harvestables in our initial levelinstance. We do have them after saving
                    for (int i = 0; i < savedInstance.Harvestables.Count; i++)
                    {
                        levelInstance.Harvestables[savedInstance.Harvestables[i].UniqueId] = savedInstance.Harvestables[i];
                        // A collected harvestable keeps its entry in Harvestables, but its tile
                        // gets HarvestableId -1 and is marked unoccupied; any other state links
                        // the id and marks the tile occupied.
                        levelInstance.TileMap[savedInstance.Harvestables[i].TileCoordinates].HarvestableId =
                            savedInstance.Harvestables[i].CurrentState == HarvestableStateIdentifier.COLLECTED ? -1 : savedInstance.Harvestables[i].UniqueId;

                        levelInstance.TileMap[savedInstance.Harvestables[i].TileCoordinates].TileOccupied =
                            savedInstance.Harvestables[i].CurrentState == HarvestableStateIdentifier.COLLECTED ? false : true;
                    }
                }

                // Now the events
                levelInstance.Events = new Dictionary<AvatarEventType, Dictionary<Guid, BaseEventStateData>>();
                if (savedInstance.Events != null)
                {
                    for (int i = 0; i < savedInstance.Events.Count; i++)
                    {
                        // Events are grouped by type into an inner dictionary keyed by UniqueId,
                        // which is created the first time that type appears.
                        if (!levelInstance.Events.ContainsKey(savedInstance.Events[i].EventType))
                        {
                            levelInstance.Events.Add(savedInstance.Events[i].EventType, new Dictionary<Guid, BaseEventStateData>());
                        }

                        switch (savedInstance.Events[i].EventType)
                        {
                            case AvatarEventType.PLAYER_TOWN_BATTLE:
                                // Battle events are deserialized here directly;
                                // DeserializeEventData maps this type to the same class.
                                PlayerTownBattleEventData playerTownBattleData = JsonConvert.DeserializeObject<PlayerTownBattleEventData>(savedInstance.Events[i].StoredData);
                                levelInstance.Events[savedInstance.Events[i].EventType][playerTownBattleData.UniqueId] = playerTownBattleData;
                                break;

                            default:
                                BaseEventStateData eventData = savedInstance.Events[i].EventType.DeserializeEventData(savedInstance.Events[i].StoredData);
                                // DeserializeEventData returns null for event types it does not
                                // handle, and those events are dropped.
                                if (eventData != null)
                                {
                                    levelInstance.Events[savedInstance.Events[i].EventType][eventData.UniqueId] = eventData;
                                }
                                break;
                        }
                    }
                }

                // Minions
                levelInstance.Minions = new Dictionary<long, MinionStateData>();
                // Minions, fishing minigames and quest giver buildings are optional lists: each
                // target dictionary is created empty even when the saved list is null.
                if (savedInstance.Minions != null)
                {
                    for (int i = 0; i < savedInstance.Minions.Count; i++)
                    {
                        levelInstance.Minions[savedInstance.Minions[i].UniqueId] = savedInstance.Minions[i];
                    }
                }

                // Fishing minigames
                levelInstance.FishingMinigames = new Dictionary<long, FishingStateData>();
                if (savedInstance.FishingMinigames != null)
                {
                    for (int i = 0; i < savedInstance.FishingMinigames.Count; i++)
                    {
                        levelInstance.FishingMinigames[savedInstance.FishingMinigames[i].UniqueId] = savedInstance.FishingMinigames[i];
                    }
                }

                // Quest Giver Buildings
                levelInstance.QuestGiverBuildings = new Dictionary<long, QuestGiverBuildingStateData>();
                if (savedInstance.QuestGiverBuildings != null)
                {
                    for (int i = 0; i < savedInstance.QuestGiverBuildings.Count; i++)
                    {
                        levelInstance.QuestGiverBuildings[savedInstance.QuestGiverBuildings[i].UniqueId] = savedInstance.QuestGiverBuildings[i];
                    }
                }

                return levelInstance;
            }
            catch (Exception e)
            {
                // Any failure in the passes above, such as a missing tile coordinate or malformed
                // event JSON, lands here, and the partly built instance is discarded.
                Debug.LogError(string.Format("LIS -- Failed to Convert Saved Instance to Level Instance, Exception: {0}", e.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Maps each event type to its concrete state class and deserializes the JSON with
        /// Json.NET; the nine onboarding types share OnboardingEventData, and any other type is
        /// logged and yields null.
        /// </summary>
        public static BaseEventStateData DeserializeEventData(this AvatarEventType eventType, string data)
        {
            switch (eventType)
            {
                case AvatarEventType.PLAYER_TOWN_NPC_QUEST:
                    return JsonConvert.DeserializeObject<NPCQuestEventStateData>(data);

                case AvatarEventType.PLAYER_TOWN_BATTLE:
                    return JsonConvert.DeserializeObject<PlayerTownBattleEventData>(data);

                case AvatarEventType.ONBOARDING_SAVE_NPC:
                case AvatarEventType.ONBOARDING_ASK_NAME:
                case AvatarEventType.ONBOARDING_INTERACT:
                case AvatarEventType.ONBOARDING_SPAWN_NPC:
                case AvatarEventType.ONBOARDING_TRIGGER_QUEST:
                case AvatarEventType.ONBOARDING_ROCK_HARVEST:
                case AvatarEventType.ONBOARDING_SHOW_POPUP:
                case AvatarEventType.ONBOARDING_TILE_PAINTING:
                case AvatarEventType.ONBOARDING_SHOW_CUTSCENE:
                    return JsonConvert.DeserializeObject<OnboardingEventData>(data);

                default:
                    Debug.LogErrorFormat("ServiceUtils -- Failed to Deserialize Event Data for Event Type {0}", eventType);
                    return null;
            }
        }

        /// <summary>
        /// Compares case-insensitively, so "Common" and "COMMON" are not player towns, while any
        /// other id, including null, is one.
        /// </summary>
        public static bool IsPlayerTown(string townId)
        {
            return !String.Equals("common", townId, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}

// Stand-in for the game's server (a plain stand-in in this process, on 127.0.0.1): the town update requests
// (TownDataUpdateRequestMessage, sent by LevelInstanceService) applied to the stored town (SavedInstance JSON). Each
// answer's payload is what LevelInstanceService.ProcessTownUpdateEvent reads for that action: the added or changed
// state data (BuildingStateData, ItemStateData, ... as the game serializes them), the removed object's UniqueId, the
// unlocked area's id, the updated tiles. Added, moved and removed buildings, items, statues, gifts, NPCs, minions, loot and reward boxes are spawned,
// placed and destroyed once the answer is sent (their client copies read their state from it).
using System;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Services.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DraroZo.GameServer
{
    internal sealed class TownUpdates
    {
        private readonly ServerData _data;
        private readonly TownObjects _objects;
        // Changes of the networked objects, made once the answer is sent: a client copy finds its state in the answer.
        private readonly List<Action> _objectChanges = new List<Action>();

        public TownUpdates(ServerData data, TownObjects objects)
        {
            _data = data;
            _objects = objects;
        }

        // The answer's payload, or null when the request changes nothing (an unknown object, an action the client never sends).
        public string Apply(InstanceActionIdentifier action, Dictionary<TownDataParameterIdentifier, object> p)
        {
            JToken answer = ApplyToTown(action, p);
            if (answer == null)
            {
                Debug.LogWarning("GameServer -- Town request " + action + " changed nothing");
            }
            return answer?.ToString(Formatting.None);
        }

        // Spawns, moves and destroys the networked objects of the last applied request.
        public void ApplyToObjects()
        {
            foreach (Action change in _objectChanges)
            {
                change();
            }
            _objectChanges.Clear();
        }

        private JToken ApplyToTown(InstanceActionIdentifier action, Dictionary<TownDataParameterIdentifier, object> p)
        {
            string now = DateTime.UtcNow.ToString("o");
            switch (action)
            {
                case InstanceActionIdentifier.BUILDING_ADD:
                {
                    int buildingId = Int(p, TownDataParameterIdentifier.OBJECT_ID);
                    int initialState = Int(p, TownDataParameterIdentifier.INITIAL_STATE);
                    JObject building = new JObject
                    {
                        ["BuildingId"] = buildingId,
                        ["AreaId"] = AreaOf(buildingId),
                        ["UniqueId"] = _data.NextUniqueId(),
                        ["Level"] = 1,
                        ["CurrentState"] = initialState,
                        ["OriginTile"] = Json(p, TownDataParameterIdentifier.SINGLE_TILE),
                        ["Rotation"] = Int(p, TownDataParameterIdentifier.OBJECT_ROTATION),
                        ["BuildingsTiles"] = Json(p, TownDataParameterIdentifier.MULTI_TILE),
                        ["PreplacedBuilding"] = false,
                        ["StateStartTimes"] = new JObject { [initialState.ToString()] = now },
                        ["StateInfo"] = new JObject()
                    };
                    return Add("Buildings", building, TownObjects.Kind.Building);
                }
                case InstanceActionIdentifier.BUILDING_MOVE:
                    return Change("Buildings", p, TownObjects.Kind.Building, building =>
                    {
                        building["Rotation"] = Int(p, TownDataParameterIdentifier.OBJECT_ROTATION);
                        building["OriginTile"] = Json(p, TownDataParameterIdentifier.SINGLE_TILE);
                        building["BuildingsTiles"] = Json(p, TownDataParameterIdentifier.MULTI_TILE);
                    });
                case InstanceActionIdentifier.BUILDING_REMOVE:
                    return Remove("Buildings", p);
                case InstanceActionIdentifier.ITEM_ADD:
                    return Add("Items", Item(Int(p, TownDataParameterIdentifier.OBJECT_ID), p, Json(p, TownDataParameterIdentifier.MULTI_TILE)), TownObjects.Kind.Item);
                case InstanceActionIdentifier.ITEM_UPDATE:
                    return Change("Items", p, TownObjects.Kind.Item, item =>
                    {
                        item["TileCoordinate"] = Json(p, TownDataParameterIdentifier.SINGLE_TILE);
                        item["OccupiedTiles"] = Json(p, TownDataParameterIdentifier.MULTI_TILE);
                        item["Rotation"] = Int(p, TownDataParameterIdentifier.OBJECT_ROTATION);
                    });
                case InstanceActionIdentifier.ITEM_REMOVE:
                    return Remove("Items", p);
                case InstanceActionIdentifier.GIFT_ADD:
                {
                    JObject gift = Item(Int(p, TownDataParameterIdentifier.OBJECT_ID), p, null);
                    gift["ItemAmount"] = Int(p, TownDataParameterIdentifier.OBJECT_AMOUNT);
                    gift["SenderName"] = Str(p, TownDataParameterIdentifier.SENDER_NAME);
                    gift["SenderAvatarId"] = Int(p, TownDataParameterIdentifier.SENDER_AVATAR_ID);
                    gift["Message"] = Str(p, TownDataParameterIdentifier.MESSAGE);
                    gift["IsOpen"] = false;
                    return Add("Gifts", gift, TownObjects.Kind.Gift);
                }
                case InstanceActionIdentifier.GIFT_UPDATE:
                    return Change("Gifts", p, null, gift => gift["IsOpen"] = Convert.ToBoolean(p[TownDataParameterIdentifier.GIFT_OPEN]));
                case InstanceActionIdentifier.GIFT_REMOVE:
                    return Remove("Gifts", p);
                case InstanceActionIdentifier.STATUE_ADD:
                {
                    JObject statue = Item((int)ItemIdentifier.STATUE, p, null);
                    statue["CurrentHatId"] = 0;
                    statue["CurrentMaskId"] = 0;
                    return Add("Statues", statue, TownObjects.Kind.Statue);
                }
                case InstanceActionIdentifier.STATUE_UPDATE:
                    return Change("Statues", p, null, statue =>
                    {
                        statue["CurrentHatId"] = Int(p, TownDataParameterIdentifier.HAT_ID);
                        statue["CurrentMaskId"] = Int(p, TownDataParameterIdentifier.MASK_ID);
                    });
                case InstanceActionIdentifier.STATUE_REMOVE:
                    return Remove("Statues", p);
                case InstanceActionIdentifier.SALE_SLOT_UPDATE:
                {
                    JObject slot = (JObject)Json(p, TownDataParameterIdentifier.OBJECT);
                    JObject stored = _data.FindInTown("SaleSlots", Long(p, TownDataParameterIdentifier.OBJECT_ID));
                    if (stored == null)
                    {
                        _data.TownList("SaleSlots").Add(slot);
                    }
                    else
                    {
                        stored.Replace(slot);
                    }
                    return slot.DeepClone();
                }
                case InstanceActionIdentifier.SALE_SLOT_REMOVE:
                    return Remove("SaleSlots", p);
                case InstanceActionIdentifier.NPC_ADD:
                {
                    JObject npc = Character(p);
                    npc["PreviousBehaviourId"] = 0;
                    npc["CurrentBehaviourId"] = 0;
                    npc["LatestBehaviourStartTimes"] = new JObject();
                    npc["LatestBehaviourEndTimes"] = new JObject();
                    npc["NpcStateInfo"] = new JObject();
                    return Add("NPCs", npc, TownObjects.Kind.Npc);
                }
                case InstanceActionIdentifier.NPC_REMOVE:
                    return Remove("NPCs", p);
                case InstanceActionIdentifier.ANIMAL_ADD:
                    return Add("Animals", Character(p), null);
                case InstanceActionIdentifier.ANIMAL_REMOVE:
                    return Remove("Animals", p);
                case InstanceActionIdentifier.MINION_ADD:
                {
                    JObject minion = Character(p);
                    minion["ActionTargets"] = new JArray();
                    return Add("Minions", minion, TownObjects.Kind.Minion);
                }
                case InstanceActionIdentifier.MINION_REMOVE:
                    return Remove("Minions", p);
                case InstanceActionIdentifier.AREA_UNLOCK:
                    return UnlockArea(Int(p, TownDataParameterIdentifier.OBJECT_ID));
                case InstanceActionIdentifier.HARVESTABLE_REMOVE:
                    return Remove("Harvestables", p);
                case InstanceActionIdentifier.LOOT_ADD:
                {
                    JObject loot = new JObject
                    {
                        ["UniqueId"] = _data.NextUniqueId(),
                        ["LootId"] = Int(p, TownDataParameterIdentifier.OBJECT_ID),
                        ["LootAmount"] = Int(p, TownDataParameterIdentifier.OBJECT_AMOUNT),
                        ["SpawnPosition"] = Json(p, TownDataParameterIdentifier.POSITION),
                        ["LootPosition"] = Json(p, TownDataParameterIdentifier.LOOT_POSITION),
                        ["TileCoordinates"] = Json(p, TownDataParameterIdentifier.SINGLE_TILE),
                        ["StateInfo"] = new JObject()
                    };
                    return Add("Loot", loot, TownObjects.Kind.Loot);
                }
                case InstanceActionIdentifier.LOOT_REMOVE:
                    return Remove("Loot", p);
                case InstanceActionIdentifier.TILE_UPDATE:
                    return UpdateTiles((JArray)Json(p, TownDataParameterIdentifier.MULTI_TILE));
                case InstanceActionIdentifier.EVENT_ADD:
                {
                    JToken stored = Json(p, TownDataParameterIdentifier.OBJECT);
                    _data.TownList("Events").Add(stored.DeepClone());
                    return stored;
                }
                case InstanceActionIdentifier.EVENT_REMOVE:
                    return RemoveEvent(Int(p, TownDataParameterIdentifier.OBJECT_TYPE), Str(p, TownDataParameterIdentifier.OBJECT_ID));
                case InstanceActionIdentifier.LEVELUP_REWARD_ADD:
                {
                    JObject box = Item((int)ItemIdentifier.LEVELUP_REWARD_BOX, p, new JArray());
                    box["TileCoordinate"] = new JObject { ["x"] = 0, ["y"] = 0 };
                    box["PlayerLevel"] = Int(p, TownDataParameterIdentifier.PLAYER_LEVEL);
                    box["Spawned"] = false;
                    box["Claimed"] = false;
                    box["ItemsClaimed"] = false;
                    box["ItemsPopulated"] = false;
                    box["Rewards"] = new JArray();
                    return Add("LevelUpRewardBoxes", box, TownObjects.Kind.RewardBox);
                }
                case InstanceActionIdentifier.LEVELUP_REWARD_REMOVE:
                    return Remove("LevelUpRewardBoxes", p);
                case InstanceActionIdentifier.MINIGAME_ADD:
                {
                    JObject fishing = new JObject
                    {
                        ["UniqueId"] = Long(p, TownDataParameterIdentifier.OBJECT_ID),
                        ["MinigameIdentifier"] = Int(p, TownDataParameterIdentifier.MINIGAME_ID),
                        ["Origin"] = Json(p, TownDataParameterIdentifier.POSITION),
                        ["FishesInThePond"] = Int(p, TownDataParameterIdentifier.FISHES_IN_THE_POND),
                        ["LastPassiveFishSpawn"] = JToken.FromObject(p[TownDataParameterIdentifier.LAST_PASSIVE_FISH_SPAWN]),
                        ["ActiveLureEndTimes"] = Json(p, TownDataParameterIdentifier.ACTIVE_LURES),
                        ["StateInfo"] = new JObject()
                    };
                    return Add("FishingMinigames", fishing, null);
                }
                default:
                    return null;
            }
        }

        #region Town lists

        private JToken Add(string list, JObject state, TownObjects.Kind? kind)
        {
            _data.TownList(list).Add(state);
            if (kind.HasValue)
            {
                _objectChanges.Add(() => _objects.Spawn(kind.Value, state));
            }
            return state.DeepClone();
        }

        private JToken Change(string list, Dictionary<TownDataParameterIdentifier, object> p, TownObjects.Kind? kind, Action<JObject> change)
        {
            JObject state = _data.FindInTown(list, Long(p, TownDataParameterIdentifier.OBJECT_ID));
            if (state == null)
            {
                return null;
            }
            change(state);
            if (kind.HasValue)
            {
                _objectChanges.Add(() => _objects.Place(kind.Value, state));
            }
            return state.DeepClone();
        }

        private JToken Remove(string list, Dictionary<TownDataParameterIdentifier, object> p)
        {
            long uniqueId = Long(p, TownDataParameterIdentifier.OBJECT_ID);
            JObject state = _data.FindInTown(list, uniqueId);
            if (state == null)
            {
                return null;
            }
            state.Remove();
            _objectChanges.Add(() => _objects.Despawn(uniqueId));
            return uniqueId;
        }

        // ItemStateData: an item placed on its tile(s) by a player.
        private JObject Item(int itemId, Dictionary<TownDataParameterIdentifier, object> p, JToken occupiedTiles)
        {
            JToken tile = Json(p, TownDataParameterIdentifier.SINGLE_TILE) ?? new JObject { ["x"] = 0, ["y"] = 0 };
            return new JObject
            {
                ["ItemId"] = itemId,
                ["UniqueId"] = _data.NextUniqueId(),
                ["PlacerId"] = Str(p, TownDataParameterIdentifier.PLACER_ID),
                ["TileCoordinate"] = tile,
                ["OccupiedTiles"] = occupiedTiles ?? new JArray(tile.DeepClone()),
                ["Rotation"] = p.ContainsKey(TownDataParameterIdentifier.OBJECT_ROTATION) ? Int(p, TownDataParameterIdentifier.OBJECT_ROTATION) : 0,
                ["StateInfo"] = new JObject()
            };
        }

        // CharacterStateData: a character standing at the requested position.
        private JObject Character(Dictionary<TownDataParameterIdentifier, object> p)
        {
            JToken position = Json(p, TownDataParameterIdentifier.POSITION);
            return new JObject
            {
                ["CharacterId"] = Int(p, TownDataParameterIdentifier.OBJECT_ID),
                ["UniqueId"] = _data.NextUniqueId(),
                ["CurrentPosition"] = position,
                ["TargetPosition"] = position?.DeepClone(),
                ["StateInfo"] = new JObject()
            };
        }

        // The area of config.json's AreaData that lists the building, 0 when none does.
        private int AreaOf(int buildingId) =>
            (_data.Config["AreaData"] as JArray)?.OfType<JObject>()
                .Where(area => (area["BuildingsInArea"] as JArray)?.Any(b => (int)b == buildingId) == true)
                .Select(area => (int)area["Id"]).FirstOrDefault() ?? 0;

        private JToken UnlockArea(int areaId)
        {
            JArray areas = _data.TownList("Areas");
            JObject area = areas.OfType<JObject>().FirstOrDefault(a => (int?)a["AreaId"] == areaId);
            if (area == null)
            {
                area = new JObject { ["AreaId"] = areaId };
                areas.Add(area);
            }
            area["Unlocked"] = true;
            if (_data.PlayerState["UnlockedAreas"] is JObject unlocked)
            {
                unlocked[areaId.ToString()] = true;
            }
            return areaId;
        }

        // TileData (as LevelInstanceService sends them) stored as the SavedTile of their coordinates.
        private JToken UpdateTiles(JArray tiles)
        {
            JArray tileMap = _data.TownList("TileMap");
            foreach (JObject tile in tiles.OfType<JObject>())
            {
                int x = (int)tile["XCoordinate"];
                int y = (int)tile["YCoordinate"];
                JObject saved = tileMap.OfType<JObject>().FirstOrDefault(t => (int?)t["Coordinates"]?["x"] == x && (int?)t["Coordinates"]?["y"] == y);
                if (saved == null)
                {
                    saved = new JObject { ["Coordinates"] = new JObject { ["x"] = x, ["y"] = y } };
                    tileMap.Add(saved);
                }
                saved["Type"] = tile["TileType"];
                saved["Road"] = tile["RoadType"];
                saved["Connection"] = tile["RoadConnection"];
                saved["Locked"] = tile["TileLocked"] ?? false;
                saved["TileOccupied"] = tile["TileOccupied"] ?? saved["TileOccupied"] ?? false;
            }
            return tiles;
        }

        // StoredEventStateData {EventType, StoredData}: the event whose stored data has that UniqueId; the answer names it
        // by its UniqueId in StoredData.
        private JToken RemoveEvent(int eventType, string uniqueId)
        {
            JObject stored = _data.TownList("Events").OfType<JObject>().FirstOrDefault(e =>
                EventTypeOf(e) == eventType && (string)JObject.Parse((string)e["StoredData"] ?? "{}")["UniqueId"] == uniqueId);
            if (stored == null)
            {
                return null;
            }
            stored.Remove();
            return new JObject { ["EventType"] = stored["EventType"], ["StoredData"] = uniqueId };
        }

        private static int EventTypeOf(JObject stored)
        {
            JToken type = stored["EventType"];
            return type != null && type.Type == JTokenType.Integer ? (int)type : -1;
        }

        #endregion

        #region Parameters

        private static int Int(Dictionary<TownDataParameterIdentifier, object> p, TownDataParameterIdentifier key) =>
            p.TryGetValue(key, out object value) && value != null ? Convert.ToInt32(value) : 0;

        private static long Long(Dictionary<TownDataParameterIdentifier, object> p, TownDataParameterIdentifier key) =>
            p.TryGetValue(key, out object value) && value != null ? Convert.ToInt64(value) : 0;

        private static string Str(Dictionary<TownDataParameterIdentifier, object> p, TownDataParameterIdentifier key) =>
            p.TryGetValue(key, out object value) ? Convert.ToString(value) : null;

        // A parameter that carries JSON: LevelInstanceService sends most as serialized strings, some as objects.
        private static JToken Json(Dictionary<TownDataParameterIdentifier, object> p, TownDataParameterIdentifier key)
        {
            if (!p.TryGetValue(key, out object value) || value == null)
            {
                return null;
            }
            if (value is string text)
            {
                return JToken.Parse(text);
            }
            return value as JToken ?? JToken.FromObject(value);
        }

        #endregion
    }
}

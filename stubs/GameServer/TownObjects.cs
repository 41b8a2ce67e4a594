// Stand-in for the game's server (a plain stand-in in this process, on 127.0.0.1): the networked objects of the town. When
// the first player joins, the server spawns the networked managers of a town and one object for each building,
// harvestable, item, statue, gift, NPC, minion, loot and level-up reward box the town holds, from the prefab paths of
// config.json (loot and reward boxes: the game's own; Resources.Load, the script's server-side init with its state, then
// NetworkServer.Spawn); the town update requests add, move and remove them. The client copy finds its state in
// LevelInstanceService by the UniqueId that the init gives it.
// World positions are the tiles' coordinates at one unit a tile.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DraroZo.Avatar;
using DraroZo.Services;
using DraroZo.Services.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.GameServer
{
    internal sealed class TownObjects
    {
        internal enum Kind
        {
            Building,
            Harvestable,
            Item,
            Statue,
            Gift,
            Npc,
            Minion,
            Loot,
            RewardBox
        }

        // The SavedInstance lists whose entries are networked objects.
        internal static readonly (string List, Kind Kind)[] SpawnedLists =
        {
            ("Buildings", Kind.Building), ("Harvestables", Kind.Harvestable), ("Items", Kind.Item),
            ("Statues", Kind.Statue), ("Gifts", Kind.Gift), ("NPCs", Kind.Npc), ("Minions", Kind.Minion),
            ("Loot", Kind.Loot), ("LevelUpRewardBoxes", Kind.RewardBox)
        };

        // The networked managers of a town.
        private static readonly string[] ManagerPrefabs =
        {
            AvatarPrefabPaths.EVENT_MANAGER_PREFAB, AvatarPrefabPaths.QUEST_MANAGER_PREFAB, AvatarPrefabPaths.NPC_MANAGER_PREFAB,
            AvatarPrefabPaths.NPC_CHAT_CONTROLLER_PREFAB, AvatarPrefabPaths.MINIGAME_MANAGER_PREFAB
        };

        private readonly ServerData _data;
        private readonly Dictionary<long, GameObject> _spawned = new Dictionary<long, GameObject>();
        private readonly List<GameObject> _managers = new List<GameObject>();
        private bool _townSpawned;

        public TownObjects(ServerData data)
        {
            _data = data;
        }

        public void SpawnTown()
        {
            if (_townSpawned)
            {
                return;
            }
            _townSpawned = true;
            foreach (string path in ManagerPrefabs)
            {
                GameObject manager = Instantiate(path, Vector3.zero, Quaternion.identity);
                if (manager != null)
                {
                    NetworkServer.Spawn(manager);
                    _managers.Add(manager);
                }
            }
            foreach ((string list, Kind kind) in SpawnedLists)
            {
                foreach (JObject state in _data.TownList(list).OfType<JObject>())
                {
                    Spawn(kind, state);
                }
            }
            Debug.Log("GameServer -- Town spawned: " + _managers.Count + " managers, " + _spawned.Count + " objects");
        }

        public void Spawn(Kind kind, JObject state)
        {
            long uniqueId = (long)state["UniqueId"];
            string path = PrefabPath(kind, state);
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogWarning("GameServer -- No prefab path in the configuration for " + kind + " " + uniqueId);
                return;
            }
            GameObject obj = Instantiate(path, Position(kind, state), Rotation(state));
            if (obj == null)
            {
                return;
            }
            try
            {
                Initialize(kind, obj, state);
                if (kind == Kind.Npc)
                {
                    InitializeFakePlayer(obj, state);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("GameServer -- " + kind + " " + uniqueId + " (" + path + ") failed its server-side init: " + e);
            }
            NetworkServer.Spawn(obj);
            _spawned[uniqueId] = obj;
        }

        public void Place(Kind kind, JObject state)
        {
            if (_spawned.TryGetValue((long)state["UniqueId"], out GameObject obj) && obj != null)
            {
                obj.transform.position = Position(kind, state);
                obj.transform.rotation = Rotation(state);
            }
        }

        public void Despawn(long uniqueId)
        {
            if (_spawned.Remove(uniqueId, out GameObject obj) && obj != null)
            {
                NetworkServer.Destroy(obj);
            }
        }

        public void DestroyAll()
        {
            foreach (GameObject obj in _spawned.Values.Concat(_managers))
            {
                if (obj != null)
                {
                    Object.Destroy(obj);
                }
            }
            _spawned.Clear();
            _managers.Clear();
            _townSpawned = false;
        }

        // A server copy of the prefab at that Resources path; null (and a warning) when there is no such prefab.
        public GameObject Instantiate(string path, Vector3 position, Quaternion rotation)
        {
            GameObject prefab = string.IsNullOrEmpty(path) ? null : Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogWarning("GameServer -- No networked prefab at Resources path '" + path + "'");
                return null;
            }
            return Object.Instantiate(prefab, position, rotation);
        }

        private string PrefabPath(Kind kind, JObject state)
        {
            switch (kind)
            {
                case Kind.Building:
                {
                    JArray levels = _data.ConfigEntry("BuildingData", (int)state["BuildingId"])?["BuildingLevels"] as JArray;
                    JToken level = levels?.FirstOrDefault(l => (int?)l["Level"] == ((int?)state["Level"] ?? 1)) ?? levels?.FirstOrDefault();
                    return (string)level?["PrefabPath"];
                }
                case Kind.Harvestable:
                    return (string)_data.ConfigEntry("HarvestableData", (int)state["HarvestableId"])?["PrefabPath"];
                case Kind.Item:
                case Kind.Statue:
                    return (string)_data.ConfigEntry("ItemData", (int)state["ItemId"])?["PrefabPath"];
                case Kind.Gift:
                    return AvatarPrefabPaths.GIFT_BOX_PREFAB_PATH;
                case Kind.Npc:
                    return (string)_data.ConfigEntry("NPCData", (int)state["CharacterId"])?["PrefabPath"];
                case Kind.Minion:
                    return (string)_data.ConfigEntry("MinionData", (int)state["CharacterId"], "MinionId")?["PrefabPath"];
                case Kind.Loot:
                    return AvatarInitializer.Instance.ServiceManager.GetGameService<BaseGameConfigurationService>().GetLootItemPath((int)state["LootId"]);
                case Kind.RewardBox:
                    return state.ToObject<RewardBoxStateData>().PrefabPath;
                default:
                    return null;
            }
        }

        private static Vector3 Position(Kind kind, JObject state)
        {
            switch (kind)
            {
                case Kind.Building:
                    return TilesCenter(state["BuildingsTiles"] as JArray, state["OriginTile"]);
                case Kind.Harvestable:
                    return TilesCenter(null, state["TileCoordinates"]);
                case Kind.Npc:
                case Kind.Minion:
                case Kind.Loot:
                    JToken p = state[kind == Kind.Loot ? "LootPosition" : "CurrentPosition"];
                    return p == null ? Vector3.zero : new Vector3((float?)p["x"] ?? 0, (float?)p["y"] ?? 0, (float?)p["z"] ?? 0);
                default:
                    return TilesCenter(state["OccupiedTiles"] as JArray, state["TileCoordinate"]);
            }
        }

        private static Vector3 TilesCenter(JArray tiles, JToken origin)
        {
            List<JToken> all = tiles != null && tiles.Count > 0 ? tiles.ToList() : new List<JToken> { origin };
            all.RemoveAll(t => t == null || t.Type == JTokenType.Null);
            if (all.Count == 0)
            {
                return Vector3.zero;
            }
            return new Vector3((float)all.Average(t => (float?)t["x"] ?? 0), 0f, (float)all.Average(t => (float?)t["y"] ?? 0));
        }

        private static Quaternion Rotation(JObject state)
        {
            // CardinalRotationIdentifier, a quarter turn each
            CardinalRotationIdentifier rotation = state["Rotation"]?.ToObject<CardinalRotationIdentifier>() ?? CardinalRotationIdentifier.SOUTH;
            return Quaternion.Euler(0f, 90f * (int)rotation, 0f);
        }

        // The server-side init of the object's script with its state, before it is spawned: what the game's server does.
        private static void Initialize(Kind kind, GameObject obj, JObject state)
        {
            switch (kind)
            {
                case Kind.Building:
                    BaseBuilding building = obj.GetComponent<BaseBuilding>();
                    if (building != null)
                    {
                        building.InitBuilding(state.ToObject<BuildingStateData>(), false);
                        // InitBuilding's body is empty in the first commit: the [SyncVar] _uniqueId by which the client's
                        // copy finds its state in LevelInstanceService is set here.
                        typeof(BaseBuilding).GetField("_uniqueId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(building, (long)state["UniqueId"]);
                    }
                    break;
                case Kind.Harvestable:
                    obj.GetComponent<BaseHarvestable>()?.Init(state.ToObject<HarvestableStateData>());
                    break;
                case Kind.Item:
                    obj.GetComponent<BaseItem>()?.InitItem(state.ToObject<ItemStateData>());
                    break;
                case Kind.Statue:
                    obj.GetComponent<BaseItem>()?.InitItem(state.ToObject<StatueStateData>());
                    break;
                case Kind.Gift:
                    obj.GetComponent<BaseItem>()?.InitItem(state.ToObject<GiftStateData>());
                    break;
                case Kind.Npc:
                case Kind.Minion:
                    NPC npc = obj.GetComponent<NPC>();
                    if (npc != null)
                    {
                        npc.Network_uniqueId = (long)state["UniqueId"];
                    }
                    obj.GetComponent<NPCTracker>()?.SetInfo((int)state["CharacterId"], (long)state["UniqueId"]);
                    break;
                case Kind.Loot:
                    obj.GetComponent<LootItem>()?.Init(state.ToObject<LootStateData>());
                    break;
                case Kind.RewardBox:
                    obj.GetComponent<BaseItem>()?.InitItem(state.ToObject<RewardBoxStateData>());
                    break;
            }
        }

        // A fake player NPC (Sarah) shows a player's profile: its name from NPCData, its town's location id ("SARAH#1000",
        // the id that LevelInstanceService joins for Sarah's town).
        private void InitializeFakePlayer(GameObject obj, JObject state)
        {
            FakePlayerNPC fakePlayer = obj.GetComponent<FakePlayerNPC>();
            if (fakePlayer != null)
            {
                SyncedPlayerProfile profile = new SyncedPlayerProfile
                {
                    Name = (string)_data.ConfigEntry("NPCData", (int)state["CharacterId"])?["Name"],
                    LanroraTag = "SARAH#1000",
                    PlayerLevel = 1,
                    AvatarId = 1,
                    CustomizationId = 1
                };
                typeof(FakePlayerNPC).GetField("_fakePlayerProfile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(fakePlayer, profile);
            }
        }

        // The spawned object's NetworkedObjectTracker: its client copy then tells UNETService which of its spawn requests
        // it answers.
        public static void SetTrackingInfo(GameObject obj, string connectionId, int trackingId)
        {
            NetworkedObjectTracker tracker = obj.GetComponent<NetworkedObjectTracker>();
            if (tracker != null)
            {
                tracker.SetInfo(connectionId, trackingId);
            }
        }
    }
}

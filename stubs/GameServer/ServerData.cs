// Stand-in for the game's server (a plain stand-in in this process, on 127.0.0.1): its stored data. It starts from the
// files in Data/ (config.json: GameConfigurationWrapper JSON, town.json: SavedInstance, player.json: PlayerStateData,
// profile.json: PlayerProfile, session.json: the scene, instance type and permissions of a session, and, when present,
// friends.json: {"friends","incoming","outgoing"} lists of REST UserProfiles, and visits.json: the towns that a session may
// visit instead of the player's own, by session type ("common", "SARAH#1000", a player's LanroraTag): {InstanceType,
// PlayerPermissions, InstanceOwnerProfile, TownData (SavedInstance), SceneName (optional)}) and keeps every change in memory. The REST
// endpoints run on worker threads and the UNET handlers on the frame loop: both hold Sync while they touch the data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraroZo.Services.Rest.API.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraroZo.GameServer
{
    public sealed class ServerData
    {
        // The lists of SavedInstance whose entries carry a UniqueId.
        private static readonly string[] UniqueIdLists =
        {
            "Buildings", "NPCs", "Items", "Gifts", "Statues", "SaleSlots", "Harvestables", "Loot", "Animals", "Minions",
            "LevelUpRewardBoxes", "FishingMinigames", "QuestGiverBuildings"
        };

        private long _lastUniqueId;
        private JObject _sessionTown;

        public readonly object Sync = new object();

        public JObject Config { get; private set; }

        public JObject Town { get; set; }

        // The town that the sessions are in, which the town requests change and whose objects are spawned: the player's
        // own (Town) unless the last session visits another.
        public JObject SessionTown
        {
            get => _sessionTown ?? Town;
            set => _sessionTown = value == Town ? null : value;
        }

        public Dictionary<string, JObject> Visits { get; private set; }

        public JObject PlayerState { get; private set; }

        public JObject Profile { get; private set; }

        public string SceneName { get; private set; }

        public int InstanceType { get; private set; }

        public int PlayerPermissions { get; private set; }

        public List<UserProfile> Friends { get; private set; }

        public List<UserProfile> IncomingRequests { get; private set; }

        public List<UserProfile> OutgoingRequests { get; private set; }

        // PlayerProfile JSON of the players that the player follows, and of its followers.
        public List<JObject> FollowedPlayers { get; } = new List<JObject>();

        public List<JObject> Followers { get; } = new List<JObject>();

        // The session ids handed out by the session endpoint, with the session type asked for.
        public Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>();

        public string OwnerTag => (string)Profile["LanroraTag"] ?? string.Empty;

        public static ServerData Load(string folder)
        {
            JObject session = Read(folder, "session.json");
            JObject friends = File.Exists(Path.Combine(folder, "friends.json")) ? Read(folder, "friends.json") : new JObject();
            JObject visits = File.Exists(Path.Combine(folder, "visits.json")) ? Read(folder, "visits.json") : new JObject();
            ServerData data = new ServerData
            {
                Config = Read(folder, "config.json"),
                Town = Read(folder, "town.json"),
                PlayerState = Read(folder, "player.json"),
                Profile = Read(folder, "profile.json"),
                SceneName = (string)session["SceneName"],
                InstanceType = (int?)session["InstanceType"] ?? 0,
                PlayerPermissions = (int?)session["PlayerPermissions"] ?? 0,
                Friends = friends["friends"]?.ToObject<List<UserProfile>>() ?? new List<UserProfile>(),
                IncomingRequests = friends["incoming"]?.ToObject<List<UserProfile>>() ?? new List<UserProfile>(),
                OutgoingRequests = friends["outgoing"]?.ToObject<List<UserProfile>>() ?? new List<UserProfile>(),
                Visits = visits.Properties().ToDictionary(p => p.Name, p => (JObject)p.Value, StringComparer.OrdinalIgnoreCase)
            };
            data._lastUniqueId = data.AllUniqueIds().DefaultIfEmpty(0).Max();
            return data;
        }

        private static JObject Read(string folder, string file)
        {
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(Path.Combine(folder, file))) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private IEnumerable<long> AllUniqueIds() =>
            Visits.Values.Select(visit => (JObject)visit["TownData"]).Append(Town)
                  .SelectMany(town => UniqueIdLists.SelectMany(name => town[name] as JArray ?? new JArray()))
                  .Select(entry => (long?)entry["UniqueId"] ?? 0);

        // A new id for an object of the town, above every id it holds.
        public long NextUniqueId() => ++_lastUniqueId;

        // The session town's list of that name (SavedInstance field), made when missing.
        public JArray TownList(string name)
        {
            if (!(SessionTown[name] is JArray list))
            {
                list = new JArray();
                SessionTown[name] = list;
            }
            return list;
        }

        public JObject FindInTown(string listName, long uniqueId) =>
            TownList(listName).OfType<JObject>().FirstOrDefault(entry => (long?)entry["UniqueId"] == uniqueId);

        // The config entry of a GameConfigurationWrapper list with the given id.
        public JObject ConfigEntry(string listName, int id, string idField = "Id") =>
            (Config[listName] as JArray)?.OfType<JObject>().FirstOrDefault(entry => (int?)entry[idField] == id);

        // The PlayerProfile JSON of a player that this server knows: its own player, friends and friend requests.
        public JObject KnownProfile(string lanroraTag)
        {
            if (string.Equals(lanroraTag, OwnerTag, StringComparison.OrdinalIgnoreCase))
            {
                return (JObject)Profile.DeepClone();
            }
            UserProfile user = Friends.Concat(IncomingRequests).Concat(OutgoingRequests)
                                      .FirstOrDefault(p => string.Equals(p.UserId, lanroraTag, StringComparison.OrdinalIgnoreCase));
            return user == null ? null : ToPlayerProfile(user);
        }

        // A REST UserProfile as the game's PlayerProfile JSON (as ServiceUtils.ConvertToPlayerProfile reads one).
        public static JObject ToPlayerProfile(UserProfile user) => new JObject
        {
            ["Name"] = user.DisplayName,
            ["LanroraTag"] = user.UserId,
            ["AvatarId"] = user.AvatarId ?? 1,
            ["CustomizationId"] = user.CustomizationId ?? 1,
            ["PersonalQuote"] = user.Quote,
            ["PlayerLevel"] = user.PlayerLevel ?? 1,
            ["IsOnline"] = false,
            ["LocationId"] = user.UserId
        };
    }
}

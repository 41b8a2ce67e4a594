// Stand-in for the game's server (a plain stand-in in this process, on 127.0.0.1): the UNET town server. It listens with
// the engine's NetworkServer and speaks the game's protocol (AvatarMessageCode, the messages of src/Scripts/Game):
// - on connect: ConnectionInfo, a StringMessage with the connection's new Guid;
// - SessionInfo request (a session id from the session endpoint): the JSON of SessionInfoResponseMessage (IsValid,
//   SceneName, Config, TownData, InstanceOwnerProfile, InstanceType, PlayerPermissions, PlayerState, Profile) of the town
//   that the session type names (the player's own, or a town of ServerData.Visits with its permissions) cut into
//   Fragmented messages (the last one Complete) as ServerProxyService reassembles them; then the online players (Presence);
// - KeepAlive: noted; LatencyCheck: answered with Ping carrying the same sent time (UNETService reads the latency);
// - AddPlayer / RequestObjectSpawn (a RequestSpawnMessage): the named prefab spawned for that connection; the first
//   player spawns the town's networked objects, which the connection gets once it is ready (AddPlayer makes it ready);
// - Inventory, GameStateUpdateReadStatic, UpdateTownDataRequest and PlayerRelationship requests: applied to the stored
//   data and answered with the Inventory, GameState, Town and (fragmented) PlayerRelationship messages that
//   PlayerDataService, LevelInstanceService and PlayerRelationshipService read.
// The server's own game logic (the [Command] bodies, quests, production...) is not rebuilt: it serves state and applies
// the update requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DraroZo.Avatar;
using DraroZo.Server;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using DraroZo.Services.Shared.Identifiers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace DraroZo.GameServer
{
    internal sealed class TownServer
    {
        // Bytes of JSON in one Fragmented message.
        private const int FragmentSize = 8192;

        private readonly ServerData _data;
        private readonly TownObjects _objects;
        private readonly TownUpdates _updates;
        private readonly List<NetworkConnection> _inTown = new List<NetworkConnection>();
        private int _fragmentedChannel = Channels.DefaultReliable;

        public TownServer(ServerData data)
        {
            _data = data;
            _objects = new TownObjects(data);
            _updates = new TownUpdates(data, _objects);
        }

        public bool Start(string address, int port)
        {
            Configure();
            NetworkServer.RegisterHandler(MsgType.Connect, OnConnect);
            NetworkServer.RegisterHandler(MsgType.Disconnect, OnDisconnect);
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnAddPlayer);
            Register(AvatarMessageCode.SessionInfo, OnSessionInfo);
            Register(AvatarMessageCode.KeepAlive, OnKeepAlive);
            Register(AvatarMessageCode.LatencyCheck, OnLatencyCheck);
            Register(AvatarMessageCode.RequestObjectSpawn, OnRequestObjectSpawn);
            Register(AvatarMessageCode.Inventory, OnInventory);
            Register(AvatarMessageCode.GameStateUpdateReadStatic, OnGameState);
            Register(AvatarMessageCode.UpdateTownDataRequest, OnTownUpdate);
            Register(AvatarMessageCode.PlayerRelationship, OnRelationship);
            return NetworkServer.Listen(address, port);
        }

        public void Stop()
        {
            _objects.DestroyAll();
            NetworkServer.Shutdown();
            _inTown.Clear();
        }

        // The connection settings that the game's client and server share (Resources "ServerConnectionSettings"): the same
        // channels in the same order. The game's messages go on the fragmented channel, as the client sends its own.
        private void Configure()
        {
            ServerConnectionSettings settings = Resources.Load<ServerConnectionSettings>("ServerConnectionSettings");
            if (settings == null)
            {
                Debug.LogError("GameServer -- No ServerConnectionSettings in Resources, the UNET server keeps UNET's default channels");
                return;
            }
            ConnectionConfig config = new ConnectionConfig(settings.Settings);
            foreach (QosType channelType in settings.ChannelTypes)
            {
                int channelId = config.AddChannel(channelType);
                if (channelType == QosType.ReliableFragmented)
                {
                    _fragmentedChannel = channelId;
                }
            }
            NetworkServer.Configure(new HostTopology(config, settings.MaxDefaultConnections));
        }

        private void Send(NetworkConnection conn, AvatarMessageCode code, MessageBase msg) => conn.SendByChannel((short)code, msg, _fragmentedChannel);

        private static void Register(AvatarMessageCode code, NetworkMessageDelegate handler) => NetworkServer.RegisterHandler((short)code, handler);

        #region Connection and session

        private void OnConnect(NetworkMessage netMsg)
        {
            Guid id = Guid.NewGuid();
            Debug.Log("GameServer -- Connection " + netMsg.conn.connectionId + " gets id " + id);
            netMsg.conn.Send((short)AvatarMessageCode.ConnectionInfo, new StringMessage { value = id.ToString() });
        }

        private void OnDisconnect(NetworkMessage netMsg)
        {
            NetworkServer.DestroyPlayersForConnection(netMsg.conn);
            if (_inTown.Remove(netMsg.conn))
            {
                lock (_data.Sync)
                {
                    SendPresence(PresenceUpdateIdentifier.RECENT_PLAYERS, new JArray(_data.Profile.DeepClone()));
                }
            }
        }

        private void OnSessionInfo(NetworkMessage netMsg)
        {
            SessionInfoRequestMessage request = netMsg.ReadMessage<SessionInfoRequestMessage>();
            string json;
            bool valid;
            lock (_data.Sync)
            {
                // The session type that the session was asked for: the player's own town ("" or its own tag) or a visit.
                string type = null;
                JObject visit = null;
                valid = !string.IsNullOrEmpty(request.SessionId) && _data.Sessions.TryGetValue(request.SessionId, out type)
                        && (type.Length == 0 || string.Equals(type, _data.OwnerTag, StringComparison.OrdinalIgnoreCase) || _data.Visits.TryGetValue(type, out visit));
                JObject response = new JObject { ["IsValid"] = valid };
                if (valid)
                {
                    JObject town = visit != null ? (JObject)visit["TownData"] : _data.Town;
                    if (town != _data.SessionTown)
                    {
                        // Another town: its objects replace those of the last one once its first player enters.
                        _objects.DestroyAll();
                        _data.SessionTown = town;
                    }
                    response["SceneName"] = (string)visit?["SceneName"] ?? _data.SceneName;
                    response["Config"] = _data.Config.DeepClone();
                    response["TownData"] = town.DeepClone();
                    response["InstanceOwnerProfile"] = visit != null ? visit["InstanceOwnerProfile"].DeepClone() : _data.Profile.DeepClone();
                    response["InstanceType"] = (int?)visit?["InstanceType"] ?? _data.InstanceType;
                    response["PlayerPermissions"] = (int?)visit?["PlayerPermissions"] ?? _data.PlayerPermissions;
                    response["PlayerState"] = _data.PlayerState.DeepClone();
                    response["Profile"] = _data.Profile.DeepClone();
                }
                json = response.ToString(Formatting.None);
            }
            Debug.Log("GameServer -- Session " + request.SessionId + (valid ? " joins the town of '" + _data.Sessions[request.SessionId] + "'" : " is not known"));
            SendFragmented(netMsg.conn, AvatarMessageCode.SessionInfo, json);
            if (!valid)
            {
                return;
            }
            if (!_inTown.Contains(netMsg.conn))
            {
                _inTown.Add(netMsg.conn);
            }
            lock (_data.Sync)
            {
                // The players in the town: this server's one player.
                SendPresence(PresenceUpdateIdentifier.ONLINE_PLAYERS, new JArray(_data.Profile.DeepClone()));
            }
        }

        private void SendFragmented(NetworkConnection conn, AvatarMessageCode code, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            int offset = 0;
            do
            {
                int count = Math.Min(FragmentSize, bytes.Length - offset);
                byte[] chunk = new byte[count];
                Array.Copy(bytes, offset, chunk, 0, count);
                offset += count;
                Send(conn, AvatarMessageCode.Fragmented, new FragmentedResponseMessage(code, offset >= bytes.Length, chunk));
            }
            while (offset < bytes.Length);
        }

        private void SendPresence(PresenceUpdateIdentifier action, JArray profiles)
        {
            ActionPayloadEventMessage msg = new ActionPayloadEventMessage((int)action, profiles.ToString(Formatting.None));
            foreach (NetworkConnection conn in _inTown)
            {
                Send(conn, AvatarMessageCode.Presence, msg);
            }
        }

        private static void OnKeepAlive(NetworkMessage netMsg) => netMsg.conn.lastMessageTime = Time.time;

        private static void OnLatencyCheck(NetworkMessage netMsg)
        {
            StringMessage sent = netMsg.ReadMessage<StringMessage>();
            netMsg.conn.Send((short)AvatarMessageCode.Ping, new StringMessage { value = sent.value });
        }

        #endregion

        #region Spawn requests

        // ClientScene.AddPlayer: the player object named by the RequestSpawnMessage inside, as this connection's player.
        private void OnAddPlayer(NetworkMessage netMsg)
        {
            AddPlayerMessage msg = netMsg.ReadMessage<AddPlayerMessage>();
            RequestSpawnMessage request = new RequestSpawnMessage();
            if (msg.msgData != null && msg.msgSize > 0)
            {
                request.Deserialize(new NetworkReader(msg.msgData));
            }
            GameObject player = _objects.Instantiate(request.PrefabPath, request.Position, request.Rotation);
            if (player == null)
            {
                return;
            }
            TownObjects.SetTrackingInfo(player, request.ConnectionId, request.TrackingId);
            Debug.Log("GameServer -- Player " + request.PrefabPath + " for connection " + netMsg.conn.connectionId);
            // The town's objects are spawned when its first player enters: their server-side init reads the game
            // configuration through the services of this process, which the client sets up from the session info.
            lock (_data.Sync)
            {
                _objects.SpawnTown();
            }
            NetworkServer.AddPlayerForConnection(netMsg.conn, player, msg.playerControllerId);
        }

        private void OnRequestObjectSpawn(NetworkMessage netMsg)
        {
            RequestSpawnMessage request = netMsg.ReadMessage<RequestSpawnMessage>();
            GameObject obj = _objects.Instantiate(request.PrefabPath, request.Position, request.Rotation);
            if (obj == null)
            {
                return;
            }
            TownObjects.SetTrackingInfo(obj, request.ConnectionId, request.TrackingId);
            if (request.RequireAuthority)
            {
                NetworkServer.SpawnWithClientAuthority(obj, netMsg.conn);
            }
            else
            {
                NetworkServer.Spawn(obj);
            }
        }

        #endregion

        #region Update requests

        private bool InTown(NetworkMessage netMsg, AvatarMessageCode code)
        {
            if (_inTown.Contains(netMsg.conn))
            {
                return true;
            }
            Debug.LogWarning("GameServer -- " + code + " request from connection " + netMsg.conn.connectionId + " without a session, ignored");
            return false;
        }

        // PlayerDataService.AddItem/RemoveItem: an amount added to (or, negative, taken from) one item; answered with the
        // item's new amount, or the whole inventory for any other request.
        private void OnInventory(NetworkMessage netMsg)
        {
            ActionPayloadRequestMessage request = netMsg.ReadMessage<ActionPayloadRequestMessage>();
            if (!InTown(netMsg, AvatarMessageCode.Inventory))
            {
                return;
            }
            ActionPayloadEventMessage answer;
            lock (_data.Sync)
            {
                JObject inventory = _data.PlayerState["Inventory"] as JObject;
                if (inventory == null)
                {
                    inventory = new JObject();
                    _data.PlayerState["Inventory"] = inventory;
                }
                if ((InventoryUpdateIdentifier)request.ActionId == InventoryUpdateIdentifier.SINGLE_ITEM_AMOUNT)
                {
                    JObject item = JObject.Parse(request.Payload);
                    int id = (int)item["Id"];
                    int amount = (int?)inventory[id.ToString()] ?? 0;
                    int total = amount + (int)item["Value"];
                    if (total < 0)
                    {
                        Debug.LogWarning("GameServer -- Not enough of item " + id + " (" + amount + ") to take " + (-(int)item["Value"]));
                        total = amount;
                    }
                    if (total == 0)
                    {
                        inventory.Remove(id.ToString());
                    }
                    else
                    {
                        inventory[id.ToString()] = total;
                    }
                    answer = new ActionPayloadEventMessage((int)InventoryUpdateIdentifier.SINGLE_ITEM_AMOUNT,
                                                           new JObject { ["Id"] = id, ["Value"] = total }.ToString(Formatting.None));
                }
                else
                {
                    answer = new ActionPayloadEventMessage((int)InventoryUpdateIdentifier.ENTIRE_INVENTORY, inventory.ToString(Formatting.None));
                }
            }
            Send(netMsg.conn, AvatarMessageCode.Inventory, answer);
        }

        // PlayerDataService's profile, milestone and onboarding requests; answered with the GameState message of the same action.
        private void OnGameState(NetworkMessage netMsg)
        {
            GameStateUpdateRequestMessage request = netMsg.ReadMessage<GameStateUpdateRequestMessage>();
            if (!InTown(netMsg, AvatarMessageCode.GameStateUpdateReadStatic))
            {
                return;
            }
            GameStateUpdateIdentifiers action = (GameStateUpdateIdentifiers)request.ActionId;
            Dictionary<GameStateParameterIdentifier, object> p = request.Parameters ?? new Dictionary<GameStateParameterIdentifier, object>();
            JToken payload;
            lock (_data.Sync)
            {
                payload = ApplyGameState(action, p);
            }
            if (payload == null)
            {
                Debug.LogWarning("GameServer -- Game state request " + action + " is not one the client sends, ignored");
                return;
            }
            Send(netMsg.conn, AvatarMessageCode.GameState, new ActionPayloadEventMessage((int)action, payload.ToString(Formatting.None)));
        }

        private JToken ApplyGameState(GameStateUpdateIdentifiers action, Dictionary<GameStateParameterIdentifier, object> p)
        {
            JObject state = _data.PlayerState;
            JObject profile = _data.Profile;
            switch (action)
            {
                case GameStateUpdateIdentifiers.MILESTONE:
                {
                    int id = Int(p, GameStateParameterIdentifier.ID);
                    List(state, "Milestones").Add(id);
                    return id;
                }
                case GameStateUpdateIdentifiers.PLAYER_NAME:
                    return ChangeName(Convert.ToString(p[GameStateParameterIdentifier.VALUE]));
                case GameStateUpdateIdentifiers.PERSONAL_QUOTE:
                    profile["PersonalQuote"] = Convert.ToString(p[GameStateParameterIdentifier.VALUE]);
                    return profile["PersonalQuote"];
                case GameStateUpdateIdentifiers.AVATAR_ID:
                    profile["AvatarId"] = Int(p, GameStateParameterIdentifier.ID);
                    return profile["AvatarId"];
                case GameStateUpdateIdentifiers.CUSTOMIZATION_ID:
                    profile["CustomizationId"] = Int(p, GameStateParameterIdentifier.ID);
                    return profile["CustomizationId"];
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_ADD:
                {
                    int id = Int(p, GameStateParameterIdentifier.ID);
                    Dictionary(state, "OngoingOnboardingQuests")[id.ToString()] = 0;
                    return new JObject { ["Id"] = id, ["CurrentStep"] = 0 };
                }
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_UPDATE:
                {
                    int id = Int(p, GameStateParameterIdentifier.ID);
                    int step = Int(p, GameStateParameterIdentifier.VALUE);
                    Dictionary(state, "OngoingOnboardingQuests")[id.ToString()] = step;
                    return new JObject { ["Id"] = id, ["CurrentStep"] = step };
                }
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_COMPLETE:
                {
                    int id = Int(p, GameStateParameterIdentifier.ID);
                    Dictionary(state, "OngoingOnboardingQuests").Remove(id.ToString());
                    JArray completed = List(state, "CompletedOnboardingQuests");
                    if (completed.All(q => (int)q != id))
                    {
                        completed.Add(id);
                    }
                    return id;
                }
                case GameStateUpdateIdentifiers.EXPERIENCE_AND_LEVEL:
                {
                    // PlayerDataService.SkipToLevel: the level, with at least the experience that reaching it takes.
                    int level = Int(p, GameStateParameterIdentifier.ID);
                    int needed = (int?)_data.ConfigEntry("PlayerLevelData", level, "Level")?["CumulativeExperience"] ?? 0;
                    profile["PlayerLevel"] = level;
                    state["CurrentExperience"] = Math.Max((int?)state["CurrentExperience"] ?? 0, needed);
                    return new JObject { ["Level"] = level, ["Experience"] = state["CurrentExperience"] };
                }
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_REMOVE:
                {
                    int id = Int(p, GameStateParameterIdentifier.ID);
                    Dictionary(state, "OngoingOnboardingQuests").Remove(id.ToString());
                    return id;
                }
                default:
                    return null;
            }
        }

        // PlayerNameUpdateResultTuple {PlayerName, LanroraTag, Result (PlayerNameChangeResultIdentifier)}; the name is kept
        // only when it is valid, by PlayerDataService's own limits.
        private JObject ChangeName(string name)
        {
            name = (name ?? string.Empty).Trim();
            PlayerNameChangeResultIdentifier result =
                name.Length < PlayerDataService.MIN_PLAYER_NAME_LENGTH ? PlayerNameChangeResultIdentifier.TOO_SHORT :
                name.Length > PlayerDataService.MAX_PLAYER_NAME_LENGTH ? PlayerNameChangeResultIdentifier.TOO_LONG :
                !name.All(char.IsLetterOrDigit) ? PlayerNameChangeResultIdentifier.INVALID_CHARACTERS :
                PlayerNameChangeResultIdentifier.SUCCESSFUL;
            if (result == PlayerNameChangeResultIdentifier.SUCCESSFUL)
            {
                _data.Profile["Name"] = name;
            }
            return new JObject
            {
                ["PlayerName"] = (string)_data.Profile["Name"],
                ["LanroraTag"] = _data.OwnerTag,
                ["Result"] = (int)result
            };
        }

        private void OnTownUpdate(NetworkMessage netMsg)
        {
            TownDataUpdateRequestMessage request = netMsg.ReadMessage<TownDataUpdateRequestMessage>();
            if (!InTown(netMsg, AvatarMessageCode.UpdateTownDataRequest))
            {
                return;
            }
            string payload;
            lock (_data.Sync)
            {
                payload = _updates.Apply((InstanceActionIdentifier)request.ActionId, request.Parameters ?? new Dictionary<TownDataParameterIdentifier, object>());
            }
            if (payload == null)
            {
                return;
            }
            // Everyone in the town sees the change.
            TownDataUpdateEventMessage answer = new TownDataUpdateEventMessage(request.ActionId, payload);
            foreach (NetworkConnection conn in _inTown)
            {
                Send(conn, AvatarMessageCode.Town, answer);
            }
            lock (_data.Sync)
            {
                _updates.ApplyToObjects();
            }
        }

        private void OnRelationship(NetworkMessage netMsg)
        {
            PlayerRelationshipRequestMessage request = netMsg.ReadMessage<PlayerRelationshipRequestMessage>();
            if (!InTown(netMsg, AvatarMessageCode.PlayerRelationship))
            {
                return;
            }
            string payload;
            lock (_data.Sync)
            {
                payload = ApplyRelationship(request.ActionId, request.LanroraTag);
            }
            if (payload != null)
            {
                // Read by PlayerRelationshipService from the reassembled fragments.
                string json = JsonConvert.SerializeObject(new PlayerRelationshipResponseMessage { ActionId = request.ActionId, Payload = payload });
                SendFragmented(netMsg.conn, AvatarMessageCode.PlayerRelationship, json);
            }
        }

        private string ApplyRelationship(PlayerRelationshipActionIdentifier action, string lanroraTag)
        {
            switch (action)
            {
                case PlayerRelationshipActionIdentifier.FOLLOW:
                {
                    JObject profile = _data.KnownProfile(lanroraTag);
                    if (profile == null || lanroraTag == _data.OwnerTag)
                    {
                        Debug.LogWarning("GameServer -- Cannot follow unknown player " + lanroraTag);
                        return null;
                    }
                    _data.FollowedPlayers.RemoveAll(f => (string)f["LanroraTag"] == lanroraTag);
                    _data.FollowedPlayers.Add(profile);
                    return profile.ToString(Formatting.None);
                }
                case PlayerRelationshipActionIdentifier.UNFOLLOW:
                {
                    JObject profile = _data.FollowedPlayers.FirstOrDefault(f => (string)f["LanroraTag"] == lanroraTag);
                    if (profile == null)
                    {
                        return null;
                    }
                    _data.FollowedPlayers.Remove(profile);
                    return profile.ToString(Formatting.None);
                }
                case PlayerRelationshipActionIdentifier.UPDATE:
                    // PlayerRelationshipUpdateTuple
                    return new JObject
                    {
                        ["FollowerList"] = new JArray(_data.Followers),
                        ["FollowedPlayersList"] = new JArray(_data.FollowedPlayers)
                    }.ToString(Formatting.None);
                default:
                    return null;
            }
        }

        #endregion

        #region JSON helpers

        private static int Int<TKey>(Dictionary<TKey, object> p, TKey key) => Convert.ToInt32(p[key]);

        private static JArray List(JObject owner, string name)
        {
            if (!(owner[name] is JArray list))
            {
                list = new JArray();
                owner[name] = list;
            }
            return list;
        }

        private static JObject Dictionary(JObject owner, string name)
        {
            if (!(owner[name] is JObject dict))
            {
                dict = new JObject();
                owner[name] = dict;
            }
            return dict;
        }

        #endregion
    }
}

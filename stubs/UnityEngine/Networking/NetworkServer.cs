// Stand-in for UNET's NetworkServer: the server side of the HLAPI in this process. Listen opens a port that the
// NetworkClients of this process can connect to (see LocalTransport); it keeps the connections, the message handlers
// and the spawned objects, sends spawns/destroys/RPCs/SyncVar updates to the ready connections that observe an object,
// and runs the Commands that clients send. A server's objects stay apart from the client's scene loads (they are kept
// across loads, as on a separate server machine).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static bool s_active;
        private static int s_listenPort = -1;
        private static string s_listenAddress;
        private static int s_serverHostId = -1;
        private static HostTopology s_hostTopology;
        private static uint s_nextNetworkId = 1;
        private static readonly List<NetworkConnection> s_connections = new List<NetworkConnection>();
        private static readonly HashSet<int> s_reservedIds = new HashSet<int>();
        private static readonly Dictionary<short, NetworkMessageDelegate> s_handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        private NetworkServer()
        {
        }

        public static bool active => s_active;

        // A host (a server with its own local client) is not made in this process.
        public static bool localClientActive => false;

        public static HostTopology hostTopology => s_hostTopology;

        public static int numChannels => Topology.DefaultConfig.ChannelCount;

        // Indexed by connectionId; free slots are null.
        public static ReadOnlyCollection<NetworkConnection> connections => s_connections.AsReadOnly();

        public static Dictionary<short, NetworkMessageDelegate> handlers => s_handlers;

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects => s_objects;

        private static HostTopology Topology => s_hostTopology ?? (s_hostTopology = new HostTopology(ConnectionConfig.CreateDefault(), 8));

        #region Listening

        public static bool Configure(ConnectionConfig config, int maxConnections) => Configure(new HostTopology(config, maxConnections));

        public static bool Configure(HostTopology topology)
        {
            s_hostTopology = topology;
            return true;
        }

        public static bool Listen(int serverPort) => Listen(null, serverPort);

        public static bool Listen(string ipAddress, int serverPort)
        {
            if (s_active)
            {
                Debug.LogError("StartServer listen failed: the NetworkServer already listens on port " + s_listenPort + ".");
                return false;
            }
            // Only Ready, Command and RemovePlayer get built-in handlers in this stub, while
            // UNET's Listen also registers internal handlers such as those for animation and local
            // player transform messages. As in UNET, a handler the game registered earlier for one
            // of these types is kept.
            s_handlers.TryAdd(MsgType.Ready, OnClientReadyMessage);
            s_handlers.TryAdd(MsgType.Command, OnCommandMessage);
            s_handlers.TryAdd(MsgType.RemovePlayer, OnRemovePlayerMessage);
            s_listenAddress = string.IsNullOrEmpty(ipAddress) ? null : ipAddress;
            s_listenPort = serverPort;
            s_serverHostId = LocalHosts.Next();
            s_active = true;
            if (LogFilter.logDebug)
            {
                Debug.Log("Server listen: " + (s_listenAddress ?? "*") + ":" + serverPort);
            }
            return true;
        }

        // The server end of a new link when this server listens on the address and port; null when nothing does.
        internal static NetworkConnection Accept(NetworkConnection clientEnd, IPAddress address, int port)
        {
            if (!s_active || port != s_listenPort || !Listens(address))
            {
                return null;
            }
            int open = s_connections.Count(c => c != null) + s_reservedIds.Count;
            if (open >= Topology.MaxDefaultConnections)
            {
                return null;
            }
            int id = 1;
            while ((id < s_connections.Count && s_connections[id] != null) || s_reservedIds.Contains(id))
            {
                id++;
            }
            s_reservedIds.Add(id);
            NetworkConnection conn = new NetworkConnection();
            conn.Initialize(IPAddress.Loopback.ToString(), s_serverHostId, id, Topology);
            conn.SetHandlers(s_handlers);
            conn.Peer = clientEnd;
            clientEnd.Peer = conn;
            LocalTransport.Post(() => OnConnected(conn));
            return conn;
        }

        private static bool Listens(IPAddress address)
        {
            // With no address or a wildcard one, this stub accepts only loopback addresses,
            // because links exist only inside this process. UNET's server would listen on every
            // interface.
            if (s_listenAddress == null || s_listenAddress == "0.0.0.0" || s_listenAddress == "::")
            {
                return IPAddress.IsLoopback(address);
            }
            return IPAddress.TryParse(s_listenAddress, out IPAddress listen) && (listen.Equals(address) || IPAddress.IsLoopback(listen) && IPAddress.IsLoopback(address));
        }

        private static void OnConnected(NetworkConnection conn)
        {
            s_reservedIds.Remove(conn.connectionId);
            if (!s_active || !conn.isConnected)
            {
                return;
            }
            while (s_connections.Count <= conn.connectionId)
            {
                s_connections.Add(null);
            }
            s_connections[conn.connectionId] = conn;
            conn.lastMessageTime = Time.time;
            conn.InvokeHandlerNoData(MsgType.Connect);
        }

        // The client end closed the link.
        internal static void OnClientDisconnected(NetworkConnection conn)
        {
            RemoveConnectionInternal(conn);
            conn.InvokeHandlerNoData(MsgType.Disconnect);
            if (conn.playerControllers.Any(pc => pc.gameObject != null) && LogFilter.logWarn)
            {
                Debug.LogWarning("Player not destroyed when connection disconnected.");
            }
            conn.isReady = false;
            conn.hostId = -1;
            conn.RemoveObservers();
        }

        internal static void RemoveConnectionInternal(NetworkConnection conn)
        {
            int id = conn.connectionId;
            if (id >= 0 && id < s_connections.Count && s_connections[id] == conn)
            {
                s_connections[id] = null;
            }
        }

        public static void DisconnectAll()
        {
            foreach (NetworkConnection conn in s_connections.ToArray())
            {
                if (conn != null)
                {
                    conn.Disconnect();
                }
            }
        }

        // Disconnects every client and stops listening; the handlers and the object registry are cleared.
        public static void Shutdown()
        {
            if (s_active)
            {
                DisconnectAll();
            }
            s_active = false;
            s_listenPort = -1;
            s_listenAddress = null;
            s_serverHostId = -1;
            s_connections.Clear();
            s_reservedIds.Clear();
            s_handlers.Clear();
            s_objects.Clear();
        }

        #endregion

        #region Handlers

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => s_handlers[msgType] = handler;

        public static void UnregisterHandler(short msgType) => s_handlers.Remove(msgType);

        private static void OnClientReadyMessage(NetworkMessage netMsg) => SetClientReady(netMsg.conn);

        private static void OnRemovePlayerMessage(NetworkMessage netMsg)
        {
            RemovePlayerMessage msg = netMsg.ReadMessage<RemovePlayerMessage>();
            if (netMsg.conn.GetPlayerController(msg.playerControllerId, out PlayerController player))
            {
                player.unetView.SetNotLocalPlayer();
                netMsg.conn.RemovePlayerController(msg.playerControllerId);
                Destroy(player.gameObject);
            }
        }

        // A Command: run it on this server's object if the sending connection owns it.
        private static void OnCommandMessage(NetworkMessage netMsg)
        {
            int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            GameObject cmdObject = FindLocalObject(netId);
            if (cmdObject == null)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                }
                return;
            }
            NetworkIdentity uv = cmdObject.GetComponent<NetworkIdentity>();
            bool foundOwner = netMsg.conn.playerControllers.Any(p => p.gameObject != null && p.unetView != null && p.unetView.netId == netId);
            if (!foundOwner && uv.clientAuthorityOwner != netMsg.conn)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                }
                return;
            }
            uv.HandleCommand(cmdHash, netMsg.reader);
        }

        #endregion

        #region Sending

        public static bool SendToAll(short msgType, MessageBase msg) => SendByChannelToAll(msgType, msg, Channels.DefaultReliable);

        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId)
        {
            bool result = true;
            foreach (NetworkConnection conn in s_connections.ToArray())
            {
                if (conn != null)
                {
                    result &= conn.SendByChannel(msgType, msg, channelId);
                }
            }
            return result;
        }

        internal static void SendWriterToReady(GameObject contextObj, NetworkWriter writer, int channelId)
        {
            foreach (NetworkConnection conn in ReadyObservers(contextObj))
            {
                conn.SendWriter(writer, channelId);
            }
        }

        private static IEnumerable<NetworkConnection> ReadyObservers(GameObject contextObj)
        {
            if (contextObj == null)
            {
                return s_connections.Where(c => c != null && c.isReady).ToArray();
            }
            return ReadyObservers(contextObj.GetComponent<NetworkIdentity>());
        }

        private static IEnumerable<NetworkConnection> ReadyObservers(NetworkIdentity uv) =>
            uv == null || uv.observers == null ? new NetworkConnection[0] : uv.observers.Where(c => c != null && c.isReady).ToArray();

        #endregion

        #region Readiness and players

        // The connection gets every spawned object it observes, between SpawnFinished 0 and 1.
        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn == null || conn.isReady)
            {
                return;
            }
            conn.isReady = true;
            conn.Send(MsgType.SpawnFinished, new ObjectSpawnFinishedMessage { state = 0 });
            // Unlike UNET, which adds the connection only to objects whose OnCheckObserver accepts
            // it, this stub makes the connection an observer of every active spawned object, in
            // netId order.
            foreach (NetworkIdentity uv in s_objects.OrderBy(p => p.Key.Value).Select(p => p.Value).ToArray())
            {
                if (uv != null && uv.gameObject.activeSelf)
                {
                    uv.AddObserver(conn);
                }
            }
            conn.Send(MsgType.SpawnFinished, new ObjectSpawnFinishedMessage { state = 1 });
        }

        // Makes player the connection's player object: spawns it (when not yet spawned) and tells its client (Owner).
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity uv = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (uv == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            if (conn.GetPlayerController(playerControllerId, out _))
            {
                Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            PlayerController pc = new PlayerController(player, playerControllerId);
            conn.SetPlayerController(pc);
            uv.SetConnectionToClient(conn, playerControllerId);
            SetClientReady(conn);
            FinishPlayerForConnection(conn, uv, player);
            if (uv.localPlayerAuthority)
            {
                uv.SetClientOwner(conn);
            }
            return true;
        }

        private static void FinishPlayerForConnection(NetworkConnection conn, NetworkIdentity uv, GameObject player)
        {
            if (uv.netId.IsEmpty())
            {
                Spawn(player);
            }
            conn.Send(MsgType.Owner, new OwnerMessage { netId = uv.netId, playerControllerId = uv.playerControllerId });
        }

        // Destroys the connection's player objects and the objects it has authority over.
        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (PlayerController pc in conn.playerControllers.ToArray())
            {
                if (pc.IsValid && pc.unetView != null)
                {
                    DestroyObject(pc.unetView, true);
                }
            }
            conn.playerControllers.Clear();
            foreach (NetworkInstanceId netId in conn.clientOwnedObjects.ToArray())
            {
                GameObject obj = FindLocalObject(netId);
                if (obj != null)
                {
                    DestroyObject(obj.GetComponent<NetworkIdentity>(), true);
                }
            }
        }

        #endregion

        #region Spawning

        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            s_objects.TryGetValue(netId, out NetworkIdentity uv) && uv != null ? uv.gameObject : null;

        internal static NetworkInstanceId NextNetworkId() => new NetworkInstanceId(s_nextNetworkId++);

        internal static void SetLocalObjectOnServer(NetworkInstanceId netId, NetworkIdentity uv) => s_objects[netId] = uv;

        public static void Spawn(GameObject obj)
        {
            if (VerifyCanSpawn(obj))
            {
                SpawnObject(obj);
            }
        }

        public static void Spawn(GameObject obj, NetworkHash128 assetId)
        {
            if (VerifyCanSpawn(obj))
            {
                NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
                if (uv != null)
                {
                    uv.SetDynamicAssetId(assetId);
                }
                SpawnObject(obj);
            }
        }

        public static bool SpawnWithClientAuthority(GameObject obj, GameObject player)
        {
            NetworkIdentity uv = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (uv == null || uv.connectionToClient == null)
            {
                Debug.LogError("SpawnWithClientAuthority player object has no NetworkIdentity or no connectionToClient");
                return false;
            }
            return SpawnWithClientAuthority(obj, uv.connectionToClient);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            if (conn == null || !conn.isReady)
            {
                Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!");
                return false;
            }
            Spawn(obj);
            NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
            return uv != null && uv.isServer && uv.AssignClientAuthority(conn);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkHash128 assetId, NetworkConnection conn)
        {
            Spawn(obj, assetId);
            NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
            return uv != null && uv.isServer && uv.AssignClientAuthority(conn);
        }

        private static bool VerifyCanSpawn(GameObject obj)
        {
            if (obj == null)
            {
                Debug.LogError("NetworkServer.Spawn: the object is null");
                return false;
            }
            if (obj._isAsset)
            {
                Debug.LogError("GameObject " + obj.name + " is a prefab, it can't be spawned. This will cause errors in builds.");
                return false;
            }
            return true;
        }

        private static void SpawnObject(GameObject obj)
        {
            if (!s_active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            // UNET's Spawn does not call DontDestroyOnLoad. This stub does so for root objects and
            // sets _serverWorld on every object in the hierarchy, so scene loads in this process
            // leave them in place.
            if (obj.transform.parent == null)
            {
                Object.DontDestroyOnLoad(obj);
            }
            foreach (Transform t in obj.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject._serverWorld = true;
            }
            uv.OnStartServer();
            uv.RebuildObservers(true);
        }

        internal static void ShowForConnection(NetworkIdentity uv, NetworkConnection conn)
        {
            if (conn.isReady)
            {
                SendSpawnMessage(uv, conn);
            }
        }

        private static void SendSpawnMessage(NetworkIdentity uv, NetworkConnection conn)
        {
            if (uv.serverOnly)
            {
                return;
            }
            // Scene objects are also announced here with ObjectSpawn and their assetId, whereas
            // UNET sends ObjectSpawnScene with the sceneId for objects that have one.
            ObjectSpawnMessage msg = new ObjectSpawnMessage
            {
                netId = uv.netId,
                assetId = uv.assetId,
                position = uv.transform.position,
                rotation = uv.transform.rotation
            };
            NetworkWriter writer = new NetworkWriter();
            uv.UNetSerializeAllVars(writer);
            if (writer.Position > 0)
            {
                msg.payload = writer.ToArray();
            }
            conn.Send(MsgType.ObjectSpawn, msg);
        }

        // Tells the observers to destroy their copies, then destroys this server's object.
        public static void Destroy(GameObject obj)
        {
            NetworkIdentity uv = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (uv != null)
            {
                DestroyObject(uv, true);
            }
        }

        internal static void DestroyObject(NetworkIdentity uv, bool destroyServerObject)
        {
            // Here an object missing from the registry is only destroyed locally and no
            // ObjectDestroy is sent, while UNET's DestroyObject still sends the destroy message to
            // the observers in that case.
            if (uv.netId.IsEmpty() || !s_objects.ContainsKey(uv.netId))
            {
                if (destroyServerObject && uv.gameObject != null)
                {
                    Object.Destroy(uv.gameObject);
                }
                return;
            }
            s_objects.Remove(uv.netId);
            if (uv.clientAuthorityOwner != null)
            {
                uv.clientAuthorityOwner.RemoveOwnedObject(uv);
            }
            ObjectDestroyMessage msg = new ObjectDestroyMessage { netId = uv.netId };
            foreach (NetworkConnection conn in ReadyObservers(uv))
            {
                conn.Send(MsgType.ObjectDestroy, msg);
            }
            uv.ClearObservers();
            // UNET calls OnNetworkDestroy at this point only when a local host client is active,
            // while this stub always calls it on the server's object.
            uv.OnNetworkDestroy();
            if (destroyServerObject && !uv.IsBeingDestroyed)
            {
                Object.Destroy(uv.gameObject);
            }
            uv.ResetState();
        }

        // Once a frame: each spawned object sends its changed state to its observers.
        internal static void UpdateObjects()
        {
            if (!s_active)
            {
                return;
            }
            foreach (KeyValuePair<NetworkInstanceId, NetworkIdentity> pair in s_objects.ToArray())
            {
                if (pair.Value == null)
                {
                    s_objects.Remove(pair.Key);
                }
                else
                {
                    pair.Value.UNetUpdate();
                }
            }
        }

        #endregion
    }

    // Host ids, as the transport hands them out to the server and to each client.
    internal static class LocalHosts
    {
        private static int s_next;

        internal static int Next() => s_next++;
    }
}

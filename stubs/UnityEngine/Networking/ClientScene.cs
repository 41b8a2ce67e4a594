// Stand-in for UNET's ClientScene: the client's view of the networked objects. Registered prefabs are keyed by their
// assetId (NetworkIdentity.assetId: the prefab's own id, or one made from its name); when the server spawns an object
// the client instantiates the prefab with that assetId, applies the sent state and starts it (OnStartClient, then
// OnStartLocalPlayer/OnStartAuthority when the server makes it this client's player or gives it authority).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Keeps the client's registered prefabs, spawned objects and local players in static state,
    /// and applies the server's spawn, destroy, owner, update, RPC, SyncList and authority messages
    /// to them. Unlike UNET's ClientScene, it has no spawn handlers and no scene objects, so every
    /// object the server spawns must come from a prefab registered here.
    /// </summary>
    public class ClientScene
    {
        private struct PendingOwner
        {
            public NetworkInstanceId netId;
            public short playerControllerId;
        }

        private static readonly List<PlayerController> s_localPlayers = new List<PlayerController>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static readonly Dictionary<NetworkHash128, GameObject> s_prefabs = new Dictionary<NetworkHash128, GameObject>();
        private static readonly List<PendingOwner> s_pendingOwners = new List<PendingOwner>();
        private static NetworkConnection s_readyConnection;
        private static bool s_isReady;
        private static bool s_isSpawnFinished = true;

        public static bool ready => s_isReady;

        public static NetworkConnection readyConnection => s_readyConnection;

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects => s_objects;

        public static Dictionary<NetworkHash128, GameObject> prefabs => s_prefabs;

        #region Prefabs

        public static void RegisterPrefab(GameObject prefab)
        {
            NetworkIdentity uv = prefab != null ? prefab.GetComponent<NetworkIdentity>() : null;
            if (uv == null)
            {
                Debug.LogError("Could not register '" + (prefab != null ? prefab.name : "null") + "' since it contains no NetworkIdentity component");
                return;
            }
            s_prefabs[uv.assetId] = prefab;
        }

        public static void RegisterPrefab(GameObject prefab, NetworkHash128 newAssetId)
        {
            NetworkIdentity uv = prefab != null ? prefab.GetComponent<NetworkIdentity>() : null;
            if (uv == null)
            {
                Debug.LogError("Could not register '" + (prefab != null ? prefab.name : "null") + "' since it contains no NetworkIdentity component");
                return;
            }
            uv.SetDynamicAssetId(newAssetId);
            s_prefabs[newAssetId] = prefab;
        }

        #endregion

        #region Players and readiness

        public static bool AddPlayer(short playerControllerId) => AddPlayer(null, playerControllerId);

        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId) => AddPlayer(readyConn, playerControllerId, null);

        // Asks the server for a player object; the server's MsgType.AddPlayer handler reads an AddPlayerMessage whose
        // msgData holds extraMessage's bytes.
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            if (playerControllerId < 0)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
                return false;
            }
            if (playerControllerId > PlayerController.MaxPlayersPerClient)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is too high, max is " + PlayerController.MaxPlayersPerClient);
                return false;
            }
            while (playerControllerId >= s_localPlayers.Count)
            {
                s_localPlayers.Add(new PlayerController());
            }
            if (readyConn == null)
            {
                if (!s_isReady)
                {
                    Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                    return false;
                }
            }
            else
            {
                s_isReady = true;
                s_readyConnection = readyConn;
            }
            if (s_readyConnection.GetPlayerController(playerControllerId, out _))
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                return false;
            }
            AddPlayerMessage msg = new AddPlayerMessage { playerControllerId = playerControllerId };
            if (extraMessage != null)
            {
                NetworkWriter writer = new NetworkWriter();
                extraMessage.Serialize(writer);
                msg.msgData = writer.ToArray();
                msg.msgSize = writer.Position;
            }
            s_readyConnection.Send(MsgType.AddPlayer, msg);
            return true;
        }

        public static bool Ready(NetworkConnection conn)
        {
            if (s_isReady)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            conn.Send(MsgType.Ready, new ReadyMessage());
            s_isReady = true;
            s_readyConnection = conn;
            s_readyConnection.isReady = true;
            return true;
        }

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (conn != null && s_readyConnection == conn && s_isReady)
            {
                s_isReady = false;
                s_readyConnection = null;
            }
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            s_objects.TryGetValue(netId, out NetworkIdentity uv) && uv != null ? uv.gameObject : null;

        internal static void Shutdown()
        {
            s_objects.Clear();
            s_prefabs.Clear();
            s_localPlayers.Clear();
            s_pendingOwners.Clear();
            s_readyConnection = null;
            s_isReady = false;
            s_isSpawnFinished = true;
        }

        internal static void RemoveLocalObject(NetworkInstanceId netId, NetworkIdentity uv)
        {
            if (s_objects.TryGetValue(netId, out NetworkIdentity current) && ReferenceEquals(current, uv))
            {
                s_objects.Remove(netId);
            }
        }

        #endregion

        #region Message handlers

        // The HLAPI's own client handlers (a user handler for the same id stays).
        internal static void RegisterSystemHandlers(Dictionary<short, NetworkMessageDelegate> handlers)
        {
            // UNET also registers client handlers for SyncEvent and for scene-object spawning.
            // Here only these eight ids get a system handler, so a SyncEvent message reaches no
            // handler unless the user registers one.
            handlers.TryAdd(MsgType.ObjectSpawn, OnObjectSpawn);
            handlers.TryAdd(MsgType.SpawnFinished, OnObjectSpawnFinished);
            handlers.TryAdd(MsgType.ObjectDestroy, OnObjectDestroy);
            handlers.TryAdd(MsgType.Owner, OnOwnerMessage);
            handlers.TryAdd(MsgType.UpdateVars, OnUpdateVarsMessage);
            handlers.TryAdd(MsgType.Rpc, OnRPCMessage);
            handlers.TryAdd(MsgType.SyncList, OnSyncListMessage);
            handlers.TryAdd(MsgType.LocalClientAuthority, OnClientAuthority);
        }

        private static void OnObjectSpawn(NetworkMessage netMsg)
        {
            ObjectSpawnMessage msg = netMsg.ReadMessage<ObjectSpawnMessage>();
            if (s_objects.TryGetValue(msg.netId, out NetworkIdentity existing) && existing != null)
            {
                // Already here (spawned before a reconnect): just apply the state.
                ApplySpawnPayload(existing, msg.position, msg.payload, msg.netId, null);
                return;
            }
            if (!s_prefabs.TryGetValue(msg.assetId, out GameObject prefab) || prefab == null)
            {
                Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + msg.assetId + " netId=" + msg.netId);
                return;
            }
            GameObject obj = (GameObject)Object.Instantiate(prefab, msg.position, msg.rotation);
            NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("Client object spawned for assetId '" + msg.assetId + "' does not have a NetworkIdentity");
                return;
            }
            uv.ResetState();
            ApplySpawnPayload(uv, msg.position, msg.payload, msg.netId, obj);
        }

        private static void ApplySpawnPayload(NetworkIdentity uv, Vector3 position, byte[] payload, NetworkInstanceId netId, GameObject newGameObject)
        {
            if (!uv.gameObject.activeSelf)
            {
                uv.gameObject.SetActive(true);
            }
            uv.transform.position = position;
            if (payload != null && payload.Length > 0)
            {
                uv.OnUpdateVars(new NetworkReader(payload) { ClientSide = true }, true);
            }
            if (newGameObject == null)
            {
                return;
            }
            uv.SetNetworkInstanceId(netId);
            s_objects[netId] = uv;
            // Objects sent as part of the initial state start on SpawnFinished.
            if (s_isSpawnFinished)
            {
                uv.OnStartClient();
                CheckForOwner(uv);
            }
        }

        private static void OnObjectSpawnFinished(NetworkMessage netMsg)
        {
            ObjectSpawnFinishedMessage msg = netMsg.ReadMessage<ObjectSpawnFinishedMessage>();
            // For state 0, UNET also prepares the scene's networked objects for spawning. This
            // stub only marks the initial spawn as unfinished, so ApplySpawnPayload holds back
            // OnStartClient until state 1 arrives.
            if (msg.state == 0)
            {
                s_isSpawnFinished = false;
                return;
            }
            // Objects start in rising netId order here; for example, netIds 9, 2 and 5 start as 2,
            // 5, 9. UNET goes through its object dictionary without sorting.
            foreach (NetworkIdentity uv in s_objects.OrderBy(p => p.Key.Value).Select(p => p.Value).ToArray())
            {
                if (uv != null && !uv.isClient)
                {
                    uv.OnStartClient();
                    CheckForOwner(uv);
                }
            }
            s_isSpawnFinished = true;
        }

        private static void OnObjectDestroy(NetworkMessage netMsg)
        {
            ObjectDestroyMessage msg = netMsg.ReadMessage<ObjectDestroyMessage>();
            if (!s_objects.TryGetValue(msg.netId, out NetworkIdentity uv) || uv == null)
            {
                if (LogFilter.logDebug)
                {
                    Debug.LogWarning("Did not find target for destroy message for " + msg.netId);
                }
                return;
            }
            // Every object found is destroyed outright here. UNET first tries an unspawn handler,
            // and only deactivates a scene object so that it can be spawned again.
            uv.OnNetworkDestroy();
            Object.Destroy(uv.gameObject);
            s_objects.Remove(msg.netId);
        }

        private static void OnOwnerMessage(NetworkMessage netMsg)
        {
            OwnerMessage msg = netMsg.ReadMessage<OwnerMessage>();
            if (netMsg.conn.GetPlayerController(msg.playerControllerId, out PlayerController oldOwner))
            {
                oldOwner.unetView.SetNotLocalPlayer();
            }
            if (s_objects.TryGetValue(msg.netId, out NetworkIdentity uv) && uv != null)
            {
                uv.SetConnectionToServer(netMsg.conn);
                uv.SetLocalPlayer(msg.playerControllerId);
                InternalAddPlayer(uv, msg.playerControllerId);
            }
            else
            {
                s_pendingOwners.Add(new PendingOwner { netId = msg.netId, playerControllerId = msg.playerControllerId });
            }
        }

        private static void CheckForOwner(NetworkIdentity uv)
        {
            for (int i = 0; i < s_pendingOwners.Count; i++)
            {
                PendingOwner pending = s_pendingOwners[i];
                if (pending.netId == uv.netId)
                {
                    uv.SetConnectionToServer(s_readyConnection);
                    uv.SetLocalPlayer(pending.playerControllerId);
                    InternalAddPlayer(uv, pending.playerControllerId);
                    s_pendingOwners.RemoveAt(i);
                    break;
                }
            }
        }

        private static void InternalAddPlayer(NetworkIdentity view, short playerControllerId)
        {
            while (playerControllerId >= s_localPlayers.Count)
            {
                s_localPlayers.Add(new PlayerController());
            }
            PlayerController pc = new PlayerController(view.gameObject, playerControllerId);
            s_localPlayers[playerControllerId] = pc;
            if (s_readyConnection != null)
            {
                s_readyConnection.SetPlayerController(pc);
            }
        }

        private static void OnUpdateVarsMessage(NetworkMessage netMsg)
        {
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            if (s_objects.TryGetValue(netId, out NetworkIdentity uv) && uv != null)
            {
                uv.OnUpdateVars(netMsg.reader, false);
            }
            else if (LogFilter.logWarn)
            {
                Debug.LogWarning("Did not find target for sync message for " + netId);
            }
        }

        private static void OnRPCMessage(NetworkMessage netMsg)
        {
            int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            if (s_objects.TryGetValue(netId, out NetworkIdentity uv) && uv != null)
            {
                uv.HandleRPC(cmdHash, netMsg.reader);
            }
            else if (LogFilter.logWarn)
            {
                Debug.LogWarning("Could not find target object with netId:" + netId + " for RPC call " + NetworkBehaviour.GetCmdHashHandlerName(cmdHash));
            }
        }

        private static void OnSyncListMessage(NetworkMessage netMsg)
        {
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            if (s_objects.TryGetValue(netId, out NetworkIdentity uv) && uv != null)
            {
                uv.HandleSyncList(cmdHash, netMsg.reader);
            }
            else if (LogFilter.logWarn)
            {
                Debug.LogWarning("Did not find target for SyncList message for " + netId);
            }
        }

        private static void OnClientAuthority(NetworkMessage netMsg)
        {
            ClientAuthorityMessage msg = netMsg.ReadMessage<ClientAuthorityMessage>();
            if (s_objects.TryGetValue(msg.netId, out NetworkIdentity uv) && uv != null)
            {
                uv.HandleClientAuthority(msg.authority);
            }
        }

        #endregion
    }
}

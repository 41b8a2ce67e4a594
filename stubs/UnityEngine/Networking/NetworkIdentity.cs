// Stand-in for UNET's NetworkIdentity: the component that makes a GameObject networked. It holds the object's netId,
// which side it lives on (isServer / isClient), its owner and authority, the connections that observe it, and the
// prefab's assetId (serialized "m_AssetId" as 32 hex digits, or, when the prefab file gives none, made from the prefab's
// name). It serializes and applies the state of its NetworkBehaviours and routes Commands, RPCs and SyncList changes
// to them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] private string m_AssetId;
        [SerializeField] private bool m_ServerOnly;
        [SerializeField] private bool m_LocalPlayerAuthority;

        [NonSerialized] private NetworkHash128 _assetId;
        [NonSerialized] private bool _assetIdSet;
        [NonSerialized] private NetworkInstanceId _netId;
        [NonSerialized] private bool _isServer;
        [NonSerialized] private bool _isClient;
        [NonSerialized] private bool _hasAuthority;
        [NonSerialized] private bool _isLocalPlayer;
        [NonSerialized] private short _playerId = -1;
        [NonSerialized] private NetworkConnection _connectionToServer;
        [NonSerialized] private NetworkConnection _connectionToClient;
        [NonSerialized] private NetworkConnection _clientAuthorityOwner;
        [NonSerialized] private List<NetworkConnection> _observers;
        [NonSerialized] private bool _destroying;

        public bool isClient => _isClient;

        public bool isServer => _isServer && NetworkServer.active;

        public bool hasAuthority => _hasAuthority;

        public bool isLocalPlayer => _isLocalPlayer;

        public NetworkInstanceId netId => _netId;

        public short playerControllerId => _playerId;

        public NetworkConnection connectionToServer => _connectionToServer;

        public NetworkConnection connectionToClient => _connectionToClient;

        public NetworkConnection clientAuthorityOwner => _clientAuthorityOwner;

        public ReadOnlyCollection<NetworkConnection> observers => _observers?.AsReadOnly();

        public bool serverOnly
        {
            get => m_ServerOnly;
            set => m_ServerOnly = value;
        }

        public bool localPlayerAuthority
        {
            get => m_LocalPlayerAuthority;
            set => m_LocalPlayerAuthority = value;
        }

        public NetworkHash128 assetId
        {
            get
            {
                if (!_assetIdSet)
                {
                    // UNET takes the assetId from the prefab's asset GUID, and with none it stays
                    // unset. This stub instead derives one from the object's name, with any
                    // trailing "(Clone)" suffixes stripped.
                    _assetId = string.IsNullOrEmpty(m_AssetId) ? NetworkHash128.FromName(PrefabName(gameObject.name)) : NetworkHash128.Parse(m_AssetId);
                    _assetIdSet = true;
                    m_AssetId = _assetId.ToString();
                }
                return _assetId;
            }
        }

        internal bool IsBeingDestroyed => _destroying;

        /// <summary>
        /// UNET caches the NetworkBehaviours when the object starts, while this stub calls
        /// GetComponents on every access, so a behaviour added or removed later changes every loop
        /// that follows.
        /// </summary>
        internal NetworkBehaviour[] Behaviours => GetComponents<NetworkBehaviour>();

        // A clone is named "<prefab>(Clone)".
        private static string PrefabName(string name)
        {
            while (name.EndsWith("(Clone)", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - "(Clone)".Length).TrimEnd();
            }
            return name;
        }

        internal void SetDynamicAssetId(NetworkHash128 newAssetId)
        {
            _assetId = newAssetId;
            _assetIdSet = true;
            m_AssetId = newAssetId.ToString();
        }

        // Pins the assetId while the clone still carries its prefab's name.
        private void Awake()
        {
            _ = assetId;
        }

        private void OnDestroy()
        {
            _destroying = true;
            if (_isServer && NetworkServer.active)
            {
                NetworkServer.DestroyObject(this, false);
            }
            if (_isClient)
            {
                ClientScene.RemoveLocalObject(_netId, this);
            }
        }

        #region State

        internal void ResetState()
        {
            _netId = NetworkInstanceId.Zero;
            _isServer = false;
            _isClient = false;
            _hasAuthority = false;
            _isLocalPlayer = false;
            _playerId = -1;
            _connectionToServer = null;
            _connectionToClient = null;
            _clientAuthorityOwner = null;
            _observers = null;
        }

        internal void SetNetworkInstanceId(NetworkInstanceId newNetId) => _netId = newNetId;

        internal void SetConnectionToServer(NetworkConnection conn) => _connectionToServer = conn;

        internal void SetConnectionToClient(NetworkConnection conn, short newPlayerControllerId)
        {
            _playerId = newPlayerControllerId;
            _connectionToClient = conn;
        }

        internal void SetClientOwner(NetworkConnection conn)
        {
            if (_clientAuthorityOwner != null && LogFilter.logError)
            {
                Debug.LogError("SetClientOwner m_ClientAuthorityOwner already set!");
            }
            _clientAuthorityOwner = conn;
            _clientAuthorityOwner.AddOwnedObject(this);
        }

        internal void SetLocalPlayer(short localPlayerControllerId)
        {
            _isLocalPlayer = true;
            _playerId = localPlayerControllerId;
            bool originAuthority = _hasAuthority;
            if (m_LocalPlayerAuthority)
            {
                _hasAuthority = true;
            }
            foreach (NetworkBehaviour comp in Behaviours)
            {
                Safely(comp.OnStartLocalPlayer, "OnStartLocalPlayer");
                if (m_LocalPlayerAuthority && !originAuthority)
                {
                    Safely(comp.OnStartAuthority, "OnStartAuthority");
                }
            }
        }

        internal void SetNotLocalPlayer()
        {
            _isLocalPlayer = false;
            if (!(NetworkServer.active && NetworkServer.localClientActive))
            {
                _hasAuthority = false;
            }
        }

        private void ForceAuthority(bool authority)
        {
            if (_hasAuthority == authority)
            {
                return;
            }
            _hasAuthority = authority;
            foreach (NetworkBehaviour comp in Behaviours)
            {
                if (authority)
                {
                    Safely(comp.OnStartAuthority, "OnStartAuthority");
                }
                else
                {
                    Safely(comp.OnStopAuthority, "OnStopAuthority");
                }
            }
        }

        internal void HandleClientAuthority(bool authority)
        {
            if (!_isClient)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("HandleClientAuthority " + gameObject + " does not have a NetworkIdentity");
                }
                return;
            }
            ForceAuthority(authority);
        }

        // Gives the client of conn authority over this server object (its Commands are accepted; its copy gets OnStartAuthority).
        public bool AssignClientAuthority(NetworkConnection conn)
        {
            if (!isServer)
            {
                Debug.LogError("AssignClientAuthority can only be call on the server for spawned objects.");
                return false;
            }
            if (!m_LocalPlayerAuthority)
            {
                Debug.LogError("AssignClientAuthority can only be used for NetworkIdentity component with LocalPlayerAuthority set.");
                return false;
            }
            if (_clientAuthorityOwner != null && conn != _clientAuthorityOwner)
            {
                Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("AssignClientAuthority for " + gameObject + " owner cannot be null. Use RemoveClientAuthority() instead.");
                return false;
            }
            _clientAuthorityOwner = conn;
            _clientAuthorityOwner.AddOwnedObject(this);
            ForceAuthority(false);
            conn.Send(MsgType.LocalClientAuthority, new ClientAuthorityMessage { netId = _netId, authority = true });
            return true;
        }

        public bool RemoveClientAuthority(NetworkConnection conn)
        {
            if (!isServer)
            {
                Debug.LogError("RemoveClientAuthority can only be call on the server for spawned objects.");
                return false;
            }
            if (_connectionToClient != null)
            {
                Debug.LogError("RemoveClientAuthority cannot remove authority for a player object");
                return false;
            }
            if (_clientAuthorityOwner == null || _clientAuthorityOwner != conn)
            {
                Debug.LogError("RemoveClientAuthority for " + gameObject + " has different owner.");
                return false;
            }
            _clientAuthorityOwner.RemoveOwnedObject(this);
            _clientAuthorityOwner = null;
            ForceAuthority(true);
            conn.Send(MsgType.LocalClientAuthority, new ClientAuthorityMessage { netId = _netId, authority = false });
            return true;
        }

        #endregion

        #region Starting and stopping

        internal void OnStartServer()
        {
            if (_isServer)
            {
                return;
            }
            _isServer = true;
            _hasAuthority = !m_LocalPlayerAuthority;
            _observers = new List<NetworkConnection>();
            if (_netId.IsEmpty())
            {
                _netId = NetworkServer.NextNetworkId();
            }
            NetworkServer.SetLocalObjectOnServer(_netId, this);
            NetworkBehaviour[] behaviours = Behaviours;
            foreach (NetworkBehaviour comp in behaviours)
            {
                comp.InitializeUnweaved();
                Safely(comp.OnStartServer, "OnStartServer");
            }
            if (_hasAuthority)
            {
                foreach (NetworkBehaviour comp in behaviours)
                {
                    Safely(comp.OnStartAuthority, "OnStartAuthority");
                }
            }
            foreach (NetworkBehaviour comp in behaviours)
            {
                comp.TakeUnweavedSnapshot();
            }
        }

        internal void OnStartClient()
        {
            if (_isClient)
            {
                return;
            }
            _isClient = true;
            foreach (NetworkBehaviour comp in Behaviours)
            {
                Safely(comp.OnStartClient, "OnStartClient");
            }
        }

        internal void OnNetworkDestroy()
        {
            foreach (NetworkBehaviour comp in Behaviours)
            {
                Safely(comp.OnNetworkDestroy, "OnNetworkDestroy");
            }
            _isServer = false;
        }

        private void Safely(Action callback, string name)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogError(name + " threw an exception on " + gameObject.name + ": " + e);
            }
        }

        #endregion

        #region Observers (server side)

        internal void AddObserver(NetworkConnection conn)
        {
            if (_observers == null)
            {
                return;
            }
            if (_observers.Contains(conn))
            {
                return;
            }
            _observers.Add(conn);
            conn.AddToVisList(this);
        }

        internal void RemoveObserverInternal(NetworkConnection conn) => _observers?.Remove(conn);

        internal void ClearObservers()
        {
            if (_observers == null)
            {
                return;
            }
            foreach (NetworkConnection conn in _observers)
            {
                conn.RemoveFromVisList(this);
            }
            _observers.Clear();
        }

        // Every ready connection observes a spawned object.
        internal void RebuildObservers(bool initialize)
        {
            // UNET first lets the NetworkBehaviours choose observers through OnRebuildObservers,
            // and a rebuild can also drop observers. This stub skips those callbacks and never
            // removes anyone on a rebuild, and a call with initialize false does nothing.
            if (_observers == null || !initialize)
            {
                return;
            }
            foreach (NetworkConnection conn in NetworkServer.connections)
            {
                if (conn != null && conn.isReady)
                {
                    AddObserver(conn);
                }
            }
        }

        #endregion

        #region State serialization

        // The full state of every NetworkBehaviour, as sent with the spawn.
        internal void UNetSerializeAllVars(NetworkWriter writer)
        {
            foreach (NetworkBehaviour comp in Behaviours)
            {
                comp.OnSerialize(writer, true);
                comp.SerializeUnweaved(writer, true);
            }
        }

        internal void OnUpdateVars(NetworkReader reader, bool initialState)
        {
            foreach (NetworkBehaviour comp in Behaviours)
            {
                comp.OnDeserialize(reader, initialState);
                comp.DeserializeUnweaved(reader, initialState);
            }
        }

        // Server, once a frame: sends the changed SyncVars of the behaviours to the ready observers.
        internal void UNetUpdate()
        {
            NetworkBehaviour[] behaviours = Behaviours;
            if (!behaviours.Any(b => b.syncVarDirtyBitsInternal != 0 || b.UnweavedChanged()))
            {
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.UpdateVars);
            writer.Write(_netId);
            bool wroteData = false;
            foreach (NetworkBehaviour comp in behaviours)
            {
                wroteData |= comp.OnSerialize(writer, false);
                wroteData |= comp.SerializeUnweaved(writer, false);
                comp.ClearAllDirtyBits();
            }
            if (!wroteData)
            {
                return;
            }
            writer.FinishMessage();
            // UNET sends each behaviour's changed state on the channel from its GetNetworkChannel,
            // while this stub sends every behaviour's state together on DefaultReliable.
            NetworkServer.SendWriterToReady(gameObject, writer, Channels.DefaultReliable);
        }

        #endregion

        #region Commands, RPCs, SyncLists

        internal void HandleCommand(int cmdHash, NetworkReader reader)
        {
            if (!Behaviours.Any(comp => comp.InvokeHandler(NetworkBehaviour.InvokeKind.Command, cmdHash, reader)))
            {
                Debug.LogError("Found no receiver for incoming Command [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + _netId + "].");
            }
        }

        internal void HandleRPC(int cmdHash, NetworkReader reader)
        {
            if (!Behaviours.Any(comp => comp.InvokeHandler(NetworkBehaviour.InvokeKind.ClientRpc, cmdHash, reader)))
            {
                Debug.LogError("Found no receiver for incoming RPC [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + _netId + "].");
            }
        }

        internal void HandleSyncList(int cmdHash, NetworkReader reader)
        {
            if (!Behaviours.Any(comp => comp.InvokeSyncList(cmdHash, reader)))
            {
                Debug.LogError("Found no receiver for incoming SyncList [" + cmdHash + "] on " + gameObject + " [netId=" + _netId + "].");
            }
        }

        #endregion

        public override string ToString() => "NetworkIdentity " + (this != null ? gameObject.name : "(destroyed)") + " netId:" + _netId;
    }
}

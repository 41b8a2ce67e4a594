// Stand-in for UNET's NetworkConnection (one end of a client-server link), PlayerController and the local-connection
// classes. The two ends of a link live in this process: what one end sends is queued, as bytes, for the other end and
// delivered by LocalTransport on the next frame, where it is split into messages and handed to the registered handlers.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkConnection : IDisposable
    {
        private Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly List<PlayerController> _playerControllers = new List<PlayerController>();
        private readonly HashSet<NetworkIdentity> _visList = new HashSet<NetworkIdentity>();
        private readonly HashSet<NetworkInstanceId> _clientOwnedObjects = new HashSet<NetworkInstanceId>();
        private ConnectionConfig _config = ConnectionConfig.CreateDefault();

        // The other end of the link, and whether this end belongs to a NetworkClient.
        internal NetworkConnection Peer;
        internal bool IsClientSide;

        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        public float lastMessageTime;
        public bool logNetworkMessages;

        public NetworkError lastError { get; internal set; }

        public List<PlayerController> playerControllers => _playerControllers;

        public HashSet<NetworkInstanceId> clientOwnedObjects => _clientOwnedObjects;

        public bool isConnected => hostId != -1;

        public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
        {
            address = networkAddress;
            hostId = networkHostId;
            connectionId = networkConnectionId;
            _config = hostTopology != null ? hostTopology.DefaultConfig : ConnectionConfig.CreateDefault();
        }

        public void Dispose()
        {
            RemoveObservers();
        }

        // Closes the link; the other end is told (MsgType.Disconnect) on the next frame.
        public void Disconnect()
        {
            address = string.Empty;
            isReady = false;
            ClientScene.HandleClientDisconnect(this);
            if (hostId == -1)
            {
                return;
            }
            hostId = -1;
            RemoveObservers();
            LocalTransport.Disconnect(this);
        }

        internal void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers) => _handlers = handlers;

        #region Handlers

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => _handlers[msgType] = handler;

        public void UnregisterHandler(short msgType) => _handlers.Remove(msgType);

        public bool InvokeHandlerNoData(short msgType) => InvokeHandler(msgType, null, 0);

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId) =>
            InvokeHandler(new NetworkMessage { msgType = msgType, reader = reader, conn = this, channelId = channelId });

        public bool InvokeHandler(NetworkMessage netMsg)
        {
            if (!_handlers.TryGetValue(netMsg.msgType, out NetworkMessageDelegate handler) || handler == null)
            {
                return false;
            }
            handler(netMsg);
            return true;
        }

        // Hands an ErrorMessage with the given code to the MsgType.Error handler.
        internal void InvokeError(NetworkError error)
        {
            lastError = error;
            NetworkWriter writer = new NetworkWriter();
            new ErrorMessage { errorCode = (int)error }.Serialize(writer);
            InvokeHandler(MsgType.Error, new NetworkReader(writer.ToArray()) { ClientSide = IsClientSide }, 0);
        }

        #endregion

        #region Players

        internal void SetPlayerController(PlayerController player)
        {
            while (player.playerControllerId >= _playerControllers.Count)
            {
                _playerControllers.Add(new PlayerController());
            }
            _playerControllers[player.playerControllerId] = player;
        }

        internal void RemovePlayerController(short playerControllerId)
        {
            if (playerControllerId >= 0 && playerControllerId < _playerControllers.Count)
            {
                _playerControllers[playerControllerId] = new PlayerController();
            }
        }

        internal bool GetPlayerController(short playerControllerId, out PlayerController playerController)
        {
            playerController = null;
            if (playerControllerId < 0 || playerControllerId >= _playerControllers.Count)
            {
                return false;
            }
            PlayerController pc = _playerControllers[playerControllerId];
            if (!pc.IsValid || pc.gameObject == null)
            {
                return false;
            }
            playerController = pc;
            return true;
        }

        internal void AddOwnedObject(NetworkIdentity obj) => _clientOwnedObjects.Add(obj.netId);

        internal void RemoveOwnedObject(NetworkIdentity obj) => _clientOwnedObjects.Remove(obj.netId);

        #endregion

        #region Observed objects (server side)

        internal void AddToVisList(NetworkIdentity uv)
        {
            _visList.Add(uv);
            NetworkServer.ShowForConnection(uv, this);
        }

        internal void RemoveFromVisList(NetworkIdentity uv) => _visList.Remove(uv);

        internal void RemoveObservers()
        {
            foreach (NetworkIdentity uv in new List<NetworkIdentity>(_visList))
            {
                if (uv != null)
                {
                    uv.RemoveObserverInternal(this);
                }
            }
            _visList.Clear();
        }

        #endregion

        #region Sending

        public virtual bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultReliable);

        public virtual bool SendUnreliable(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultUnreliable);

        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendWriter(writer, channelId);
        }

        public virtual bool SendWriter(NetworkWriter writer, int channelId) => SendBytes(writer.AsArray(), writer.Length, channelId);

        public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
        {
            if (numBytes <= 0)
            {
                Debug.LogError("NetworkConnection:SendBytes cannot send zero bytes");
                return false;
            }
            if (channelId < 0 || channelId >= _config.ChannelCount)
            {
                Debug.LogError("NetworkConnection:SendBytes: invalid channelId " + channelId);
                return false;
            }
            int max = _config.MaxMessageSize(channelId);
            if (numBytes > max)
            {
                Debug.LogError("Failed to send big message of " + numBytes + " bytes. The maximum is " + max + " bytes on channel:" + channelId
                               + " (" + _config.GetChannel((byte)channelId) + "; a larger PacketSize or a fragmented channel carries more)");
                return false;
            }
            if (!isConnected || Peer == null)
            {
                lastError = NetworkError.WrongConnection;
                if (LogFilter.logError)
                {
                    Debug.LogError("NetworkConnection:SendBytes cannot send: not connected [connectionId=" + connectionId + "]");
                }
                return false;
            }
            // UNET buffers sends per channel and flushes them to the transport, while this stub
            // copies each call on its own and hands it straight to LocalTransport for the peer.
            byte[] packet = new byte[numBytes];
            Buffer.BlockCopy(bytes, 0, packet, 0, numBytes);
            LocalTransport.Deliver(Peer, packet, channelId);
            return true;
        }

        #endregion

        #region Receiving

        // Splits a packet into its messages ([UInt16 size][Int16 msgType][payload]) and invokes their handlers.
        public virtual void TransportReceive(byte[] bytes, int numBytes, int channelId)
        {
            NetworkReader reader = new NetworkReader(bytes);
            while (reader.Position < numBytes)
            {
                ushort size = reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                int start = (int)reader.Position;
                reader.ReadBytes(size);
                NetworkReader msgReader = new NetworkReader(bytes, start, size, IsClientSide);
                if (logNetworkMessages)
                {
                    Debug.Log("ConnectionRecv con:" + connectionId + " bytes:" + size + " msgId:" + msgType);
                }
                if (!_handlers.TryGetValue(msgType, out NetworkMessageDelegate handler) || handler == null)
                {
                    if (LogFilter.logError)
                    {
                        Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                    }
                    break;
                }
                lastMessageTime = Time.time;
                handler(new NetworkMessage { msgType = msgType, reader = msgReader, conn = this, channelId = channelId });
            }
        }

        #endregion

        public override string ToString() =>
            string.Format("hostId: {0} connectionId: {1} isReady: {2} channel count: {3}", hostId, connectionId, isReady, _config.ChannelCount);
    }

    // The client end of a host's own local client (a host is not made in this process; src tests for the type).
    public class ULocalConnectionToServer : NetworkConnection
    {
    }

    public class PlayerController
    {
        public const int MaxPlayersPerClient = 32;

        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController()
        {
        }

        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid => playerControllerId != -1;

        public override string ToString() =>
            string.Format("ID={0} NetworkIdentity NetID={1} Player={2}", playerControllerId, unetView != null ? unetView.netId.ToString() : "null",
                gameObject != null ? gameObject.name : "null");
    }
}

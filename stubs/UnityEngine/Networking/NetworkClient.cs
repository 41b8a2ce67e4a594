// Stand-in for UNET's NetworkClient: the client side of a link to a NetworkServer. Connect(address, port) reaches the
// NetworkServer of this process when it listens there (MsgType.Connect on both sides a frame later); with nothing
// listening the attempt times out (MsgType.Disconnect after the connect timeout), and a host name that is not this
// machine fails to resolve (MsgType.Error, DNSFailure).
using System.Collections.Generic;
using System.Net;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        private enum ConnectState
        {
            None,
            Connecting,
            Connected,
            Disconnected,
            Failed
        }

        private static readonly List<NetworkClient> s_clients = new List<NetworkClient>();
        private static bool s_isActive;

        private readonly Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();
        private HostTopology _hostTopology;
        private NetworkConnection _connection;
        private ConnectState _state = ConnectState.None;
        private string _serverIp = string.Empty;
        private int _serverPort;
        private int _hostId = -1;

        public NetworkClient()
        {
            s_clients.Add(this);
        }

        public static bool active => s_isActive;

        public NetworkConnection connection => _connection;

        public bool isConnected => _state == ConnectState.Connected;

        public string serverIp => _serverIp;

        public int serverPort => _serverPort;

        public HostTopology hostTopology => _hostTopology;

        public int numChannels => Topology.DefaultConfig.ChannelCount;

        public Dictionary<short, NetworkMessageDelegate> handlers => _handlers;

        private HostTopology Topology => _hostTopology ?? (_hostTopology = new HostTopology(ConnectionConfig.CreateDefault(), 8));

        public bool Configure(ConnectionConfig config, int maxConnections) => Configure(new HostTopology(config, maxConnections));

        public bool Configure(HostTopology topology)
        {
            _hostTopology = topology;
            return true;
        }

        #region Handlers

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => _handlers[msgType] = handler;

        public void UnregisterHandler(short msgType) => _handlers.Remove(msgType);

        #endregion

        #region Connecting

        public void Connect(string serverIp, int serverPort)
        {
            s_isActive = true;
            ClientScene.RegisterSystemHandlers(_handlers);
            _serverIp = serverIp == "localhost" ? "127.0.0.1" : serverIp;
            _serverPort = serverPort;
            _hostId = LocalHosts.Next();
            _connection = new NetworkConnection { IsClientSide = true };
            _connection.SetHandlers(_handlers);
            _connection.Initialize(_serverIp, _hostId, 1, Topology);
            _state = ConnectState.Connecting;

            NetworkConnection attempt = _connection;
            // UNET resolves any host name through DNS; Resolve here accepts only an IP literal or
            // this machine's name, so any other host ends in DNSFailure even where DNS would
            // resolve it.
            IPAddress address = Resolve(_serverIp);
            if (address == null)
            {
                _state = ConnectState.Failed;
                LocalTransport.Post(() =>
                {
                    if (_connection == attempt && _state == ConnectState.Failed)
                    {
                        _state = ConnectState.Disconnected;
                        attempt.hostId = -1;
                        attempt.InvokeError(NetworkError.DNSFailure);
                    }
                });
                return;
            }
            // UNET opens a transport host and connects over the network, while this stub only
            // looks for a NetworkServer listening in this same process.
            if (NetworkServer.Accept(attempt, address, serverPort) != null)
            {
                LocalTransport.Post(() =>
                {
                    if (_connection == attempt && _state == ConnectState.Connecting && attempt.isConnected)
                    {
                        _state = ConnectState.Connected;
                        attempt.lastMessageTime = Time.time;
                        attempt.InvokeHandlerNoData(MsgType.Connect);
                    }
                });
                return;
            }
            ConnectionConfig config = Topology.DefaultConfig;
            float timeout = config.ConnectTimeout * (float)config.MaxConnectionAttempt / 1000f;
            LocalTransport.PostAfter(timeout, () =>
            {
                if (_connection == attempt && _state == ConnectState.Connecting)
                {
                    _state = ConnectState.Disconnected;
                    attempt.hostId = -1;
                    attempt.lastError = NetworkError.Timeout;
                    ClientScene.HandleClientDisconnect(attempt);
                    attempt.InvokeHandlerNoData(MsgType.Disconnect);
                }
            });
        }

        // Only this machine is reachable from here: an IP literal, localhost, or this machine's name.
        private static IPAddress Resolve(string host)
        {
            if (IPAddress.TryParse(host, out IPAddress address))
            {
                return address;
            }
            if (string.Equals(host, Dns.GetHostName(), System.StringComparison.OrdinalIgnoreCase))
            {
                return IPAddress.Loopback;
            }
            return null;
        }

        // The server closed the link.
        internal static void OnDisconnectedByServer(NetworkConnection conn)
        {
            NetworkClient client = s_clients.Find(c => c._connection == conn);
            if (client != null)
            {
                client._state = ConnectState.Disconnected;
            }
            conn.hostId = -1;
            ClientScene.HandleClientDisconnect(conn);
            conn.InvokeHandlerNoData(MsgType.Disconnect);
        }

        public void Disconnect()
        {
            _state = ConnectState.Disconnected;
            ClientScene.HandleClientDisconnect(_connection);
            if (_connection != null)
            {
                _connection.Disconnect();
                _connection.Dispose();
                _connection = null;
                _hostId = -1;
            }
        }

        public void Shutdown()
        {
            if (_connection != null && _connection.isConnected)
            {
                Disconnect();
            }
            _state = ConnectState.None;
            _serverIp = string.Empty;
            _hostId = -1;
            s_clients.Remove(this);
            if (s_clients.Count == 0)
            {
                s_isActive = false;
            }
        }

        #endregion

        #region Sending

        public bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultReliable);

        public bool SendUnreliable(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultUnreliable);

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (!CanSend())
            {
                return false;
            }
            return _connection.SendByChannel(msgType, msg, channelId);
        }

        public bool SendWriter(NetworkWriter writer, int channelId) => CanSend() && _connection.SendWriter(writer, channelId);

        public bool SendBytes(byte[] data, int numBytes, int channelId) => CanSend() && _connection.SendBytes(data, numBytes, channelId);

        private bool CanSend()
        {
            if (_connection == null)
            {
                Debug.LogError("NetworkClient Send with no connection");
                return false;
            }
            if (_state != ConnectState.Connected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return false;
            }
            return true;
        }

        // The round trip in milliseconds: a message reaches the other side on the next frame and the answer a frame later.
        public int GetRTT()
        {
            if (_state != ConnectState.Connected)
            {
                return 0;
            }
            // UNET returns the round-trip time that the transport measures, while this stub
            // derives it from the frame time alone.
            return Mathf.Max(1, Mathf.RoundToInt(2f * PlayerLoop.DeltaTime * 1000f));
        }

        #endregion
    }
}

/*
 * Keeps the client connected to a game server session and routes server messages to the services
 * that need them. GoOnline creates a session REST client and calls JoinSession. JoinSession asks
 * that API on a worker thread for a server address, port and session ID, then ConnectToServer
 * builds a NetworkClient whose channels come from ServerConnectionSettings and connects once
 * networked prefabs are registered. The server's ConnectionInfo message supplies the connection
 * ID, which triggers a SessionInfo request. The SessionInfo reply arrives through Fragmented
 * messages; it sets SessionActive, hands the session data to the ServiceManager and starts the
 * keep-alive and latency loops. Failed sends, Disconnect/NotReady/Error messages and resume checks
 * all recover by calling JoinSession again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Newtonsoft.Json;

using DraroZo.Avatar;
using DraroZo.Server;
using DraroZo.Services.Utils;

namespace DraroZo.Services.Client.Internal
{
    public class ServerProxyService : BaseService, IInternalService, IRequireAppStateUpdate, IRequireService<DraroZo.Services.Shared.BaseGameConfigurationService>, IRequireService<IAnalyticsService>
    {
        public event SessionEventHandler SessionStatusChanged;

        /// <summary>
        /// Null whenever no NetworkClient exists, for example after DisconnectFromServer.
        /// </summary>
        public NetworkConnection ClientConnection { get { return _client != null ? _client.connection : null;} }
        public Guid ConnectionId { get { return _connectionId; } }

        public bool SessionActive
        {
            get { return _sessionActive; }
            // Every assignment raises SessionStatusChanged, even when the value does not change.
            // Writing _sessionActive directly, as GoOnline does, raises no event.
            private set
            {
                _sessionActive = value;

                if (SessionStatusChanged != null)
                {
                    SessionStatusChanged(value);
                }
            }
        }

        /// <summary>
        /// Loaded from Resources in the constructor; if it is null, ConnectToServer refuses to
        /// build a client.
        /// </summary>
        private readonly ServerConnectionSettings _connectionSettings;
        private DraroZo.Services.Shared.BaseGameConfigurationService _config;
        private IAnalyticsService _analytics;
        private NetworkClient _client;
        private Guid _connectionId;
        private bool _sessionActive;

        private readonly ServiceManager _serviceManager;
        /// <summary>
        /// Built in Initialize by mapping each message code to every service that lists it. One
        /// service may sit under several codes, and one code may have several services that all
        /// receive the same message.
        /// </summary>
        private readonly Dictionary<AvatarMessageCode, List<IRequireServerAccess>> _serverAccessorLookup;
        /// <summary>
        /// Filled in ConnectToServer from the channel IDs that AddChannel returns. SendMessage
        /// drops any message whose QoS type has no entry. The table is not cleared on disconnect;
        /// the next connect overwrites its entries.
        /// </summary>
        private readonly Dictionary<QosType, int> _channelIdLookup = new Dictionary<QosType, int>();

        private DraroZo.Services.Rest.API.Api.SessionApi _sessionApi;

        /// <summary>
        /// Empty until JoinSession is given a type; GoOnline and every reconnect reuse the last
        /// type.
        /// </summary>
        private string _currentSessionType;
        /// <summary>
        /// These three start from the command-line arguments and are replaced by the values in each
        /// valid session response.
        /// </summary>
        private string _serverAddress;
        private int _serverPort;
        private string _sessionId;

        /// <summary>
        /// Codes this service handles itself; they are registered on every client alongside the
        /// accessor codes.
        /// </summary>
        private readonly List<AvatarMessageCode> _messageCodes = new List<AvatarMessageCode>()
        {
            AvatarMessageCode.ConnectionInfo,
            AvatarMessageCode.SessionInfo,
            AvatarMessageCode.Disconnect,
            AvatarMessageCode.Fragmented,
            AvatarMessageCode.NotReady,
            AvatarMessageCode.Error
        };

        /// <summary>
        /// Collects bytes per inner message code until a fragment marked Complete arrives.
        /// DisconnectFromServer empties it, so a partial message cannot carry over to a new
        /// connection.
        /// </summary>
        private readonly Dictionary<AvatarMessageCode, List<byte>> _receivedFragments = new Dictionary<AvatarMessageCode, List<byte>>();

        /// <summary>
        /// Set by RegisterPrefabsRoutine; ConnectClient waits on it before connecting.
        /// </summary>
        private bool _prefabsRegistered;
        /// <summary>
        /// DateTime.MinValue means the app has never been paused; OnApplicationPaused stamps it on
        /// each pause.
        /// </summary>
        private DateTime _appPausedTimeStamp;

        public ServerProxyService(ServiceManager serviceManager, Utils.CliArgs args)
        {
            _serviceManager = serviceManager;
            _serverAccessorLookup = new Dictionary<AvatarMessageCode, List<IRequireServerAccess>>();
            _serverAddress = args.ServerAddress;
            _serverPort = args.ServerPort;
            _sessionId = args.Session;
            _currentSessionType = string.Empty;
            _appPausedTimeStamp = DateTime.MinValue;

            _connectionSettings = UnityEngine.Resources.Load<ServerConnectionSettings>("ServerConnectionSettings");

            // Prefab registration starts at construction so that it is usually done before the
            // first connection attempt.
            ThreadDispatcher.ExecuteCoroutineOnMainThread(RegisterPrefabsRoutine());
        }

        public override Type GetIType()
        {
            return typeof (ServerProxyService);
        }

        public override void Initialize()
        {
            LogFilter.currentLogLevel = LogFilter.Warn;
            // Lets the player keep running, and so keep networking, while the app is not focused.
            Application.runInBackground = true;

            // Setup Server Lookup
            foreach (IRequireServerAccess requester in _serviceManager.ServerAccessorList)
            {
                foreach (AvatarMessageCode messageCode in requester.MessageCodes)
                {
                    // The list for a code is created the first time any service names that code.
                    if (!_serverAccessorLookup.ContainsKey(messageCode))
                    {
                        _serverAccessorLookup.Add(messageCode, new List<IRequireServerAccess>());
                    }

                    _serverAccessorLookup[messageCode].Add(requester);
                }
            }
        }

        public override void GoOnline()
        {
            // Only ONLINE returns early; a call while GOING_ONLINE sends another session request.
            if (_status == ServiceStatus.ONLINE)
            {
                return;
            }

            Debug.Log("ServerProxyService -- Go Online");

            // Assigned to the field rather than the property, so no SessionStatusChanged event
            // fires here.
            _sessionActive = false;

            
            _sessionApi = new DraroZo.Services.Rest.API.Api.SessionApi(GameConfig.SessionApiEndpoint);
            Debug.LogFormat("ServerProxyService -- Created new Session API with endpoint {0}", GameConfig.SessionApiEndpoint);

            // GOING_ONLINE is later changed to ONLINE by JoinSession's callback, but only once a
            // complete session response comes back.
            ChangeStatus(ServiceStatus.GOING_ONLINE);
            JoinSession(_currentSessionType);
        }

        public override void GoOffline()
        {
            if (_status == ServiceStatus.OFFLINE)
            {
                return;
            }

            // Clearing the session first makes the keep-alive and latency loops end on their next
            // check, before the client is torn down.
            SessionActive = false;
            _sessionApi = null;
            DisconnectFromServer();

            ChangeStatus(ServiceStatus.OFFLINE);
        }

        public void LinkService(DraroZo.Services.Shared.BaseGameConfigurationService config)
        {
            _config = config;
        }

        public void LinkService(IAnalyticsService analytics)
        {
            _analytics = analytics;
        }


        /// <summary>
        /// On pause only the time is stored. On resume the checks run in order: RTT, a latency
        /// ping, the connection flag, the client flag, hostId and then pause length. The first
        /// check that fails calls JoinSession and returns.
        /// </summary>
        public void OnApplicationPaused(bool isPaused)
        {
            if (_client == null)
            {
                Debug.LogWarning("client is null");
                return;
            }
            Debug.LogFormat("hostId: {0}, rtt: {1}, channels: {2}, server: {3}",
                            _client.connection.hostId,
                            _client.GetRTT(),
                            _client.numChannels,
                            _client.serverIp);

            if (isPaused == false)
            {
                // An RTT of zero or below is taken to mean nothing has round-tripped since the
                // pause, so the session is rejoined.
                int rtt = _client.GetRTT();

                // if we have no RTT sent since pausing/being inactive, then rejoin the session.
                if (rtt <= 0)
                {
                    Debug.LogWarningFormat("RTT was {0}, so we are probably lost. Reconnecting..", rtt);
                    JoinSession(_currentSessionType);
                    return;
                }

                // send a "latency check" message to the server, to check for connection/latency
                if (_client.Send(
                    (short)AvatarMessageCode.LatencyCheck,
                    new StringMessage { value = DateTime.UtcNow.ToString("o") }) == false)
                {
                    Debug.LogError("Unable to send PING on resume. Rejoining session.");
                    JoinSession(_currentSessionType);
                    return;
                }

                // The ping send has already succeeded at this point; the connection-level and
                // client-level flags are still checked separately.
                if (_client.connection.isConnected == false)
                {
                    Debug.LogError("Connection is not connected");
                    JoinSession(_currentSessionType);
                    return;
                }


                if (_client.isConnected == false)
                {
                    Debug.LogError("Client is not connected");
                    JoinSession(_currentSessionType);
                    return;
                }

                if (_client.connection.hostId == -1)
                {
                    Debug.LogError("hostId is -1");
                    JoinSession(_currentSessionType);
                    return;
                }


                // if we've been paused for an elask time larger than our risk factor, just reconnect.
                if (_appPausedTimeStamp != DateTime.MinValue)
                {
                    // Example: a pause of 90 seconds gives 90 ≥ 60, so the session is rejoined; a
                    // 30-second pause keeps the existing connection.
                    double pauseTime = DateTime.UtcNow.Subtract(_appPausedTimeStamp).TotalSeconds;
                    if (pauseTime >= 60)
                    {
                        Debug.LogFormat("App was in background for {0:0} seconds, reconnecting", pauseTime);
                        JoinSession(_currentSessionType);
                        return;
                    }
                }
            }
            else
            {
                _appPausedTimeStamp = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Quitting runs the full GoOffline teardown, including disconnecting and shutting down the
        /// client.
        /// </summary>
        public void OnApplicationQuit()
        {
            // kill connection on quit
            GoOffline();
        }

        /// <summary>
        /// SessionActive is cleared at once, which raises the event and stops the running loops.
        /// The session request then runs through the thread dispatcher, and the second action
        /// checks the response. Any missing server, port or session field logs an error and
        /// returns, leaving the service in its current status with no new connection.
        /// </summary>
        public void JoinSession(string sessionType)
        {
            SessionActive = false;
            _currentSessionType = sessionType;

            // Shared by both actions: the threaded action writes it and the follow-up action reads
            // it.
            DraroZo.Services.Rest.API.Model.GameSession sessionResponse = null;

            Debug.LogFormat("ServerProxyService -- Joining Session, type {0}", sessionType);

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                DraroZo.Services.Rest.API.Model.GameSessionRequest req = new DraroZo.Services.Rest.API.Model.GameSessionRequest(_currentSessionType, GameConfig.Version);
                // Sends the stored session type and GameConfig.Version; the reply carries the
                // server address, port and session ID.
                sessionResponse = _sessionApi.SessionPost(req);
            },
                                                   () =>
                                                   {
                                                       if (sessionResponse == null)
                                                       {
                                                           Debug.LogError("ServerProxyService -- Received null response for Session Request");
                                                           return;
                                                       }

                                                       if (string.IsNullOrEmpty(sessionResponse.Server))
                                                       {
                                                           Debug.LogError("ServerProxyService -- Did not receive a server address in Session Response");
                                                           return;
                                                       }

                                                       if (sessionResponse.Port.HasValue == false)
                                                       {
                                                           Debug.LogError("ServerProxyService -- Did not receive a server port in Session Response");
                                                           return;
                                                       }
                                                       if (string.IsNullOrEmpty(sessionResponse.Session))
                                                       {
                                                           Debug.LogError("ServerProxyService -- Did not receive session info in Session Response");
                                                           return;
                                                       }

                                                       _serverAddress = sessionResponse.Server;
                                                       _serverPort = sessionResponse.Port.Value;
                                                       _sessionId = sessionResponse.Session;

                                                       Debug.LogFormat("Received following information for Session Type {0}: Address {1}:{2}, Session ID {3}", _currentSessionType, _serverAddress, _serverPort, _sessionId);

                                                       // Only the first join after GoOnline changes the
                                                       // status; a rejoin while already ONLINE leaves it as
                                                       // it is.
                                                       if (_status == ServiceStatus.GOING_ONLINE)
                                                       {
                                                           ChangeStatus(ServiceStatus.ONLINE);
                                                       }

                                                       ConnectToServer();
                                                   });
            
        }


        public void SendMessage(AvatarMessageCode messageCode, BaseAvatarRequestMessage msg)
        {
            // Messages without an explicit channel type use ReliableSequenced, which must have a
            // channel ID in _channelIdLookup.
            SendMessage(QosType.ReliableSequenced, messageCode, msg);
        }

        public void SendMessage(QosType channelType, AvatarMessageCode messageCode, BaseAvatarRequestMessage msg)
        {
            // Sending needs the ONLINE status, a client and a channel ID for the QoS type; if any
            // is missing, the message is logged and dropped.
            if (_status != ServiceStatus.ONLINE)
            {
                Debug.LogError("ServerProxyService -- Attempted to Send Message while the Service is not Online");
                return;
            }
            if (_client == null)
            {
                Debug.LogError("ServerProxyService -- Unable to Send Message, Client is null even though we're Online");
                return;
            }
            
            int channelId;
            if (!_channelIdLookup.TryGetValue(channelType, out channelId))
            {

                Debug.LogErrorFormat("ServerProxyService -- Attempted to Send to Client on Channel {0}, but no Channel ID was found", channelType);
                return;
            }

            // Each outgoing message is stamped with the connection ID taken from the last
            // ConnectionInfo message.
            msg.SetConnectionId(_connectionId.ToString());
            if (!_client.SendByChannel((short)messageCode, msg, channelId))
            {
                Debug.LogError("UNABLE TO SEND MESSAGE");
            }
        }

        private void ConnectToServer()
        {
            if (_connectionSettings == null)
            {
                Debug.LogError("ServerProxyService -- Failed to Connect to Server, no Connection Settings available");
                return;
            }

            // Any existing client is torn down first, so at most one client and one set of
            // handlers exists.
            if (_client != null)
            {
                DisconnectFromServer();
            }

            _client = new NetworkClient();

            // Setup our Channels
            ConnectionConfig config = new ConnectionConfig(_connectionSettings.Settings);
            foreach (var channelType in _connectionSettings.ChannelTypes)
            {
                // AddChannel returns the new channel's ID. If the settings list the same QoS type
                // twice, the later ID replaces the earlier one.
                _channelIdLookup[channelType] = config.AddChannel(channelType);
            }

            HostTopology topology = new HostTopology(config, _connectionSettings.MaxDefaultConnections);
            _client.Configure(topology);

            // Register our Client Side Message Handlers
            foreach (AvatarMessageCode messageCode in _serverAccessorLookup.Keys)
            {
                // Every code, whether for accessors or for this service, goes to the same
                // HandleMessage, which sorts them out.
                _client.RegisterHandler((short)messageCode, HandleMessage);
            }

            foreach (AvatarMessageCode messageCode in _messageCodes)
            {
                _client.RegisterHandler((short)messageCode, HandleMessage);
            }

            // Connecting is left to a coroutine so that it can wait for prefab registration
            // without blocking this call.
            ThreadDispatcher.ExecuteCoroutineOnMainThread(ConnectClient());
        }

        IEnumerator ConnectClient()
        {
            // Connecting before prefabs are registered could leave spawn messages for unregistered
            // prefabs, so the connection waits.
            yield return new WaitUntil(() => _prefabsRegistered);

            // Uses the address and port from the latest session response, or from the command-line
            // arguments if no response has arrived yet.
            _client.Connect(_serverAddress, _serverPort);
        }

        private void DisconnectFromServer()
        {
            if (_client != null)
            {
                // Handlers are removed for the same two code sets that ConnectToServer registered.
                foreach (AvatarMessageCode messageCode in _serverAccessorLookup.Keys)
                {
                    _client.UnregisterHandler((short)messageCode);
                }

                foreach (AvatarMessageCode messageType in _messageCodes)
                {
                    _client.UnregisterHandler((short)messageType);
                }

                _client.Disconnect();
                _client.Shutdown();
                _client = null;
                // Partial fragments are dropped together with the client they came from.
                _receivedFragments.Clear();
            }
        }

        /// <summary>
        /// Checks run in this order: fragments first, then reconnect codes, then accessor services,
        /// then this service's own codes. Disconnect, NotReady and Error therefore trigger a rejoin
        /// and are never passed on to accessors, even if an accessor registered for them.
        /// </summary>
        private void HandleMessage(NetworkMessage msg)
        {
            AvatarMessageCode messageCode = (AvatarMessageCode)msg.msgType;
            
            bool handled = false;

            if (messageCode == AvatarMessageCode.Fragmented)
            {
                ProcessMessageFragment(msg);
                return;
            }

            // logout & rejoin on error, for networking issues or some other runtime bug. 
            if (messageCode == AvatarMessageCode.Disconnect || messageCode == AvatarMessageCode.NotReady || messageCode == AvatarMessageCode.Error)
            {
                Debug.LogWarningFormat("RECONNECTING due to message code: {0}", messageCode);
                JoinSession(_currentSessionType);
                return;
            }

            if (_serverAccessorLookup.ContainsKey(messageCode))
            {
                foreach (IRequireServerAccess serverAccessor in _serverAccessorLookup[messageCode])
                {
                    serverAccessor.HandleMessage(messageCode, msg);
                }

                handled = true;
            }

            // Of this service's own codes, only ConnectionInfo is handled here. SessionInfo is
            // handled only when it arrives in fragments, so a direct SessionInfo message reaches
            // the default branch and logs an error.
            if (_messageCodes.Contains(messageCode))
            {
                handled = true;

                switch (messageCode)
                {
                    case AvatarMessageCode.ConnectionInfo:
                        OnConnectionInfoResponse(msg);
                        break;

                    default:
                        Debug.LogErrorFormat("ServerProxyService -- Received HandleMessage call for Message Code {0} which has not been setup",
                                             messageCode);
                        break;
                }
            }

            if (!handled)
            {
                Debug.LogErrorFormat("ServerProxyService -- No Message Handlers found for Message Code {0}", msg.msgType);
            }
        }

        /// <summary>
        /// Each fragment carries an inner message code, a data chunk and a Complete flag. Chunks
        /// are appended in arrival order under their code. Example: chunks of 1000, 1000 and 300
        /// bytes, with the last marked Complete, give one 2300-byte buffer that is decoded and
        /// dispatched once.
        /// </summary>
        private void ProcessMessageFragment(NetworkMessage msg)
        {
            FragmentedResponseMessage fragmentedResponse = msg.ReadMessage<FragmentedResponseMessage>();
            if (fragmentedResponse != null)
            {
                if (!_receivedFragments.ContainsKey(fragmentedResponse.MessageCode))
                {
                    _receivedFragments.Add(fragmentedResponse.MessageCode, new List<byte>());
                }

                Debug.LogFormat("ServerProxyService -- Received Fragment of {0} bytes (Message Code {1}", fragmentedResponse.Data.Length, fragmentedResponse.MessageCode);

                _receivedFragments[fragmentedResponse.MessageCode].AddRange(fragmentedResponse.Data);

                if (fragmentedResponse.Complete)
                {
                    Debug.Log("ServerProxyService -- Received final fragment");

                    // Decoding the joined buffer, not each chunk, keeps multi-byte UTF-8
                    // characters that were split across fragments intact.
                    string complete = Encoding.UTF8.GetString(_receivedFragments[fragmentedResponse.MessageCode].ToArray());

                    Debug.LogFormat("ServerProxyService -- Deserialized data\n{0}", complete);

                    if (_serverAccessorLookup.ContainsKey(fragmentedResponse.MessageCode))
                    {
                        foreach (IRequireServerAccess serverAccessor in _serverAccessorLookup[fragmentedResponse.MessageCode])
                        {
                            // Accessors receive the reassembled text as a string, not the
                            // NetworkMessage.
                            serverAccessor.HandleMessage(fragmentedResponse.MessageCode, complete);
                        }
                    }

                    if (_messageCodes.Contains(fragmentedResponse.MessageCode))
                    {
                        switch (fragmentedResponse.MessageCode)
                        {
                            case AvatarMessageCode.SessionInfo:
                                // The SessionInfo reply is JSON that Newtonsoft deserializes into
                                // the response message.
                                OnSessionInfoResponse(JsonConvert.DeserializeObject<SessionInfoResponseMessage>(complete));
                                break;

                            default:
                                Debug.LogErrorFormat("ServerProxyService -- Received HandleMessage call for Message Code {0} which has not been setup",
                                                    fragmentedResponse.MessageCode);
                                break;
                        }
                    }

                    // Removing the buffer means the next message with the same code starts empty.
                    _receivedFragments.Remove(fragmentedResponse.MessageCode);
                }
            }
            else
            {
                Debug.LogError("ServerProxyService -- Received an invalid Fragment");
            }

        }

        private void OnConnectionInfoResponse(NetworkMessage msg)
        {
            StringMessage idMessage = msg.ReadMessage<StringMessage>();

            if (idMessage != null)
            {
                Debug.LogFormat("ServerProxyService -- Received Connection Info, connection ID: {0}", idMessage.value);

                // The Guid constructor throws if the value is not a GUID string.
                _connectionId = new Guid(idMessage.value);

                // we have the connection information, attempt to join our Session
                SendMessage(AvatarMessageCode.SessionInfo,
                            new SessionInfoRequestMessage(_sessionId, _config.ConfigVersion, _analytics.AnalyticsSessionId)
                );
            }
        }

        /// <summary>
        /// A null response does nothing. An invalid session sets SessionActive false and
        /// disconnects. A valid one sets SessionActive true, passes the data on and starts both
        /// loops.
        /// </summary>
        private void OnSessionInfoResponse(SessionInfoResponseMessage resp)
        {
            if (resp != null)
            {
                Debug.LogFormat("ServerProxyService -- Got Session Info Response\nSession Valid: {0}\nScene Name: {1}\nConfig available: {2}",
                                resp.IsValid,
                                resp.SceneName,
                                resp.Config != null);

                SessionActive = resp.IsValid;
                if (!_sessionActive)
                {
                    DisconnectFromServer();

                    Debug.LogError("ServerProxyService -- Invalid Session");
                }
                else
                {
                    // We're connected
                    SessionInfo sessionInfo = new SessionInfo
                    {
                        IsValid = resp.IsValid,
                        SceneName = resp.SceneName,
                        Config = resp.Config,
                        TownData = resp.TownData,
                        InstanceOwnerProfile = resp.InstanceOwnerProfile,
                        InstanceType = (InstanceType)resp.InstanceType,
                        Permissions = (PermissionsType)resp.PlayerPermissions,
                        PlayerState = resp.PlayerState,
                        Profile = resp.Profile,
                    };

                    // The ServiceManager receives the session data before the keep-alive and
                    // latency loops start.
                    _serviceManager.HandleSessionInfo(sessionInfo);

                    // Start our KeepAlive Routine
                    ThreadDispatcher.ExecuteCoroutineOnMainThread(KeepAliveRoutine());

                    // Start our Pings to check Latency
                    ThreadDispatcher.ExecuteCoroutineOnMainThread(LatencyCheckRoutine());
                }
            }
        }

        /// <summary>
        /// Sends KeepAlive, then waits until the configured interval has passed or the session
        /// ends. If the send fails or the client is missing, JoinSession runs; it clears
        /// _sessionActive at once, so the loop ends and the next session's SessionInfo reply starts
        /// a fresh one.
        /// </summary>
        private IEnumerator KeepAliveRoutine()
        {
            DateTime nextMessageTime = DateTime.UtcNow.AddSeconds(_connectionSettings.KeepAliveMessageInterval);
            while (_sessionActive)
            {
                if (_client == null)
                {
                    Debug.LogError("ServerProxyService -- Attempted to send a keep-alive message while a session was active but no Client found, attempting to re-join session");

                    // try to quickly re-join the session
                    JoinSession(_currentSessionType);
                    yield break;
                }

                if (_client.Send((short)AvatarMessageCode.KeepAlive, new EmptyMessage()))
                {
                    yield return new WaitUntil(() => DateTime.UtcNow >= nextMessageTime || !_sessionActive);

                    // The next deadline is measured from the end of the wait, so sends are at
                    // least one interval apart.
                    nextMessageTime = DateTime.UtcNow.AddSeconds(_connectionSettings.KeepAliveMessageInterval);
                }
                else
                {
                    JoinSession(_currentSessionType);
                }
            }
        }

        private IEnumerator LatencyCheckRoutine()
        {
            // Example: after a successful send at time t, the next ping goes out at about t+10
            // seconds.
            DateTime nextMessageTime = DateTime.UtcNow.AddSeconds(10);

            while (_sessionActive)
            {
                if (_client != null)
                {
                    // The payload is the send time in round-trip ("o") format.
                    if (_client.Send((short)AvatarMessageCode.LatencyCheck, new StringMessage { value = DateTime.UtcNow.ToString("o") }))
                    {
                        yield return new WaitUntil(() => DateTime.UtcNow >= nextMessageTime || !_sessionActive);

                        nextMessageTime = DateTime.UtcNow.AddSeconds(10);
                    }
                    else
                    {
                        JoinSession(_currentSessionType);
                    }
                }
                else
                {
                    // With no client the loop stops quietly, without rejoining.
                    yield break;
                }
            }
        }

        /// <summary>
        /// Loads the prefab registry asynchronously and registers its prefabs with ClientScene. If
        /// the registry is missing or empty, every GameObject under NetworkedPrefabs is registered
        /// instead.
        /// </summary>
        IEnumerator RegisterPrefabsRoutine()
        {
            ResourceRequest req = Resources.LoadAsync<PrefabRegistryScriptableObject>("NetworkedPrefabs/NetworkedPrefabRegistry");
            yield return req;

            PrefabRegistryScriptableObject registry = req != null ? req.asset as PrefabRegistryScriptableObject : null;
            if (registry == null || registry.GameObjects == null || registry.GameObjects.Length == 0)
            {
                Debug.LogError("Failed to Register Prefabs from Networked Prefab Registry, loading all at once");

                GameObject[] replaceableObjects = Resources.LoadAll<GameObject>("NetworkedPrefabs");
                foreach (GameObject go in replaceableObjects)
                {
                    ClientScene.RegisterPrefab(go);
                }
            }
            else
            {
                GameObject[] replaceableObjects = ((PrefabRegistryScriptableObject)req.asset).GameObjects;

                foreach (GameObject go in replaceableObjects)
                {
                    ClientScene.RegisterPrefab(go);
                }

                Debug.Log("Prefabs registered from Registry successfully");
            }

            // Set in both branches, so ConnectClient is unblocked even when the registry load
            // failed.
            _prefabsRegistered = true;

        }
    }
}

/*
 * Client-side multiplayer service that tracks networked objects spawned through the server proxy,
 * and follows session and latency state. Link the proxy before Initialize, because Initialize
 * subscribes to the proxy's session events only if a proxy is already linked. The spawn methods
 * record a tracking entry in the WAITING_FOR_SPAWNING state under a new tracking id and ask the
 * server to spawn the object. OnNetworkedObjectSpawned, fed by NetworkedObjectTracker, keeps only
 * spawns for this client's connection id. It then marks the matching entry SPAWNED and raises
 * NetworkedObjectStatusChanged. Incoming messages arrive through HandleMessage, and only Ping is
 * acted on, which updates Latency.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using NetworkSystem = UnityEngine.Networking.NetworkSystem;
using DraroZo.Services.Client.Internal;
using DraroZo.Avatar;
using DraroZo.Server;

namespace DraroZo.Services.Client 
{
    public class UNETService : IMultiplayerService, IRequireServerAccess, IRequireService<ServerProxyService>
    {
        /// <summary>
        /// The message codes this service declares it handles; Ping is also the one case the
        /// NetworkMessage overload of HandleMessage processes.
        /// </summary>
        private readonly AvatarMessageCode[] _messageCodes = 
        {
            AvatarMessageCode.Ping
        };
        public AvatarMessageCode[] MessageCodes
        {
            get { return _messageCodes; }
        }

        // Post Connection Callbacks
        public event NetworkedObjectEventHandler NetworkedObjectStatusChanged;

        public event SessionEventHandler SessionStatusChanged;

        public event ServiceStatusEventHandler StatusChanged;

        // Other ServiceLinks
        private ServerProxyService _serverProxy;

        // Current status
        private ServiceStatus _status;
        /// <summary>
        /// StatusChanged is raised only when the value differs, and before the new value is stored,
        /// so a handler that reads Status still sees the old value.
        /// </summary>
        public ServiceStatus Status
        {
            get { return _status; }
            private set
            {
                if (_status != value)
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged.Invoke(value, GetIType());
                    }
                }
                _status = value;
            }
        }

        // Session Info
        private bool _sessionActive;
        public bool SessionActive
        {
            get { return _sessionActive; }
        }

        // Latency Tracking
        private float _latency = 0;
        public float Latency
        {
            get { return _latency; }
        }

        // Tracking
        private readonly System.Collections.Generic.Dictionary<int, NetworkedObjectTrackingInfo> _trackedObjectLookup = new System.Collections.Generic.Dictionary<int, NetworkedObjectTrackingInfo>();

        /// <summary>
        /// Reports the interface type, unlike the store and social services, which report their own
        /// class.
        /// </summary>
        public Type GetIType()
        {
            return typeof(IMultiplayerService);
        }

        /// <summary>
        /// The tracker subscription is static and made on each call, and the proxy subscription
        /// happens only if LinkService already ran.
        /// </summary>
        public void Initialize()
        {
            NetworkedObjectTracker.NetworkedObjectSpawned += OnNetworkedObjectSpawned;
            if (_serverProxy != null)
            {
                _serverProxy.SessionStatusChanged += OnSessionStatusChanged;
            }
        }

        /// <summary>
        /// The session flag is copied from the proxy on every offline-to-online change; without a
        /// proxy it is false.
        /// </summary>
        public void GoOnline()
        {
            if (_status == ServiceStatus.ONLINE)
            {
                return;
            }

            // Sync Session Status
            if (_serverProxy != null)
            {
                _sessionActive = _serverProxy.SessionActive;
            } else {
                _sessionActive = false;
            }
            
            Debug.LogFormat("UNETService -- Go Online, Session Active? {0}", _sessionActive);

            Status = ServiceStatus.ONLINE;
        }

        /// <summary>
        /// Going offline leaves the session flag and the tracked objects as they are.
        /// </summary>
        public void GoOffline()
        {
            if (_status == ServiceStatus.OFFLINE)
            {
                return;
            }

            Status = ServiceStatus.OFFLINE;
        }

        public void LinkService(ServerProxyService serverProxy)
        {
            _serverProxy = serverProxy;
        }

        public void JoinSession(string sessionName)
        {
        }
        
        public void LeaveSession()
        {
        }

        public void RemoveTrackedObject(int trackingId)
        {
        }

        /// <summary>
        /// The tracking id is the current entry count, so with 3 entries the new id is 3. It is
        /// assigned before the checks, so an early return still hands back an id with no entry
        /// behind it, and the next call reuses that same id.
        /// </summary>
        public void SpawnNetworkedPlayer(string playerPrefabPath, Vector3 position, Quaternion rotation, out int trackingId, NetworkedObjectTrackingInfoUpdateHandler updateDataCallback)
        {
            trackingId = _trackedObjectLookup.Count;

            if (_status == ServiceStatus.OFFLINE)
            {
                Debug.LogError("UNETService -- Attempted to Spawn Player while the Service is Offline");
                return;
            }

            if (_serverProxy == null || _serverProxy.ClientConnection == null)
            {
                Debug.LogError("UNETService -- Unable to Spawn Player, no access to Client Connection");
                return;
            }

            if (!CheckPrefabPathValidity(playerPrefabPath))
            {
                return;
            }

            Debug.LogFormat("UNETService -- Spawning Player from prefab {0} with tracking ID {1}", playerPrefabPath, trackingId);
            _trackedObjectLookup[trackingId] = new NetworkedObjectTrackingInfo()
            {
                TrackingId = trackingId,
                TrackedObject = null,
                TrackedObjectPath = playerPrefabPath,
                LastKnownPosition = position,
                LastKnownRotation = rotation,
                UpdateDataCallback = updateDataCallback,
                CurrentStatus = NetworkedObjectStatusIdentifier.WAITING_FOR_SPAWNING
            };

            // Request the player spawn from the server
            RequestSpawnMessage msg = new RequestSpawnMessage(playerPrefabPath, position, rotation, trackingId, true, true);
            // The connection id is sent as a string; OnNetworkedObjectSpawned compares against the
            // same ToString form.
            msg.SetConnectionId(_serverProxy.ConnectionId.ToString());
            // The player controller id is the current number of controllers, so the first player
            // gets 0 and the second gets 1.
            ClientScene.AddPlayer(_serverProxy.ClientConnection, (short)_serverProxy.ClientConnection.playerControllers.Count, msg);
        }

        /// <summary>
        /// Unlike the player spawn, no status or proxy check comes first. The entry is recorded and
        /// WAITING_FOR_SPAWNING is raised even when TrySendMessage drops the request.
        /// </summary>
        public void SpawnNetworkedObject(string objectPath, Vector3 position, Quaternion rotation, out int trackingId, NetworkedObjectTrackingInfoUpdateHandler updateDataCallback)
        {
            trackingId = _trackedObjectLookup.Count;

            if (!CheckPrefabPathValidity(objectPath))
            {
                return;
            }

            Debug.LogFormat("UNETService -- Spawning Networked Object from prefab {0}", objectPath);
            _trackedObjectLookup[trackingId] = new NetworkedObjectTrackingInfo()
            {
                TrackingId = trackingId,
                TrackedObject = null,
                TrackedObjectPath = objectPath,
                LastKnownPosition = position,
                LastKnownRotation = rotation,
                UpdateDataCallback = updateDataCallback,
                CurrentStatus = NetworkedObjectStatusIdentifier.WAITING_FOR_SPAWNING
            };

            TrySendMessage(AvatarMessageCode.RequestObjectSpawn, new RequestSpawnMessage(objectPath, position, rotation, trackingId, true, true));

            // Status Message
            if (NetworkedObjectStatusChanged != null)
            {
                NetworkedObjectStatusChanged.Invoke(trackingId, _trackedObjectLookup[trackingId], NetworkedObjectStatusIdentifier.WAITING_FOR_SPAWNING);
            }
        }

        /// <summary>
        /// Spawns for other connection ids, and tracking ids with no entry, are ignored. The entry
        /// is updated in place before listeners are told.
        /// </summary>
        private void OnNetworkedObjectSpawned(string connectionId, int trackingId, GameObject gameObject)
        {
            if (_serverProxy == null || !_serverProxy.ConnectionId.ToString().Equals(connectionId))
            {
                // Skip this, meant for someone else
                return;
            }

            if (_trackedObjectLookup.ContainsKey(trackingId))
            {
                _trackedObjectLookup[trackingId].TrackedObject = gameObject;
                _trackedObjectLookup[trackingId].CurrentStatus = NetworkedObjectStatusIdentifier.SPAWNED;

                if (NetworkedObjectStatusChanged != null)
                {
                    NetworkedObjectStatusChanged.Invoke(trackingId, _trackedObjectLookup[trackingId], NetworkedObjectStatusIdentifier.SPAWNED);
                }
            }
        }
        
        /// <summary>
        /// The local flag is updated before listeners run, so SessionActive already matches the
        /// value they receive.
        /// </summary>
        private void OnSessionStatusChanged(bool sessionActive)
        {
            Debug.LogFormat("UNETService -- Session Status Changed to {0}", sessionActive);
            _sessionActive = sessionActive;
            if (SessionStatusChanged != null)
            {
                SessionStatusChanged.Invoke(_sessionActive);
            }
        }

        /// <summary>
        /// The ping carries a timestamp string, parsed with RoundtripKind so that a UTC marker is
        /// kept. Latency is the milliseconds from that time to now; for example, a stamp 120 ms old
        /// gives 120. A missing or unparseable value leaves Latency unchanged.
        /// </summary>
        private void OnPingResponse(NetworkMessage msg)
        {
            NetworkSystem.StringMessage sentTime = msg.ReadMessage<NetworkSystem.StringMessage>();
            DateTime sent;
            if (sentTime != null)
            {
                if (DateTime.TryParse(sentTime.value, null, System.Globalization.DateTimeStyles.RoundtripKind, out sent))
                {
                    _latency = (float)DateTime.UtcNow.Subtract(sent).TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// A prefix check on the path string only; prefabPath must not be null.
        /// </summary>
        private bool CheckPrefabPathValidity(string prefabPath)
        {
            // Verify that prefab is inside the NetworkedPrefabs folder
            if (!prefabPath.StartsWith("NetworkedPrefabs"))
            {
                Debug.LogErrorFormat("UNETService -- Invalid Prefab path {0}, prefab is not located in Resources/NetworkedPrefabs folder", prefabPath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dropped requests are only logged, and callers get no result telling them whether the
        /// message was sent.
        /// </summary>
        private void TrySendMessage(AvatarMessageCode messageCode, BaseAvatarRequestMessage msg)
        {
            if (_status == ServiceStatus.OFFLINE)
            {
                Debug.LogError("UNETService -- Tried to Send Message while the Service is Offline");
                return;
            }

            if (_serverProxy == null)
            {
                Debug.LogError("UNETService -- Unable to access Server Proxy Service");
                return;
            }
            
            _serverProxy.SendMessage(messageCode, msg);
        }

        // Handle incoming server messages

        public void HandleMessage(AvatarMessageCode messageCode, NetworkMessage msg)
        {
            switch (messageCode)
            {
                case AvatarMessageCode.Ping:
                    OnPingResponse(msg);
                    break;
                default:
                    Debug.LogErrorFormat("UNETService -- Received HandleMessage call for Message Code {0} which has not been setup", messageCode);
                    break;
            }
        }

        /// <summary>
        /// No codes are handled for string payloads, so every call logs an error.
        /// </summary>
        public void HandleMessage(AvatarMessageCode messageCode, string serializedData)
        {
            switch (messageCode)
            {
                default:
                    Debug.LogErrorFormat("UNETService -- Received HandleMessage call for Message Code {0} which has not been setup", messageCode);
                    break;
            }
        }
    }
}

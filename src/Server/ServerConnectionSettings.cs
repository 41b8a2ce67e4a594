/*
 * Holds networking settings as an asset created from the editor menu and exposes them read-only to
 * server and client code. Values are edited in the Inspector, so the field defaults apply only to
 * a newly created asset. One timing, the shutdown delay, is in minutes, while the other intervals
 * are in seconds.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Server
{
    [CreateAssetMenu (fileName = "ServerConnectionSettings", menuName = "Settings/Server Connection Settings", order = 2)]
    public class ServerConnectionSettings : ScriptableObject
    {
        [Header ("Shared")]
        [SerializeField]
        private ConnectionConfig _settings;
        [SerializeField]
        private bool _useWebSockets = false;
        /// <summary>
        /// Default channels are reliable in-order delivery, unreliable delivery, and reliable
        /// fragmented delivery for messages too large for one packet.
        /// </summary>
        [SerializeField]
        private QosType[] _channelTypes = new QosType[] { QosType.ReliableSequenced, QosType.Unreliable, QosType.ReliableFragmented };
        [SerializeField]
        private int _maxDefaultConnections = 8;

        [Header ("Server")]
        [SerializeField]
        private bool _useCRC = true;
        [SerializeField]
        private float _maxDelay = 0.01f;

        [Tooltip ("Specifies how many minutes the Server will remain active after last client has disconnected")]
        [SerializeField]
        private float _shutdownDelay = 10;

        [Tooltip ("Specifies how ofter the Server will check for Stale Connection (in seconds)")]
        [SerializeField]
        private float _staleConnectionCheckInterval = 10;

        [Tooltip ("Specifies how many seconds a connection is allowed to be pending until it's removed")]
        [SerializeField]
        private float _maxPendingTime = 120;

        /// <summary>
        /// Twice the default keep-alive interval below, so a client can miss one keep-alive before
        /// counting as inactive; change the two together.
        /// </summary>
        [Tooltip ("Specifies how many seconds a connection is allowed to remain inactive (e.g. without sending a keep-alive message) until it's cleaned up")]
        [SerializeField]
        private float _maxInactivityTime = 60;

        [Header ("Client")]
        [Tooltip ("Specifies how often is a keep-alive message sent to Server (in seconds)")]
        [SerializeField]
        private float _keepAliveMessageInterval = 30;

        /// <summary>
        /// Returns the serialized ConnectionConfig as stored on the asset, not a copy built per
        /// call.
        /// </summary>
        public ConnectionConfig Settings { get { return _settings; } }
        /// <summary>
        /// Returns the asset's own array, so changes made through it alter the shared settings.
        /// </summary>
        public QosType[] ChannelTypes { get { return _channelTypes; } }
        public int MaxDefaultConnections { get { return _maxDefaultConnections; } }
        public bool UseCRC { get { return _useCRC; } }
        public bool UseWebSockets { get { return _useWebSockets; } }
        public float MaxDelay { get { return _maxDelay; } }
        /// <summary>
        /// Given in minutes as stored; it needs converting before being mixed with the second-based
        /// intervals.
        /// </summary>
        public float ShutdownDelay { get { return _shutdownDelay; } }
        
        public float StaleConnectionCheckInterval { get { return _staleConnectionCheckInterval; } }
        public float MaxPendingTime { get { return _maxPendingTime; } }
        public float MaxInactivityTime { get { return _maxInactivityTime; } }
        public float KeepAliveMessageInterval { get { return _keepAliveMessageInterval; } }
    }
}

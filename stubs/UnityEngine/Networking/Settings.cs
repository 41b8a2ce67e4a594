// Stand-in for UNET's transport settings (ConnectionConfig with its channels, HostTopology, QosType), LogFilter (the
// HLAPI's log level) and NetworkCRC (the registry of networked script names). In this process they are settings:
// the channel count and packet size are checked on send, the connect timeout times a failed connect.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        UnreliableFragmented = 1,
        UnreliableSequenced = 2,
        Reliable = 3,
        ReliableFragmented = 4,
        ReliableSequenced = 5,
        StateUpdate = 6,
        ReliableStateUpdate = 7,
        AllCostDelivery = 8,
        UnreliableFragmentedSequenced = 9,
        ReliableFragmentedSequenced = 10
    }

    [Serializable]
    public class ChannelQOS
    {
        [SerializeField] internal QosType m_Type;

        public ChannelQOS()
        {
            m_Type = QosType.Unreliable;
        }

        public ChannelQOS(QosType value)
        {
            m_Type = value;
        }

        public ChannelQOS(ChannelQOS channel)
        {
            m_Type = channel.m_Type;
        }

        public QosType QOS => m_Type;

        internal bool IsFragmented => m_Type == QosType.ReliableFragmented || m_Type == QosType.UnreliableFragmented
            || m_Type == QosType.UnreliableFragmentedSequenced || m_Type == QosType.ReliableFragmentedSequenced;
    }

    [Serializable]
    public class ConnectionConfig
    {
        private const int g_MinPacketSize = 128;

        [SerializeField] private ushort m_PacketSize = 1440;
        [SerializeField] private ushort m_FragmentSize = 500;
        [SerializeField] private uint m_ConnectTimeout = 2000;
        [SerializeField] private byte m_MaxConnectionAttempt = 10;
        [SerializeField] internal List<ChannelQOS> m_Channels = new List<ChannelQOS>();

        public ConnectionConfig()
        {
        }

        // Unity never leaves a serialized settings object null, so a missing source copies the defaults.
        public ConnectionConfig(ConnectionConfig config)
        {
            // A null source leaves this stub's defaults in place with no channels, whereas UNET's
            // copy constructor throws NullReferenceException ("config is not defined") for a null
            // config.
            if (config == null)
            {
                return;
            }
            m_PacketSize = config.m_PacketSize;
            m_FragmentSize = config.m_FragmentSize;
            m_ConnectTimeout = config.m_ConnectTimeout;
            m_MaxConnectionAttempt = config.m_MaxConnectionAttempt;
            foreach (ChannelQOS channel in config.m_Channels ?? new List<ChannelQOS>())
            {
                m_Channels.Add(new ChannelQOS(channel));
            }
        }

        public ushort PacketSize
        {
            get => m_PacketSize;
            set => m_PacketSize = value;
        }

        public ushort FragmentSize
        {
            get => m_FragmentSize;
            set => m_FragmentSize = value;
        }

        public uint ConnectTimeout
        {
            get => m_ConnectTimeout;
            set => m_ConnectTimeout = value;
        }

        public byte MaxConnectionAttempt
        {
            get => m_MaxConnectionAttempt;
            set => m_MaxConnectionAttempt = value;
        }

        public int ChannelCount => m_Channels.Count;

        public List<ChannelQOS> Channels => m_Channels;

        public byte AddChannel(QosType value)
        {
            if (m_Channels.Count > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Channels Count should be less than 256");
            }
            m_Channels.Add(new ChannelQOS(value));
            return (byte)(m_Channels.Count - 1);
        }

        public QosType GetChannel(byte idx)
        {
            if (idx >= m_Channels.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(idx), "requested index greater than maximum channels count");
            }
            return m_Channels[idx].QOS;
        }

        // The largest message a channel carries: one packet, or a message of up to 64K on a fragmented channel.
        internal int MaxMessageSize(int channelId) =>
            m_Channels[channelId].IsFragmented ? ushort.MaxValue : Math.Max(g_MinPacketSize, (int)m_PacketSize);

        // UNET's default: a reliable-sequenced channel 0 and an unreliable channel 1.
        internal static ConnectionConfig CreateDefault()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.AddChannel(QosType.ReliableSequenced);
            config.AddChannel(QosType.Unreliable);
            return config;
        }
    }

    public class HostTopology
    {
        private readonly ConnectionConfig _defConfig;
        private readonly int _maxDefConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            if (defaultConfig == null)
            {
                throw new NullReferenceException("config is not defined");
            }
            if (maxDefaultConnections <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxDefaultConnections), "Number of connections should be > 0");
            }
            _defConfig = new ConnectionConfig(defaultConfig);
            _maxDefConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig => _defConfig;

        public int MaxDefaultConnections => _maxDefConnections;
    }

    public class LogFilter
    {
        public const int Developer = 0;
        public const int SetInScripting = -1;
        public const int Debug = 1;
        public const int Info = 2;
        public const int Warn = 3;
        public const int Error = 4;
        public const int Fatal = 5;

        public enum FilterLevel
        {
            Developer = 0,
            Debug = 1,
            Info = 2,
            Warn = 3,
            Error = 4,
            Fatal = 5,
            SetInScripting = -1
        }

        public static FilterLevel current = FilterLevel.Info;

        public static int currentLogLevel
        {
            get => (int)current;
            set => current = (FilterLevel)value;
        }

        public static bool logDebug => current <= FilterLevel.Debug;

        public static bool logWarn => current <= FilterLevel.Warn;

        public static bool logError => current <= FilterLevel.Error;
    }

    public class NetworkCRC
    {
        private static readonly Dictionary<string, int> s_scripts = new Dictionary<string, int>();

        public static Dictionary<string, int> scripts => s_scripts;

        // Records a networked script and its channel (the weaver's static constructors call this).
        public static void RegisterBehaviour(string name, int channel) => s_scripts[name] = channel;
    }
}

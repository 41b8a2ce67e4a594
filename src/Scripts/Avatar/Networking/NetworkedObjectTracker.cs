/*
 * Carries a tracking id and a connection id from the server to clients and announces the object on
 * the local client. SetInfo stashes the pair, and SetupAsServer copies it into the two synced
 * fields. The hand-written OnSerialize and OnDeserialize move those fields over the network.
 * SetupAsLocalClient then raises the static NetworkedObjectSpawned event with the received values.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar {
    public class NetworkedObjectTracker : NetworkedAvatarMonoBehaviour {
        private static LanroraLogger _logger = new LanroraLogger(typeof(NetworkedObjectTracker));
        public delegate void NetworkedObjectSpawnHandler(string connectionId, int trackingId, GameObject gameObject);
        /// <summary>
        /// The event is static, so a single subscription hears the spawn of every tracker.
        /// </summary>
        public static event NetworkedObjectSpawnHandler NetworkedObjectSpawned;

        #region Vars
        /// <summary>
        /// These hold SetInfo's values, and only values set before SetupAsServer runs are copied
        /// into the synced fields.
        /// </summary>
        private int _storedTrackingId;
        private string _storedConnectionId;

        [SyncVar]
        private int _trackingId;
        [SyncVar]
        private string _connectionId;
        #endregion

        #region Overridden Methods
        protected override void SetupAsLocalClient() {
            _logger.InfoFormat("Networked Object started on Client with Tracking ID {0} (Connection ID {1})", _trackingId, _connectionId);

            if(NetworkedObjectSpawned != null) {
                NetworkedObjectSpawned(_connectionId, _trackingId, gameObject);
            }
        }
        protected override void SetupAsClient(bool localClientReady) { }
        protected override void SetupAsServer() {
            Network_trackingId = _storedTrackingId;
            Network_connectionId = _storedConnectionId;

            _logger.InfoFormat("Networked Object started on Server, setting Tracking ID {0} for connection {1}", _trackingId, _connectionId);
        }

        protected override void OnClientUpdate() { }
        protected override void OnServerUpdate() { }
        #endregion

        #region Public Methods
        public void SetInfo(string connectionId, int trackingId) {
            _storedConnectionId = connectionId;
            _storedTrackingId = trackingId;
        }
        #endregion

        /// <summary>
        /// Setting through this property marks dirty bit 2 for the next delta update, while the
        /// connection id uses bit 4.
        /// </summary>
        public int Network_trackingId
        {
            get { return _trackingId; }
            set { SetSyncVar(value, ref _trackingId, 2u); }
        }

        public string Network_connectionId
        {
            get { return _connectionId; }
            set { SetSyncVar(value, ref _connectionId, 4u); }
        }

        /// <summary>
        /// A full write sends the tracking id and then the connection id, with no mask. A delta
        /// write sends the dirty mask first, then each changed field in that same order, so mask 4
        /// sends only the string. The return value says whether anything was written.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)_trackingId);
                writer.Write(_connectionId);
                return true;
            }
            writer.WritePackedUInt32(base.syncVarDirtyBits);
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                writer.WritePackedUInt32((uint)_trackingId);
                flag = true;
            }
            if ((base.syncVarDirtyBits & 4u) != 0u)
            {
                writer.Write(_connectionId);
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Reads in the order OnSerialize writes: both fields for the initial state, otherwise the
        /// mask and then only the flagged fields. Any change to one side must be mirrored in the
        /// other.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _trackingId = (int)reader.ReadPackedUInt32();
                _connectionId = reader.ReadString();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                _trackingId = (int)reader.ReadPackedUInt32();
            }
            if ((num & 4) != 0)
            {
                _connectionId = reader.ReadString();
            }
        }
    }
}

/*
 * Request to spawn a prefab by path at a given position and rotation, with a tracking id and two
 * flags for authority and player assignment. Serialize and Deserialize move the six values in the
 * same order after the base request fields. Any new field must be added at the same point in both.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class RequestSpawnMessage : BaseAvatarRequestMessage
    {
        /// <summary>
        /// TrackingId is not set here and stays 0.
        /// </summary>
        public RequestSpawnMessage()
        {
            PrefabPath = string.Empty;
            Position = Vector3.zero;
            Rotation = Quaternion.identity;
            RequireAuthority = false;
            AssignToPlayer = false;
        }

        public RequestSpawnMessage(string prefabPath, Vector3 position, Quaternion rotation, int trackingId, bool requireAuthority, bool assignToPlayer)
        {
            PrefabPath = prefabPath;
            Position = position;
            Rotation = rotation;
            TrackingId = trackingId;
            RequireAuthority = requireAuthority;
            AssignToPlayer = assignToPlayer;
        }

        public string PrefabPath { get; private set; }

        public Vector3 Position { get; private set; }

        public Quaternion Rotation { get; private set; }

        public int TrackingId { get; private set; }

        public bool RequireAuthority { get; private set; }

        public bool AssignToPlayer { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(PrefabPath);
            // A Vector3 goes out as three floats and a Quaternion as four; the reader expects
            // exactly these types in this order.
            writer.Write(Position);
            writer.Write(Rotation);
            writer.Write(TrackingId);
            writer.Write(RequireAuthority);
            writer.Write(AssignToPlayer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            PrefabPath = reader.ReadString();
            Position = reader.ReadVector3();
            Rotation = reader.ReadQuaternion();
            TrackingId = reader.ReadInt32();
            RequireAuthority = reader.ReadBoolean();
            AssignToPlayer = reader.ReadBoolean();
        }
    }
}

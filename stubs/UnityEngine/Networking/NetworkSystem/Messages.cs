// Stand-in for UNET's UnityEngine.Networking.NetworkSystem messages: the public ones (StringMessage, IntegerMessage,
// EmptyMessage, ErrorMessage, ReadyMessage, NotReadyMessage, AddPlayerMessage, RemovePlayerMessage) and the HLAPI's
// own spawn/ownership messages, laid out as UNET lays them out.
namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;

        public StringMessage()
        {
        }

        public StringMessage(string v)
        {
            value = v;
        }

        public override void Deserialize(NetworkReader reader) => value = reader.ReadString();

        public override void Serialize(NetworkWriter writer) => writer.Write(value);
    }

    public class IntegerMessage : MessageBase
    {
        public int value;

        public IntegerMessage()
        {
        }

        public IntegerMessage(int v)
        {
            value = v;
        }

        public override void Deserialize(NetworkReader reader) => value = (int)reader.ReadPackedUInt32();

        public override void Serialize(NetworkWriter writer) => writer.WritePackedUInt32((uint)value);
    }

    public class EmptyMessage : MessageBase
    {
    }

    public class ErrorMessage : MessageBase
    {
        public int errorCode;

        public override void Deserialize(NetworkReader reader) => errorCode = reader.ReadUInt16();

        public override void Serialize(NetworkWriter writer) => writer.Write((ushort)errorCode);

        public override string ToString() => "Error: " + errorCode;
    }

    public class ReadyMessage : EmptyMessage
    {
    }

    public class NotReadyMessage : EmptyMessage
    {
    }

    public class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public int msgSize;
        public byte[] msgData;

        public override void Deserialize(NetworkReader reader)
        {
            playerControllerId = (short)reader.ReadUInt16();
            msgData = reader.ReadBytesAndSize();
            msgSize = msgData.Length;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((ushort)playerControllerId);
            writer.WriteBytesAndSize(msgData, msgSize);
        }
    }

    public class RemovePlayerMessage : MessageBase
    {
        public short playerControllerId;

        public override void Deserialize(NetworkReader reader) => playerControllerId = (short)reader.ReadUInt16();

        public override void Serialize(NetworkWriter writer) => writer.Write((ushort)playerControllerId);
    }

    internal class ObjectSpawnMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public NetworkHash128 assetId;
        public Vector3 position;
        public byte[] payload;
        public Quaternion rotation;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            assetId = reader.ReadNetworkHash128();
            position = reader.ReadVector3();
            payload = reader.ReadBytesAndSize();
            // When fewer than 16 bytes remain, this stub sets the rotation to Quaternion.identity,
            // whereas UNET's ObjectSpawnMessage leaves the field untouched, which on a freshly
            // created message is the all-zero quaternion.
            rotation = reader.Length - reader.Position >= 16 ? reader.ReadQuaternion() : Quaternion.identity;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(assetId);
            writer.Write(position);
            writer.WriteBytesFull(payload);
            writer.Write(rotation);
        }
    }

    internal class ObjectSpawnFinishedMessage : MessageBase
    {
        public uint state;

        public override void Deserialize(NetworkReader reader) => state = reader.ReadPackedUInt32();

        public override void Serialize(NetworkWriter writer) => writer.WritePackedUInt32(state);
    }

    internal class ObjectDestroyMessage : MessageBase
    {
        public NetworkInstanceId netId;

        public override void Deserialize(NetworkReader reader) => netId = reader.ReadNetworkId();

        public override void Serialize(NetworkWriter writer) => writer.Write(netId);
    }

    internal class OwnerMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public short playerControllerId;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            playerControllerId = (short)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.WritePackedUInt32((uint)playerControllerId);
        }
    }

    internal class ClientAuthorityMessage : MessageBase
    {
        public NetworkInstanceId netId;
        public bool authority;

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            authority = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(authority);
        }
    }
}

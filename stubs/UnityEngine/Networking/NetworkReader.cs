// Stand-in for UNET's NetworkReader: reads what NetworkWriter wrote (same layout); networked objects are found by netId
// on the side (client or server) that received the message.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private readonly byte[] _buffer;
        private readonly int _length;
        private int _pos;

        // Which side's objects a netId names: true = client, false = server, null = as UNET (server first when active).
        internal bool? ClientSide;

        public NetworkReader()
            : this(new byte[0])
        {
        }

        public NetworkReader(NetworkWriter writer)
            : this(writer.ToArray())
        {
        }

        public NetworkReader(byte[] buffer)
        {
            _buffer = buffer ?? new byte[0];
            _length = _buffer.Length;
        }

        internal NetworkReader(byte[] buffer, int offset, int count, bool? clientSide)
        {
            _buffer = new byte[count];
            Buffer.BlockCopy(buffer, offset, _buffer, 0, count);
            _length = count;
            ClientSide = clientSide;
        }

        public uint Position => (uint)_pos;

        public int Length => _length;

        public void SeekZero() => _pos = 0;

        private void Require(int count, string what)
        {
            if (_pos + count > _length)
            {
                throw new IndexOutOfRangeException("NetworkReader:" + what + " out of range:" + ToString());
            }
        }

        private ulong ReadLittleEndian(int bytes, string what)
        {
            Require(bytes, what);
            ulong value = 0;
            for (int i = 0; i < bytes; i++)
            {
                value |= (ulong)_buffer[_pos++] << (8 * i);
            }
            return value;
        }

        #region Packed integers

        public uint ReadPackedUInt32()
        {
            byte a0 = ReadByte();
            if (a0 < 241)
            {
                return a0;
            }
            byte a1 = ReadByte();
            if (a0 <= 248)
            {
                return (uint)(240 + 256 * (a0 - 241) + a1);
            }
            byte a2 = ReadByte();
            if (a0 == 249)
            {
                return (uint)(2288 + 256 * a1 + a2);
            }
            byte a3 = ReadByte();
            if (a0 == 250)
            {
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16);
            }
            byte a4 = ReadByte();
            if (a0 == 251)
            {
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16) + ((uint)a4 << 24);
            }
            throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
        }

        public ulong ReadPackedUInt64()
        {
            byte a0 = ReadByte();
            if (a0 < 241)
            {
                return a0;
            }
            byte a1 = ReadByte();
            if (a0 <= 248)
            {
                return 240 + 256 * (ulong)(a0 - 241) + a1;
            }
            byte a2 = ReadByte();
            if (a0 == 249)
            {
                return 2288 + 256 * (ulong)a1 + a2;
            }
            _pos -= 2;
            return ReadLittleEndian(a0 - 247, "ReadPackedUInt64");
        }

        #endregion

        #region Primitives

        public byte ReadByte()
        {
            Require(1, "ReadByte");
            return _buffer[_pos++];
        }

        public sbyte ReadSByte() => (sbyte)ReadByte();

        public char ReadChar() => (char)ReadByte();

        public bool ReadBoolean() => ReadByte() == 1;

        public short ReadInt16() => (short)ReadLittleEndian(2, "ReadInt16");

        public ushort ReadUInt16() => (ushort)ReadLittleEndian(2, "ReadUInt16");

        public int ReadInt32() => (int)ReadLittleEndian(4, "ReadInt32");

        public uint ReadUInt32() => (uint)ReadLittleEndian(4, "ReadUInt32");

        public long ReadInt64() => (long)ReadLittleEndian(8, "ReadInt64");

        public ulong ReadUInt64() => ReadLittleEndian(8, "ReadUInt64");

        public float ReadSingle() => BitConverter.UInt32BitsToSingle(ReadUInt32());

        public double ReadDouble() => BitConverter.UInt64BitsToDouble(ReadUInt64());

        public decimal ReadDecimal() => new decimal(new[] { ReadInt32(), ReadInt32(), ReadInt32(), ReadInt32() });

        public string ReadString()
        {
            ushort count = ReadUInt16();
            if (count == 0)
            {
                return string.Empty;
            }
            // Unlike UNET, whose ReadString throws when the byte count is 32768 or more, this stub
            // accepts any UInt16 count and only checks that the bytes are in the buffer.
            Require(count, "ReadString");
            string value = Encoding.UTF8.GetString(_buffer, _pos, count);
            _pos += count;
            return value;
        }

        #endregion

        #region Byte arrays

        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new IndexOutOfRangeException("NetworkReader ReadBytes " + count);
            }
            Require(count, "ReadBytes");
            byte[] value = new byte[count];
            Buffer.BlockCopy(_buffer, _pos, value, 0, count);
            _pos += count;
            return value;
        }

        // Reads what WriteBytesAndSize/WriteBytesFull wrote: a UInt16 count and the bytes.
        public byte[] ReadBytesAndSize()
        {
            ushort count = ReadUInt16();
            return count == 0 ? new byte[0] : ReadBytes(count);
        }

        #endregion

        #region Engine types

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

        public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public Color32 ReadColor32() => new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte());

        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public Rect ReadRect() => new Rect(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        #endregion

        #region Networking types

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        public NetworkHash128 ReadNetworkHash128() => NetworkHash128.ReadFrom(this);

        public GameObject ReadGameObject()
        {
            NetworkInstanceId netId = ReadNetworkId();
            if (netId.IsEmpty())
            {
                return null;
            }
            GameObject go = FindObject(netId);
            if (go == null && LogFilter.logDebug)
            {
                Debug.Log("ReadGameObject netId:" + netId + " go: null");
            }
            return go;
        }

        public NetworkIdentity ReadNetworkIdentity()
        {
            GameObject go = ReadGameObject();
            return go != null ? go.GetComponent<NetworkIdentity>() : null;
        }

        public Transform ReadTransform()
        {
            GameObject go = ReadGameObject();
            return go != null ? go.transform : null;
        }

        private GameObject FindObject(NetworkInstanceId netId)
        {
            bool client = ClientSide ?? !NetworkServer.active;
            return client ? ClientScene.FindLocalObject(netId) : NetworkServer.FindLocalObject(netId);
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }

        #endregion

        public override string ToString() => "NetBuf sz:" + _length + " pos:" + _pos;
    }
}

// Stand-in for UNET's NetworkWriter: the same little-endian binary layout as UNET (UInt16-counted strings and byte
// arrays, UNET's packed varints, netIds for networked objects, messages framed as [UInt16 size][Int16 msgType][payload]).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private const int MaxBufferSize = 65535;
        private const int MaxStringLength = 1024 * 32;

        private byte[] _buffer;
        private int _pos;

        public NetworkWriter()
        {
            _buffer = new byte[64];
        }

        public NetworkWriter(byte[] buffer)
        {
            _buffer = buffer;
        }

        public short Position => (short)_pos;

        // A copy of what has been written.
        public byte[] ToArray()
        {
            byte[] copy = new byte[_pos];
            Buffer.BlockCopy(_buffer, 0, copy, 0, _pos);
            return copy;
        }

        // The internal buffer (its length may exceed Position).
        public byte[] AsArray() => _buffer;

        internal int Length => _pos;

        public void SeekZero() => _pos = 0;

        public void StartMessage(short msgType)
        {
            SeekZero();
            Write((ushort)0);
            Write(msgType);
        }

        // Writes the payload size (everything after the 4-byte header) into the header.
        public void FinishMessage()
        {
            ushort size = (ushort)(_pos - 4);
            _buffer[0] = (byte)(size & 0xff);
            _buffer[1] = (byte)((size >> 8) & 0xff);
        }

        private void Reserve(int count)
        {
            int needed = _pos + count;
            if (needed <= _buffer.Length)
            {
                return;
            }
            if (needed > MaxBufferSize)
            {
                throw new ArgumentException("NetworkWriter size is too large (" + needed + " bytes). The maximum is " + MaxBufferSize + " bytes.");
            }
            Array.Resize(ref _buffer, Math.Min(MaxBufferSize, Math.Max(needed, _buffer.Length * 2)));
        }

        private void WriteByteRaw(byte value)
        {
            Reserve(1);
            _buffer[_pos++] = value;
        }

        private void WriteLittleEndian(ulong value, int bytes)
        {
            Reserve(bytes);
            for (int i = 0; i < bytes; i++)
            {
                _buffer[_pos++] = (byte)(value >> (8 * i));
            }
        }

        #region Packed integers (UNET's varint)

        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                WriteByteRaw((byte)value);
            }
            else if (value <= 2287)
            {
                WriteByteRaw((byte)((value - 240) / 256 + 241));
                WriteByteRaw((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                WriteByteRaw(249);
                WriteByteRaw((byte)((value - 2288) / 256));
                WriteByteRaw((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                WriteByteRaw(250);
                WriteLittleEndian(value, 3);
            }
            else
            {
                WriteByteRaw(251);
                WriteLittleEndian(value, 4);
            }
        }

        public void WritePackedUInt64(ulong value)
        {
            if (value <= 67823)
            {
                WritePackedUInt32((uint)value);
                return;
            }
            for (int bytes = 3; bytes <= 8; bytes++)
            {
                if (bytes == 8 || value < 1UL << (8 * bytes))
                {
                    WriteByteRaw((byte)(247 + bytes));
                    WriteLittleEndian(value, bytes);
                    return;
                }
            }
        }

        #endregion

        #region Primitives

        public void Write(char value) => WriteByteRaw((byte)value);

        public void Write(byte value) => WriteByteRaw(value);

        public void Write(sbyte value) => WriteByteRaw((byte)value);

        public void Write(short value) => WriteLittleEndian((ushort)value, 2);

        public void Write(ushort value) => WriteLittleEndian(value, 2);

        public void Write(int value) => WriteLittleEndian((uint)value, 4);

        public void Write(uint value) => WriteLittleEndian(value, 4);

        public void Write(long value) => WriteLittleEndian((ulong)value, 8);

        public void Write(ulong value) => WriteLittleEndian(value, 8);

        public void Write(float value) => Write(BitConverter.SingleToUInt32Bits(value));

        public void Write(double value) => Write(BitConverter.DoubleToUInt64Bits(value));

        public void Write(decimal value)
        {
            foreach (int bits in decimal.GetBits(value))
            {
                Write(bits);
            }
        }

        public void Write(bool value) => WriteByteRaw((byte)(value ? 1 : 0));

        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length >= MaxStringLength)
            {
                throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
            }
            Write((ushort)bytes.Length);
            WriteRaw(bytes, 0, bytes.Length);
        }

        #endregion

        #region Byte arrays

        public void Write(byte[] buffer, int count) => WriteRaw(buffer, 0, count);

        public void Write(byte[] buffer, int offset, int count) => WriteRaw(buffer, offset, count);

        private void WriteRaw(byte[] buffer, int offset, int count)
        {
            Reserve(count);
            Buffer.BlockCopy(buffer, offset, _buffer, _pos, count);
            _pos += count;
        }

        // A UInt16 count followed by the first count bytes.
        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null || count == 0)
            {
                Write((ushort)0);
                return;
            }
            if (count > ushort.MaxValue)
            {
                Debug.LogError("NetworkWriter WriteBytesAndSize: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
                return;
            }
            Write((ushort)count);
            WriteRaw(buffer, 0, count);
        }

        // A UInt16 count followed by the whole buffer.
        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null)
            {
                Write((ushort)0);
                return;
            }
            if (buffer.Length > ushort.MaxValue)
            {
                Debug.LogError("NetworkWriter WriteBytes: buffer is too large (" + buffer.Length + ") bytes. The maximum buffer size is 64K bytes.");
                return;
            }
            Write((ushort)buffer.Length);
            WriteRaw(buffer, 0, buffer.Length);
        }

        #endregion

        #region Engine types

        public void Write(Vector2 value)
        {
            Write(value.x);
            Write(value.y);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Vector4 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(Color value)
        {
            Write(value.r);
            Write(value.g);
            Write(value.b);
            Write(value.a);
        }

        public void Write(Color32 value)
        {
            Write(value.r);
            Write(value.g);
            Write(value.b);
            Write(value.a);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(Rect value)
        {
            Write(value.xMin);
            Write(value.yMin);
            Write(value.width);
            Write(value.height);
        }

        #endregion

        #region Networking types

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        public void Write(NetworkHash128 value) => value.WriteTo(this);

        // A networked object travels as its netId (0 for none).
        public void Write(NetworkIdentity value) => WritePackedUInt32(value != null ? value.netId.Value : 0u);

        public void Write(Transform value) => WriteNetworked(value != null ? value.gameObject : null, "Transform");

        public void Write(GameObject value) => WriteNetworked(value, "GameObject");

        private void WriteNetworked(GameObject go, string kind)
        {
            if (go == null)
            {
                WritePackedUInt32(0);
                return;
            }
            NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("NetworkWriter " + go + " has no NetworkIdentity (" + kind + ")");
                }
                WritePackedUInt32(0);
                return;
            }
            WritePackedUInt32(identity.netId.Value);
        }

        public void Write(MessageBase msg) => msg.Serialize(this);

        #endregion
    }
}

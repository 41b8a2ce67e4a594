// Stand-in for UNET's NetworkInstanceId (an object's network id) and NetworkHash128 (a prefab's asset id).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        [SerializeField] private uint m_Value;

        public NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public static NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);

        internal static NetworkInstanceId Zero = new NetworkInstanceId(0);

        public uint Value => m_Value;

        public bool IsEmpty() => m_Value == 0;

        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;

        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);

        public override int GetHashCode() => (int)m_Value;

        public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2) => c1.m_Value == c2.m_Value;

        public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2) => c1.m_Value != c2.m_Value;

        public override string ToString() => m_Value.ToString();
    }

    [Serializable]
    public struct NetworkHash128 : IEquatable<NetworkHash128>
    {
        // Bytes i0..i7 in _low and i8..i15 in _high, byte n at bits 8*n.
        private ulong _low;
        /// <summary>
        /// The 16 bytes are packed into two private ulongs, so the public byte fields i0 to i15
        /// that UNET's NetworkHash128 exposes do not exist here; compare, print, parse and
        /// serialize only through this struct's methods.
        /// </summary>
        private ulong _high;

        public void Reset()
        {
            _low = 0;
            _high = 0;
        }

        public bool IsValid() => _low != 0 || _high != 0;

        private byte this[int index] => (byte)((index < 8 ? _low : _high) >> (8 * (index % 8)));

        private void Set(int index, byte value)
        {
            int shift = 8 * (index % 8);
            if (index < 8)
            {
                _low = (_low & ~(0xffUL << shift)) | ((ulong)value << shift);
            }
            else
            {
                _high = (_high & ~(0xffUL << shift)) | ((ulong)value << shift);
            }
        }

        // Reads up to 32 hex digits (left-padded with zeros), two per byte from i0.
        public static NetworkHash128 Parse(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.Length < 32)
            {
                text = new string('0', 32 - text.Length) + text;
            }
            NetworkHash128 hash = default;
            for (int i = 0; i < 16; i++)
            {
                hash.Set(i, (byte)(HexToNumber(text[i * 2]) * 16 + HexToNumber(text[i * 2 + 1])));
            }
            return hash;
        }

        // The id of a prefab that its file gives none: the first 16 bytes of the MD5 of its name.
        internal static NetworkHash128 FromName(string name)
        {
            byte[] digest = MD5.HashData(Encoding.UTF8.GetBytes(name ?? string.Empty));
            NetworkHash128 hash = default;
            for (int i = 0; i < 16; i++)
            {
                hash.Set(i, digest[i]);
            }
            return hash;
        }

        private static int HexToNumber(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return 0;
        }

        internal void WriteTo(NetworkWriter writer)
        {
            for (int i = 0; i < 16; i++)
            {
                writer.Write(this[i]);
            }
        }

        internal static NetworkHash128 ReadFrom(NetworkReader reader)
        {
            NetworkHash128 hash = default;
            for (int i = 0; i < 16; i++)
            {
                hash.Set(i, reader.ReadByte());
            }
            return hash;
        }

        public bool Equals(NetworkHash128 other) => _low == other._low && _high == other._high;

        public override bool Equals(object obj) => obj is NetworkHash128 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(_low, _high);

        public static bool operator ==(NetworkHash128 a, NetworkHash128 b) => a.Equals(b);

        public static bool operator !=(NetworkHash128 a, NetworkHash128 b) => !a.Equals(b);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < 16; i++)
            {
                sb.Append(this[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}

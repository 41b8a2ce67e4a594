// Part of the UNET stand-in that does the UNET weaver's work at run time: how a SyncVar field or a struct is written,
// with the weaver's conventions (int/uint as packed UInt32, long/ulong as packed UInt64, an enum as its underlying
// type, an array as a UInt16 count and its items, a struct as its public fields in order, a networked object as its
// netId).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    internal static class FieldCodec
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_structFields = new Dictionary<Type, FieldInfo[]>();

        internal static bool Supports(Type t, int depth = 0)
        {
            if (depth > 8)
            {
                return false;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || IsEngineValue(t)
                || t == typeof(GameObject) || t == typeof(NetworkIdentity) || t == typeof(Transform))
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Supports(t.GetElementType(), depth + 1);
            }
            return t.IsValueType && !t.IsGenericType && StructFields(t).All(f => Supports(f.FieldType, depth + 1));
        }

        private static bool IsEngineValue(Type t) =>
            t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color)
            || t == typeof(Color32) || t == typeof(Rect) || t == typeof(NetworkInstanceId) || t == typeof(NetworkHash128);

        private static FieldInfo[] StructFields(Type t)
        {
            lock (s_structFields)
            {
                if (!s_structFields.TryGetValue(t, out FieldInfo[] fields))
                {
                    fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken).ToArray();
                    s_structFields[t] = fields;
                }
                return fields;
            }
        }

        internal static void Write(NetworkWriter w, Type t, object value)
        {
            if (t.IsEnum)
            {
                WritePrimitive(w, Enum.GetUnderlyingType(t), Convert.ChangeType(value, Enum.GetUnderlyingType(t)), false);
            }
            else if (t.IsPrimitive || t == typeof(decimal))
            {
                WritePrimitive(w, t, value, true);
            }
            else if (t == typeof(string))
            {
                w.Write((string)value);
            }
            else if (t == typeof(GameObject))
            {
                w.Write((GameObject)value);
            }
            else if (t == typeof(NetworkIdentity))
            {
                w.Write((NetworkIdentity)value);
            }
            else if (t == typeof(Transform))
            {
                w.Write((Transform)value);
            }
            else if (t.IsArray)
            {
                Array array = (Array)value;
                int count = array?.Length ?? 0;
                w.Write((ushort)count);
                for (int i = 0; i < count; i++)
                {
                    Write(w, t.GetElementType(), array.GetValue(i));
                }
            }
            else if (IsEngineValue(t))
            {
                WriteEngineValue(w, value);
            }
            else
            {
                foreach (FieldInfo f in StructFields(t))
                {
                    Write(w, f.FieldType, f.GetValue(value));
                }
            }
        }

        internal static object Read(NetworkReader r, Type t)
        {
            if (t.IsEnum)
            {
                return Enum.ToObject(t, ReadPrimitive(r, Enum.GetUnderlyingType(t), false));
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return ReadPrimitive(r, t, true);
            }
            if (t == typeof(string))
            {
                return r.ReadString();
            }
            if (t == typeof(GameObject))
            {
                return r.ReadGameObject();
            }
            if (t == typeof(NetworkIdentity))
            {
                return r.ReadNetworkIdentity();
            }
            if (t == typeof(Transform))
            {
                return r.ReadTransform();
            }
            if (t.IsArray)
            {
                int count = r.ReadUInt16();
                Array array = Array.CreateInstance(t.GetElementType(), count);
                for (int i = 0; i < count; i++)
                {
                    array.SetValue(Read(r, t.GetElementType()), i);
                }
                return array;
            }
            if (IsEngineValue(t))
            {
                return ReadEngineValue(r, t);
            }
            object boxed = Activator.CreateInstance(t);
            foreach (FieldInfo f in StructFields(t))
            {
                f.SetValue(boxed, Read(r, f.FieldType));
            }
            return boxed;
        }

        private static void WritePrimitive(NetworkWriter w, Type t, object value, bool packed)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: w.Write((bool)value); break;
                case TypeCode.Char: w.Write((char)value); break;
                case TypeCode.Byte: w.Write((byte)value); break;
                case TypeCode.SByte: w.Write((sbyte)value); break;
                case TypeCode.Int16: w.Write((short)value); break;
                case TypeCode.UInt16: w.Write((ushort)value); break;
                case TypeCode.Int32:
                    if (packed)
                    {
                        w.WritePackedUInt32((uint)(int)value);
                    }
                    else
                    {
                        w.Write((int)value);
                    }
                    break;
                case TypeCode.UInt32:
                    if (packed)
                    {
                        w.WritePackedUInt32((uint)value);
                    }
                    else
                    {
                        w.Write((uint)value);
                    }
                    break;
                case TypeCode.Int64:
                    if (packed)
                    {
                        w.WritePackedUInt64((ulong)(long)value);
                    }
                    else
                    {
                        w.Write((long)value);
                    }
                    break;
                case TypeCode.UInt64:
                    if (packed)
                    {
                        w.WritePackedUInt64((ulong)value);
                    }
                    else
                    {
                        w.Write((ulong)value);
                    }
                    break;
                case TypeCode.Single: w.Write((float)value); break;
                case TypeCode.Double: w.Write((double)value); break;
                case TypeCode.Decimal: w.Write((decimal)value); break;
                default: throw new NotSupportedException("FieldCodec: " + t);
            }
        }

        private static object ReadPrimitive(NetworkReader r, Type t, bool packed)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Char: return r.ReadChar();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return packed ? (int)r.ReadPackedUInt32() : r.ReadInt32();
                case TypeCode.UInt32: return packed ? r.ReadPackedUInt32() : r.ReadUInt32();
                case TypeCode.Int64: return packed ? (long)r.ReadPackedUInt64() : r.ReadInt64();
                case TypeCode.UInt64: return packed ? r.ReadPackedUInt64() : r.ReadUInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.Decimal: return r.ReadDecimal();
                default: throw new NotSupportedException("FieldCodec: " + t);
            }
        }

        private static void WriteEngineValue(NetworkWriter w, object value)
        {
            switch (value)
            {
                case Vector2 v: w.Write(v); break;
                case Vector3 v: w.Write(v); break;
                case Vector4 v: w.Write(v); break;
                case Quaternion v: w.Write(v); break;
                case Color v: w.Write(v); break;
                case Color32 v: w.Write(v); break;
                case Rect v: w.Write(v); break;
                case NetworkInstanceId v: w.Write(v); break;
                case NetworkHash128 v: w.Write(v); break;
            }
        }

        private static object ReadEngineValue(NetworkReader r, Type t) =>
            t == typeof(Vector2) ? r.ReadVector2()
            : t == typeof(Vector3) ? r.ReadVector3()
            : t == typeof(Vector4) ? r.ReadVector4()
            : t == typeof(Quaternion) ? r.ReadQuaternion()
            : t == typeof(Color) ? r.ReadColor()
            : t == typeof(Color32) ? r.ReadColor32()
            : t == typeof(Rect) ? r.ReadRect()
            : t == typeof(NetworkInstanceId) ? r.ReadNetworkId()
            : (object)r.ReadNetworkHash128();
    }
}

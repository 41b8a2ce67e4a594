// The UNET weaver's generated serializers (Unity.GeneratedNetworkCode) that the decompiled ProductionBuilding calls:
// an array as a UInt16 count followed by its items, a struct as its fields in order, a struct SyncList as a UInt16
// count followed by its items.
using DraroZo.Avatar;
using UnityEngine.Networking;

namespace Unity
{
    /// <summary>
    /// Static helpers that turn SyncedProductData and ProductionBuilding's production list into
    /// NetworkWriter bytes and back. Each write method has a read twin that must consume exactly
    /// the same byte sequence, so changing one side means changing the other. Arrays and the list
    /// start with a UInt16 count. Integers go out in packed UInt32 form. The struct writer nests
    /// its three arrays through the array helpers, while the list helpers encode each item through
    /// the list's own SerializeItem and DeserializeItem.
    /// </summary>
    public class GeneratedNetworkCode
    {
        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            // A null array goes out as a count of 0, so the reader gets an empty array back rather
            // than null.
            if (value == null)
            {
                writer.Write((ushort)0);
                return;
            }
            writer.Write((ushort)value.Length);
            foreach (int item in value)
            {
                // The cast through uint keeps negatives intact: -1 goes out as 4294967295, and the
                // (int) cast in _ReadArrayInt32_None turns it back into -1.
                writer.WritePackedUInt32((uint)item);
            }
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            // The UInt16 count sizes the array before any item is read, and a count of 0 gives an
            // empty array.
            int[] result = new int[reader.ReadUInt16()];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (int)reader.ReadPackedUInt32();
            }
            return result;
        }

        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((ushort)0);
                return;
            }
            writer.Write((ushort)value.Length);
            foreach (string item in value)
            {
                writer.Write(item);
            }
        }

        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            string[] result = new string[reader.ReadUInt16()];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = reader.ReadString();
            }
            return result;
        }

        public static void _WriteSyncedProductData_None(NetworkWriter writer, SyncedProductData value)
        {
            // This field order is the wire format, and _ReadSyncedProductData_None reads the same
            // fields in the same order.
            writer.WritePackedUInt32((uint)value.ProductionId);
            writer.WritePackedUInt32((uint)value.RequiredLevel);
            writer.Write(value.Unlocked);
            writer.Write(value.ProductionTime);
            writer.WritePackedUInt32((uint)value.ProducedItemId);
            writer.Write(value.ProducedItemName);
            writer.Write(value.ProducedItemIconPath);
            writer.WritePackedUInt32((uint)value.ProducedItemAmount);
            _WriteArrayInt32_None(writer, value.RequiredItemIds);
            _WriteArrayString_None(writer, value.RequiredItemIconPaths);
            _WriteArrayInt32_None(writer, value.RequiredItemAmounts);
        }

        public static SyncedProductData _ReadSyncedProductData_None(NetworkReader reader)
        {
            // Object initializer members are evaluated in the order written, so each reader call
            // takes the next field just as the writer laid it down.
            return new SyncedProductData
            {
                ProductionId = (int)reader.ReadPackedUInt32(),
                RequiredLevel = (int)reader.ReadPackedUInt32(),
                Unlocked = reader.ReadBoolean(),
                ProductionTime = reader.ReadSingle(),
                ProducedItemId = (int)reader.ReadPackedUInt32(),
                ProducedItemName = reader.ReadString(),
                ProducedItemIconPath = reader.ReadString(),
                ProducedItemAmount = (int)reader.ReadPackedUInt32(),
                RequiredItemIds = _ReadArrayInt32_None(reader),
                RequiredItemIconPaths = _ReadArrayString_None(reader),
                RequiredItemAmounts = _ReadArrayInt32_None(reader)
            };
        }

        public static void _WriteStructProductionDataSyncList_ProductionBuilding(NetworkWriter writer, ProductionBuilding.ProductionDataSyncList value)
        {
            writer.Write((ushort)value.Count);
            for (int i = 0; i < value.Count; i++)
            {
                // Items go through the list's own SerializeItem, so their bytes follow whatever
                // the list type defines.
                value.SerializeItem(writer, value[i]);
            }
        }

        public static void _ReadStructProductionDataSyncList_ProductionBuilding(NetworkReader reader, ProductionBuilding.ProductionDataSyncList instance)
        {
            ushort count = reader.ReadUInt16();
            // The count is read first to keep the stream aligned. Clearing then makes the received
            // items replace the local contents instead of being appended to them.
            instance.Clear();
            for (int i = 0; i < count; i++)
            {
                instance.AddInternal(instance.DeserializeItem(reader));
            }
        }
    }
}

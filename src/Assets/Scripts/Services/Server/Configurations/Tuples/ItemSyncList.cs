/*
 * Syncs a list of ItemTuple values over UNet. Each item's Id and then its Value are written as
 * packed unsigned ints and read back in the same order, so the two methods must keep that order
 * matched.
 */
using UnityEngine.Networking;

using Newtonsoft.Json;

using System;

namespace DraroZo.Avatar
{
	public class ItemSyncList : SyncListStruct<ItemTuple>
	{
		public override void SerializeItem(NetworkWriter writer, ItemTuple item)
		{
			writer.WritePackedUInt32((UInt32)item.Id);
			writer.WritePackedUInt32((UInt32)item.Value);
		}

		public override ItemTuple DeserializeItem(NetworkReader reader)
		{
			ItemTuple item = new ItemTuple();
			item.Id = (int)reader.ReadPackedUInt32();
			item.Value = (int)reader.ReadPackedUInt32();

			return item;
		}
	}
}

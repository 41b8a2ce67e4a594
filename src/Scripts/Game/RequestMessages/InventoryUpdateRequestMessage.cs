/*
 * Request carrying a list of ItemTuple entries, sent as a single JSON string after the base
 * request fields.
 */
using System.Collections.Generic;
using DraroZo.Avatar;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class InventoryUpdateRequestMessage : BaseAvatarRequestMessage
    {
        /// <summary>
        /// The empty default list lets the reader construct the message before Deserialize.
        /// </summary>
        public InventoryUpdateRequestMessage() : this(new List<ItemTuple>()) { }

        public InventoryUpdateRequestMessage(List<ItemTuple> items)
        {
            Items = items;
        }

        public List<ItemTuple> Items { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(JsonConvert.SerializeObject(Items));
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            // Replaces the whole list with the one decoded from the JSON string.
            Items = JsonConvert.DeserializeObject<List<ItemTuple>>(reader.ReadString());
        }
    }
}

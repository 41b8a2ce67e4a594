/*
 * Request to change town data: an action id plus parameters keyed by TownDataParameterIdentifier,
 * sent as an int and then a JSON string after the base request fields.
 */
using System.Collections.Generic;
using DraroZo.Services.Shared;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class TownDataUpdateRequestMessage : BaseAvatarRequestMessage
    {
        public TownDataUpdateRequestMessage() : this(0, new Dictionary<TownDataParameterIdentifier, object>()) { }

        public TownDataUpdateRequestMessage(int actionId, Dictionary<TownDataParameterIdentifier, object> parameters)
        {
            ActionId = actionId;
            Parameters = parameters;
        }

        public int ActionId { get; private set; }

        public Dictionary<TownDataParameterIdentifier, object> Parameters;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(ActionId);
            writer.Write(JsonConvert.SerializeObject(Parameters));
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            ActionId = reader.ReadInt32();
            // Replaces the dictionary with the decoded one. Enum keys are read back from their
            // written names, and object values become Json.NET types such as long, double, string
            // or a JSON token.
            Parameters = JsonConvert.DeserializeObject<Dictionary<TownDataParameterIdentifier, object>>(reader.ReadString());
        }
    }
}

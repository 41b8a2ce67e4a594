/*
 * Request to change game state: an action id plus a dictionary of parameters keyed by
 * GameStateParameterIdentifier, sent after the base request fields.
 */
using System.Collections.Generic;
using DraroZo.Services.Shared.Identifiers;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class GameStateUpdateRequestMessage : BaseAvatarRequestMessage
    {
        public GameStateUpdateRequestMessage() : this(0, new Dictionary<GameStateParameterIdentifier, object>()) { }

        public GameStateUpdateRequestMessage(int actionId, Dictionary<GameStateParameterIdentifier, object> parameters)
        {
            ActionId = actionId;
            Parameters = parameters;
        }

        public int ActionId { get; private set; }

        public Dictionary<GameStateParameterIdentifier, object> Parameters;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(ActionId);
            // The whole dictionary travels as one JSON string, and Json.NET writes the enum keys
            // by their names.
            writer.Write(JsonConvert.SerializeObject(Parameters));
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            ActionId = reader.ReadInt32();
            // Values come back as whatever Json.NET picks for object, such as long, double, string
            // or a JSON token, rather than their original types.
            Parameters = JsonConvert.DeserializeObject<Dictionary<GameStateParameterIdentifier, object>>(reader.ReadString());
        }
    }
}

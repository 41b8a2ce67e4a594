/*
 * Event message carrying an integer action id and a string payload, written in that order after
 * the base fields.
 */
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class ActionPayloadEventMessage : BaseAvatarEventMessage
    {
        /// <summary>
        /// Defaults to id 0 and an empty payload so the reader can construct it before Deserialize.
        /// </summary>
        public ActionPayloadEventMessage() : this(0, string.Empty) { }

        public ActionPayloadEventMessage(int actionId, string payload)
        {
            ActionId = actionId;
            Payload = payload;
        }

        public int ActionId { get; private set; }

        public string Payload { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(ActionId);
            writer.Write(Payload);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            ActionId = reader.ReadInt32();
            Payload = reader.ReadString();
        }
    }
}

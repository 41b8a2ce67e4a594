/*
 * Base for request messages: tags them as AvatarMessageType.Request and carries a ConnectionId,
 * written right after the base fields and ahead of any subclass fields.
 */
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class BaseAvatarRequestMessage : BaseAvatarMessage
    {
        public override AvatarMessageType Type
        {
            get
            {
                return AvatarMessageType.Request;
            }
        }

        /// <summary>
        /// Used for sending the ConnectionId with the message.
        /// </summary>
        public string ConnectionId { get; private set; }

        /// <summary>
        /// No constructor sets ConnectionId, so it stays null until this is called.
        /// </summary>
        public void SetConnectionId(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(ConnectionId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            ConnectionId = reader.ReadString();
        }
    }
}

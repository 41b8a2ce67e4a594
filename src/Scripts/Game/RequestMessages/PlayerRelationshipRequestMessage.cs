/*
 * Defines a request naming a relationship action and a target tag, plus a plain response type that
 * pairs an action id with a payload string.
 */
using DraroZo.Avatar;
using DraroZo.Services.Shared;
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class PlayerRelationshipRequestMessage : BaseAvatarRequestMessage
    {
        public PlayerRelationshipRequestMessage() : this(PlayerRelationshipActionIdentifier.NONE, string.Empty) { }

        public PlayerRelationshipRequestMessage(PlayerRelationshipActionIdentifier actionId, string lanroraTag)
        {
            ActionId = actionId;
            LanroraTag = lanroraTag;
        }

        public PlayerRelationshipActionIdentifier ActionId { get; private set; }

        public string LanroraTag { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            // The enum goes out as a 32-bit int and is cast back on read, so even a value with no
            // named member round-trips.
            writer.Write((int) ActionId);
            writer.Write(LanroraTag);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            ActionId = (PlayerRelationshipActionIdentifier) reader.ReadInt32();
            LanroraTag = reader.ReadString();
        }
    }

    /// <summary>
    /// Does not derive from BaseAvatarMessage, so it has no Serialize or Deserialize of its own.
    /// </summary>
    public class PlayerRelationshipResponseMessage
    {
        public PlayerRelationshipActionIdentifier ActionId;
        public string Payload;
    }
}

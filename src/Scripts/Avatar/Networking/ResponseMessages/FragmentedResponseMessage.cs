/*
 * One piece of a larger response: a message code, a flag marking the last piece, and a byte
 * payload, written in that order after the base fields.
 */
using UnityEngine.Networking;

namespace DraroZo.Server
{
    public class FragmentedResponseMessage : BaseAvatarResponseMessage
    {
        /// <summary>
        /// The parameterless constructor lets the reader create the message before Deserialize
        /// fills it.
        /// </summary>
        public FragmentedResponseMessage() : this(AvatarMessageCode.LargeMessageClientReceived, false, new byte[0]) {}

        public FragmentedResponseMessage(AvatarMessageCode messageCode, bool complete, byte[] data)
        {
            MessageCode = messageCode;
            Complete = complete;
            Data = data;
        }

        public AvatarMessageCode MessageCode { get; private set; }

        public bool Complete { get; private set; }

        public byte[] Data { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            // The code goes out as 16 bits, so its values must fit in a short.
            writer.Write((short) MessageCode);
            writer.Write(Complete);
            writer.WriteBytesFull(Data);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            MessageCode = (AvatarMessageCode) reader.ReadInt16();
            Complete = reader.ReadBoolean();
            Data = reader.ReadBytesAndSize();
        }
    }
}

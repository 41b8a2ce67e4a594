using UnityEngine.Networking;

namespace DraroZo.Server
{
    public abstract class BaseAvatarMessage : MessageBase
    {
        /// <summary>
        /// Used for identifying the type of message.
        /// </summary>
        public abstract AvatarMessageType Type { get; }
    }
}

/*
 * Tags every event message with AvatarMessageType.Event so receivers can tell its category.
 */
namespace DraroZo.Server
{
    public class BaseAvatarEventMessage : BaseAvatarMessage
    {
        public override AvatarMessageType Type
        {
            get
            {
                return AvatarMessageType.Event;
            }
        }
    }
}

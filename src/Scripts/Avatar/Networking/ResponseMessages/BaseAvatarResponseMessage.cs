/*
 * Tags every response message with AvatarMessageType.Response so receivers can tell its category.
 */
namespace DraroZo.Server
{
    public class BaseAvatarResponseMessage : BaseAvatarMessage
    {
        public override AvatarMessageType Type
        {
            get
            {
                return AvatarMessageType.Response;
            }
        }
    }
}

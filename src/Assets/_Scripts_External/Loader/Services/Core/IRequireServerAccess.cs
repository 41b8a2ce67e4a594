using DraroZo.Server;
using UnityEngine.Networking;

namespace DraroZo.Services
{
    /// <summary>
    /// Requires the consuming service to implement IService and to request using the enabled services parameter.
    /// </summary>
    public interface IRequireServerAccess : IService
    {
        //--- Implementing will make the ClientManager aware of the provided codes ---
        AvatarMessageCode[] MessageCodes { get; }

        //--- Implementing will allow use of the MessageReferenceTypes and handle incoming messages ---
        void HandleMessage(AvatarMessageCode code, NetworkMessage msg);
        void HandleMessage(AvatarMessageCode code, string serializedData);
    }
}

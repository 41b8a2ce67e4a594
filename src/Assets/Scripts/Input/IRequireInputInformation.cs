using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Marks an interactable that gets the input information of the interaction on the server (e.g. where the lure was thrown)
    /// </summary>
    public interface IRequireInputInformation
    {
        /// <summary>
        /// Called with the sender's network identity and the data captured for its input.
        /// </summary>
        void SetInputInformation(NetworkIdentity sender, InputInformationData data);
    }
}

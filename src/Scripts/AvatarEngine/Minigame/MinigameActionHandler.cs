/*
 * Client-side sender of minigame enter and exit requests. SetupAsLocalClient stores this handler
 * in _minigameActionHandler, and each public method forwards to a Command method, which runs on
 * the server.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class MinigameActionHandler : BaseActionHandler
    {
        // ***** PUBLIC/PROTECTED METHODS *****

        protected override void Awake()
        {

        }

        protected override void SetupAsLocalClient()
        {
            _minigameActionHandler = this;
        }

        public void EnterMinigame(NetworkIdentity target, int spot)
        {
            // Sends this handler's own _networkIdentity as the sender, whereas ExitMinigame takes
            // the sender from its caller.
            CmdEnterMinigame(target, _networkIdentity, spot);
        }

        [Command]
        private void CmdEnterMinigame(NetworkIdentity target, NetworkIdentity sender, int spot)
        {
        }

        public void ExitMinigame(NetworkIdentity target, NetworkIdentity sender, int spot)
        {
            CmdExitMinigame(target, sender, spot);
        }

        [Command]
        private void CmdExitMinigame(NetworkIdentity target, NetworkIdentity sender, int spot)
        {
        }
    }
}

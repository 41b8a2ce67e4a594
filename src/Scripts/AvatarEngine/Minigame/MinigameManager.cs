/*
 * Keeps a lookup of the scene's minigames by identifier and relays enter and exit events from the
 * server to every client through ClientRpc calls. Each RPC calls a virtual handler that subclasses
 * can override. Init fills the lookup from every BaseMinigame found in the scene.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    public class MinigameManager : NetworkedAvatarMonoBehaviour
    {
        // All the currently spawned minigames in the scene
        Dictionary<string, BaseMinigame> _minigameLookup = new Dictionary<string, BaseMinigame>();

        protected override void OnClientUpdate()
        {

        }

        protected override void OnServerUpdate()
        {

        }

        protected override void SetupAsClient(bool localClientReady)
        {

        }

        protected override void SetupAsLocalClient()
        {

        }

        protected override void SetupAsServer()
        {
            Debug.Log("MINIGAMEMANAGER -- SETUP AS SERVER");
        }

        public void Init()
        {
            Debug.Log("MINIGAMEMANAGER -- INIT");
            // The field initializer already creates the dictionary, so this only matters if it was
            // set to null.
            if(_minigameLookup == null)
            {
                _minigameLookup = new Dictionary<string, BaseMinigame>();
            }

            foreach (BaseMinigame minigame in FindObjectsOfType<BaseMinigame>())
            {
                Debug.Log("MINIGAMEMANAGER -- FOUND MINIGAME - ADDING TO LOOKUP");
                // Dictionary.Add throws on a duplicate identifier, so two minigames with the same
                // Identifier, or a second Init call without clearing, raise an ArgumentException.
                _minigameLookup.Add(minigame.Identifier, minigame);
            }
        }

        public void EnterMinigame(NetworkIdentity sender, MinigameSpot spot)
        {
            Debug.Log("MINIGAMEMANAGER -- ENTER");
            // Only the spot's Id goes over the network, not the MinigameSpot object itself.
            RpcEnterMinigame(sender, spot.Id);
        }

        public void ExitMinigame(NetworkIdentity sender)
        {
            Debug.Log("MINIGAMEMANAGER -- EXIT");
            RpcExitMinigame(sender);
        }

        public Vector3 GetClientTapPositionOnServer()
        {
            return Vector3.zero;
        }

        [ClientRpc]
        private void RpcEnterMinigame(NetworkIdentity sender, int spot)
        {
            // Runs on each client and hands off to the virtual handler, so subclasses decide what
            // entering means there.
            HandleRpcEnterMinigame(sender, spot);
        }

        protected virtual void HandleRpcEnterMinigame(NetworkIdentity sender, int spot)
        {

        }

        [ClientRpc]
        private void RpcExitMinigame(NetworkIdentity sender)
        {
            // Runs on each client; subclasses react by overriding HandleRpcExitMinigame.
            HandleRpcExitMinigame(sender);
        }

        protected virtual void HandleRpcExitMinigame(NetworkIdentity sender)
        {
        }
    }
}

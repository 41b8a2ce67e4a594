using System;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    /// <summary>
    /// This monobehaviour is used to handle action that cannot be handled from
    /// temporary objects that are the onboarding curtains and that hide characters.
    /// </summary>
    public class OnboardingActionHandler : NetworkedAvatarMonoBehaviour
    {
        /// <summary>
        /// Callback to be called after handling an action initiated from the client.
        /// </summary>
        private Action _setActiveQuestIdCallback;

        /// <summary>
        /// Callback to be called after handling an action initiated from the client.
        /// </summary>
        private Action _startQuestOnNpcCallback;

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            _setActiveQuestIdCallback = null;
            _startQuestOnNpcCallback = null;
        }

        protected override void OnClientUpdate()
        {
        }

        protected override void OnServerUpdate()
        {
        }

        /// <summary>
        /// Setup this instance as a network client for itself.
        /// </summary>
        /// <param name="localClientReady">If set to <c>true</c> local client ready.</param>
        protected override void SetupAsClient(bool localClientReady)
        {
        }

        /// <summary>
        /// Setup local client in this instance locally.
        /// </summary>
        protected override void SetupAsLocalClient()
        {
            _onboardingActionHandler = this;
        }

        /// <summary>
        /// Setup this instance as a network server for other clients.
        /// </summary>
        protected override void SetupAsServer()
        {
        }

        /// <summary>
        /// Sets the active quest identifier.
        /// </summary>
        /// <param name="questId">Quest identifier.</param>
        /// <param name="callback">Callback.</param>
        public void SetActiveQuestId(OnboardingQuestIdentifier questId, Action callback = null)
        {
            _setActiveQuestIdCallback = callback;

            CmdSetActiveQuestId((int)questId, _networkIdentity);
        }

        /// <summary>
        /// Starts the quest on NPC.
        /// </summary>
        /// <param name="characterId">Character identifier.</param>
        /// <param name="questId">Quest identifier.</param>
        /// <param name="callback">Callback.</param>
        public void StartQuestOnNPC(CharacterIdentifier characterId, int questId, Action callback = null)
        {
            _startQuestOnNpcCallback = callback;

            CmdStartQuestOnNPC((int)characterId, questId, _networkIdentity);
        }

        /// <summary>
        /// Handles the set active quest identifier command from the client.
        /// </summary>
        /// <param name="questId">Quest identifier.</param>
        /// <param name="sender">Sender.</param>
        [Command]
        private void CmdSetActiveQuestId(int questId, NetworkIdentity sender)
        {
        }

        /// <summary>
        /// Handles the start quest in NPC Command from the client.
        /// </summary>
        /// <param name="characterId">Character identifier.</param>
        /// <param name="questId">Quest identifier.</param>
        /// <param name="sender">Sender.</param>
        [Command]
        private void CmdStartQuestOnNPC(int characterId, int questId, NetworkIdentity sender)
        {
        }

        /// <summary>
        /// Target invoke to force the client callback.
        /// </summary>
        /// <param name="connection">Connection.</param>
        [TargetRpc]
        private void TargetInvokeSetActiveQuestIdCallback(NetworkConnection connection)
        {
            if (_setActiveQuestIdCallback != null)
            {
                _setActiveQuestIdCallback();

                _setActiveQuestIdCallback = null;
            }
        }

        /// <summary>
        /// Target invoke to force the client callback.
        /// </summary>
        /// <param name="connection">Connection.</param>
        [TargetRpc]
        private void TargetInvokeStartQuestOnNPCCallback(NetworkConnection connection)
        {
            if (_startQuestOnNpcCallback != null)
            {
                _startQuestOnNpcCallback();

                _startQuestOnNpcCallback = null;
            }
        }
    }
}

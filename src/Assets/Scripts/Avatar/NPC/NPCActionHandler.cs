/*
 * Sends a local player's NPC requests to the server as commands, each carrying the target NPC's
 * network identity, the sender's own identity and any enum value cast to int. Before sending, a
 * request stores its optional callback in the slot for that kind of request. A matching target RPC
 * later runs that callback on this client once and empties the slot. Each kind has one slot, so a
 * second request of that kind made before its RPC arrives replaces the first callback.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using DraroZo;
using UnityEngine.SceneManagement;

namespace DraroZo.Avatar
{
    public class NPCActionHandler : NetworkedAvatarMonoBehaviour
    {
        /// <summary>
        /// Each request kind has one slot that holds its pending callback until the target RPC runs
        /// it, and null means nothing is pending.
        /// </summary>
        private Action _changeBehaviourCallback;

        private Action _immediateStartChatCallback;

        private Action _handleAnswerCallback;

        private Action _immediateOnboardingCallback;
        
        private Action _interactionOnboardingCallback;

        private Action _chatBubbleTriggeredCallback;

        /// <summary>
        /// Starts every slot empty, so an RPC that arrives before any request finds null and does
        /// nothing.
        /// </summary>
        void Awake()
        {
            _changeBehaviourCallback = null;
            _immediateStartChatCallback = null;
            _handleAnswerCallback = null;
            _immediateOnboardingCallback = null;
            _interactionOnboardingCallback = null;
            _chatBubbleTriggeredCallback = null;
        }

        protected override void OnClientUpdate() { }

        protected override void OnServerUpdate() { }

        protected override void SetupAsClient(bool localClientReady) { }

        /// <summary>
        /// Only the locally owned instance registers itself in the inherited _npcActionHandler
        /// field, because the server and non-local setup methods leave it untouched.
        /// </summary>
        protected override void SetupAsLocalClient()
        {
            _npcActionHandler = this;
        }

        protected override void SetupAsServer() { }

        public void ChangeBehaviour(NPC npc, NPCBehaviourIdentifier behaviourId, bool ignoreBehaviourCheck = false, System.Action callback = null)
        {
            // A null NPC returns early, so the callback already in the slot stays in place and no
            // command is sent.
            if(npc != null)
            {
                _changeBehaviourCallback = callback;
                // The behaviour enum is cast to int for the command, so a behaviour with value 3
                // is sent as 3, and ignoreBehaviourCheck is passed on unchanged.
                CmdChangeBehaviour(npc.NetworkIdentity, (int)behaviourId, _networkIdentity, ignoreBehaviourCheck);
            }
        }

        /// <summary>
        /// Stores two callbacks before sending a single command, so one request can be answered
        /// later by two separate RPCs, one for each callback.
        /// </summary>
        public void BeginOnboardingBehaviour(NPC npc, Action immediateOnboardingCallback, Action interactionOnboardingCallback)
        {
            if(npc != null)
            {
                _immediateOnboardingCallback = immediateOnboardingCallback;
                _interactionOnboardingCallback = interactionOnboardingCallback;
                CmdBeginOnboardingBehaviour(npc.NetworkIdentity, _networkIdentity);
            }
        }

        public void StartChat(NPC npc, int chatEntryId, Action immediateStartChatCallback = null)
        {
            if(npc != null)
            {
                _immediateStartChatCallback = immediateStartChatCallback;
                CmdStartChat(npc.NetworkIdentity, chatEntryId, _networkIdentity);
            }
        }

        public void TriggerChatBubble(NPC npc, int chatEntryId, Action chatBubbleTriggeredCallback = null)
        {
            if (npc != null)
            {
                _chatBubbleTriggeredCallback = chatBubbleTriggeredCallback;
                CmdTriggerChatBubble(npc.NetworkIdentity, chatEntryId, _networkIdentity);
            }
        }

        /// <summary>
        /// Takes no NPC and stores no callback, and only the sender's identity is sent.
        /// </summary>
        public void HandleChatInput()
        {
            CmdHandleChatInput(_networkIdentity);
        }

        public void HandleAnswer(NPC npc, NPCAnswerIdentifier answerId, bool handleOnHandleAnswerCallback, Action callback = null)
        {
            if(npc != null)
            {
                _handleAnswerCallback = callback;
                // handleOnHandleAnswerCallback is passed to the command as given and is not used
                // on this side.
                CmdHandleAnswer(npc.NetworkIdentity, (int)answerId, handleOnHandleAnswerCallback, _networkIdentity);
            }
        }

        #region Commands
        [Command]
        void CmdChangeBehaviour(NetworkIdentity target, int behaviourId, NetworkIdentity sender, bool ignoreBehaviourCheck)
        {
        }

        [Command]
        void CmdBeginOnboardingBehaviour(NetworkIdentity target, NetworkIdentity sender)
        {
        }

        [Command]
        void CmdHandleChatInput(NetworkIdentity sender)
        {
        }

        [Command]
        void CmdStartChat(NetworkIdentity target, int chatEntryId, NetworkIdentity sender)
        {
        }

        [Command]
        void CmdTriggerChatBubble(NetworkIdentity target, int chatEntryId, NetworkIdentity sender)
        {
        }

        [Command]
        void CmdHandleAnswer(NetworkIdentity target, int answerId, bool handleOnHandleAnswerCallback, NetworkIdentity sender)
        {
        }
        #endregion

        #region Ask Server Player RPCs
        /// <summary>
        /// Target RPCs run on this owning client, and each one invokes its slot's callback only
        /// when a callback is set, so a repeated RPC after the slot is cleared does nothing.
        /// </summary>
        [TargetRpc]
        void TargetInvokeChangeBehaviourCallback(NetworkConnection connection)
        {
            if(_changeBehaviourCallback != null)
            {
                _changeBehaviourCallback();
                // The slot is cleared after the callback returns, so a callback that starts a new
                // request of this kind also loses the callback it just stored.
                _changeBehaviourCallback = null;
            }
        }

        [TargetRpc]
        void TargetInvokeImmediateOnboardingCallback(NetworkConnection connection)
        {
            if (_immediateOnboardingCallback != null)
            {
                _immediateOnboardingCallback();
                _immediateOnboardingCallback = null;
            }
        }

        [TargetRpc]
        void TargetInvokeInteractionOnboardingCallback(NetworkConnection connection)
        {
            if (_interactionOnboardingCallback != null)
            {
                _interactionOnboardingCallback();
                _interactionOnboardingCallback = null;
            }
        }

        [TargetRpc]
        void TargetInvokeImmediateStartChatCallback(NetworkConnection connection)
        {
            if(_immediateStartChatCallback != null)
            {
                _immediateStartChatCallback();
                _immediateStartChatCallback = null;
            }
        }

        [TargetRpc]
        void TargetInvokeHandleAnswerCallback(NetworkConnection connection)
        {
            if(_handleAnswerCallback != null)
            {
                _handleAnswerCallback();
                _handleAnswerCallback = null;
            }
        }

        [TargetRpc]
        void TargetInvokeChatBubbleTriggeredCallback(NetworkConnection connection)
        {
            if (_chatBubbleTriggeredCallback != null)
            {
                _chatBubbleTriggeredCallback();
                _chatBubbleTriggeredCallback = null;
            }
        }

        #endregion
    }
}

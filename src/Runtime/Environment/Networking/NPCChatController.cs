/*
 * Runs the client side of an NPC conversation driven by server target RPCs. StartChat stores an
 * end callback and asks the NPC action handler to begin. The server reaches this client through
 * the three Call methods, each of which writes a hash id, this object's netId and any payload. The
 * static constructor ties each hash id to an invoker that reads the payload back and calls the
 * matching TargetHandle method. ChatBegun frames the NPC and installs a full-screen click blocker
 * whose clicks advance the dialogue, paced by _inputIgnoreTimer; ChatEnded removes the blocker and
 * runs the stored callback once.
 */
using System;
using System.Collections.Generic;
using DraroZo.Inventory;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
   
    public class NPCChatController : NetworkedAvatarMonoBehaviour
    {
        private class OngoingNPCChat
        {
            public NetworkIdentity Player;
            
            public NPC NPC;

            public NPCChatConfigData CurrentChatStep;
            
            public Action ServerSideChatEndedCallback;
        }

        /// <summary>
        /// Seconds during which clicks are ignored after a chat begins, after each line arrives and
        /// after each accepted click.
        /// </summary>
        private const float DIALOGUE_INPUT_IGNORE_DURATION = 1.0f;

        private LanroraLogger _logger = new LanroraLogger(typeof(NPCChatController));

        private Action _chatEndedCallback;

        /// <summary>
        /// Set when the server reports that a chat has begun and cleared when it ends.
        /// NPCChatActive and the per-frame camera framing both depend on it.
        /// </summary>
        private NPC _currentChattingNPC;

        private float _inputIgnoreTimer = 0;
        public bool NPCChatActive => _currentChattingNPC != null;

        // ==============
        // Update Methods
        // ==============
        
        protected override void OnClientUpdate()
        {
            // Keeps the NPC and the player framed every frame while chatting, without the initial
            // smoothing used when the chat begins.
            if (_currentChattingNPC != null)
            {
                PositionCameraForChat(false);
            }

            if (_inputIgnoreTimer > 0)
            {
                // Counts down by frame time. A click is accepted once the timer is zero or below,
                // roughly one second after it was set to 1.0.
                _inputIgnoreTimer -= Time.deltaTime;
            }
        }

        // ===================
        // Cutscene Controller
        // ===================
        
        protected override void SetupAsClient(bool localClientReady)
        {
        }

        protected override void SetupAsLocalClient()
        {
        }
        
        /// <summary>
        /// Does nothing without an NPC action handler. A chat that is already active with a
        /// callback is only logged, and the new callback replaces the stored one.
        /// </summary>
        public void StartChat(NPC npc, int chatEntryId, Action chatEndedCallback = null)
        {
            if (_npcActionHandler == null)
            {
                return;
            }
            
            if (_currentChattingNPC != null &&
                _chatEndedCallback != null)
            {
                _logger.ErrorFormat("Attempting to initiate NPC Chat while one is already active.");
            }

            _chatEndedCallback = chatEndedCallback;
            _npcActionHandler.StartChat(npc, chatEntryId);
        }

        private void PositionCameraForChat(bool initialSmooth)
        {
            if (_currentChattingNPC == null ||
                _cameraManager == null)
            {
                return;
            }

            // The camera manager receives the NPC's position and the local player's position, in
            // that order.
            List<Vector3> viewPoints = new List<Vector3>(2);

            viewPoints.Add(_currentChattingNPC.transform.position);
            viewPoints.Add(_playerSpawner.Player.transform.position);
            
            _cameraManager.PanCameraToViewPoints(viewPoints, initialSmooth);
        }

        [TargetRpc]
        private void TargetHandleChatBegun(NetworkConnection connection, NetworkIdentity npc)
        {
            if (_npcManager == null ||
                _clickBlockerController == null ||
                _npcActionHandler == null)
            {
                _logger.ErrorFormat("Unable to handle Chat Begun. Dependencies are missing.");
                return;
            }

            // If the object is found, it must carry an NPC component. If nothing is found,
            // _currentChattingNPC keeps its earlier value, and the error below fires only when
            // that value is also null.
            GameObject remoteNPC = ClientScene.FindLocalObject(npc.netId);

            if (remoteNPC != null)
            {
                _currentChattingNPC = remoteNPC.GetComponent<NPC>();
            }

            if (_currentChattingNPC == null)
            {
                _logger.ErrorFormat("Unable to handle Chat Begun. NPC missing from scene.");
                return;
            }

            if (_inputController != null)
            {
                _inputController.HandleInteraction(_currentChattingNPC);
            }

            _playerSpawner.Player.MoveTo(_currentChattingNPC.transform.position, 5);

            PositionCameraForChat(true);

            if (_panelManager != null)
            {
                _panelManager.ShowDefaultPanel();
            }

            if (_uifxManager != null)
            {
                _uifxManager.ToggleVignette(true);
            }

            // Armed before the blocker is registered, so clicks in the first second do not advance
            // the dialogue.
            _inputIgnoreTimer = DIALOGUE_INPUT_IGNORE_DURATION;

            // While this is registered, clicks anywhere come here. Each accepted click re-arms the
            // window and asks the action handler for the next step.
            _clickBlockerController.RegisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN, () =>
            {
                if (_inputIgnoreTimer <= 0)
                {
                    _inputIgnoreTimer = DIALOGUE_INPUT_IGNORE_DURATION;
                    _npcActionHandler.HandleChatInput();
                }
            });
        }

        [TargetRpc]
        private void TargetHandleChatUpdated(NetworkConnection connection, string message)
        {
            // A new line restarts the ignore window, so it is not clicked past at once. The bubble
            // and the sound apply only if an NPC is current.
            _inputIgnoreTimer = DIALOGUE_INPUT_IGNORE_DURATION;
            
            if (_currentChattingNPC != null)
            {
                _currentChattingNPC.OverrideLocalChatBubble(message);
                _currentChattingNPC.PlayInteractSound();
            }
        }

        [TargetRpc]
        private void TargetHandleChatEnded(NetworkConnection connection)
        {
            // Returns before any teardown, so the vignette, blocker, NPC and callback stay as they
            // were.
            if (_clickBlockerController == null)
            {
                _logger.ErrorFormat("Unable to handle Chat Ended. Dependencies are missing.");
                return;
            }

            if (_uifxManager != null)
            {
                _uifxManager.ToggleVignette(false);
            }

            _clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.FULL_SCREEN);

            if (_currentChattingNPC != null)
            {
                _currentChattingNPC.DisableLocalChatBubble();
                _currentChattingNPC = null;
            }

            if (_chatEndedCallback != null)
            {
                // The callback is copied and the field cleared before it is invoked. It therefore
                // runs once, and a StartChat made inside it can store a new callback without that
                // callback being wiped.
                Action chatEndedCallback = _chatEndedCallback;

                _chatEndedCallback = null;

                chatEndedCallback();
            }
        }
        
        // =================
        // Server Setup
        // =================

        protected override void SetupAsServer()
        {
        }
        
        // =================
        // Server Update
        // =================

        protected override void OnServerUpdate()
        {
        }
        
        /// <summary>
        /// Same gating as the click-blocker lambda in TargetHandleChatBegun.
        /// </summary>
        private void HandleClickDuringChat()
        {
            if (_inputIgnoreTimer <= 0)
            {
                _inputIgnoreTimer = DIALOGUE_INPUT_IGNORE_DURATION;
                _npcActionHandler.HandleChatInput();
            }
        }

        // ===================
        // UNet Implementation
        //
        // (Autogenerated by
        //  UNET Weaver)
        // ===================
        
        private void UNetVersion()
        {
        }

        /// <summary>
        /// Refuses to run unless a client is active. It reads the payload in the order
        /// CallTargetHandleChatBegun wrote it and passes ClientScene.readyConnection as the
        /// connection.
        /// </summary>
        protected static void InvokeRpcTargetHandleChatBegun(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object) "TargetRPC TargetHandleChatBegun called on server.");
                return;
            }

            ((NPCChatController) obj).TargetHandleChatBegun(ClientScene.readyConnection, reader.ReadNetworkIdentity());
        }
        
        protected static void InvokeRpcTargetHandleChatUpdated(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object) "TargetRPC TargetHandleChatUpdated called on server.");
                return;
            }

            ((NPCChatController) obj).TargetHandleChatUpdated(ClientScene.readyConnection, reader.ReadString());
        }
        
        protected static void InvokeRpcTargetHandleChatEnded(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object) "TargetRPC TargetHandleChatEnded called on server.");
                return;
            }

            ((NPCChatController) obj).TargetHandleChatEnded(ClientScene.readyConnection);
        }

        /// <summary>
        /// Logs and sends nothing when no server is active or when the connection is a local
        /// connection to the server.
        /// </summary>
        public void CallTargetHandleChatBegun(NetworkConnection connection, NetworkIdentity npc)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object) "TargetRPC Function TargetHandleChatBegun called on client.");
            }
            else if (connection is ULocalConnectionToServer)
            {
                Debug.LogError((object) "TargetRPC Function TargetHandleChatBegun called on connection to server");
            }
            else
            {
                // Layout: two short header values, the packed hash id registered in the static
                // constructor, this object's netId, then the payload.
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short) 0);
                writer.Write((short) 2);
                writer.WritePackedUInt32((uint) kTargetRpcTargetHandleChatBegun);
                writer.Write(GetComponent<NetworkIdentity>().netId);
                writer.Write(npc);
               
                // Sent on channel 0 under the method's name.
                SendTargetRPCInternal(connection, writer, 0, "TargetHandleChatBegun");
            }
        }
        
        public void CallTargetHandleChatUpdated(NetworkConnection connection, string message)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object) "TargetRPC Function TargetHandleChatUpdated called on client.");
            }
            else if (connection is ULocalConnectionToServer)
            {
                Debug.LogError((object) "TargetRPC Function TargetHandleChatUpdated called on connection to server");
            }
            else
            {
                // Same layout, with the message string as the payload that
                // InvokeRpcTargetHandleChatUpdated reads back.
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short) 0);
                writer.Write((short) 2);
                writer.WritePackedUInt32((uint) kTargetRpcTargetHandleChatUpdated);
                writer.Write(GetComponent<NetworkIdentity>().netId);
                writer.Write(message);
               
                SendTargetRPCInternal(connection, writer, 0, "TargetHandleChatUpdated");
            }
        }
        
        public void CallTargetHandleChatEnded(NetworkConnection connection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object) "TargetRPC Function TargetHandleChatEnded called on client.");
            }
            else if (connection is ULocalConnectionToServer)
            {
                Debug.LogError((object) "TargetRPC Function TargetHandleChatEnded called on connection to server");
            }
            else
            {
                // Same layout, with no payload after the netId.
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short) 0);
                writer.Write((short) 2);
                writer.WritePackedUInt32((uint) kTargetRpcTargetHandleChatEnded);
                writer.Write(GetComponent<NetworkIdentity>().netId);
             
                SendTargetRPCInternal(connection, writer, 0, "TargetHandleChatEnded");
            }
        }
        
        /// <summary>
        /// Each hash id must equal the one its Call method writes, or the invoker cannot be found.
        /// The static fields are set here, before any instance can send.
        /// </summary>
        static NPCChatController()
        {
            kTargetRpcTargetHandleChatBegun = 394887329;
            RegisterRpcDelegate(typeof(NPCChatController), kTargetRpcTargetHandleChatBegun, InvokeRpcTargetHandleChatBegun);
            
            kTargetRpcTargetHandleChatUpdated = 1523865151;
            RegisterRpcDelegate(typeof(NPCChatController), kTargetRpcTargetHandleChatUpdated, InvokeRpcTargetHandleChatUpdated);
            
            kTargetRpcTargetHandleChatEnded = 397922622;
            RegisterRpcDelegate(typeof(NPCChatController), kTargetRpcTargetHandleChatEnded, InvokeRpcTargetHandleChatEnded);
            
            NetworkCRC.RegisterBehaviour("NPCChatController", 0);
        }

        private static int kTargetRpcTargetHandleChatBegun;
        
        private static int kTargetRpcTargetHandleChatUpdated;
        
        private static int kTargetRpcTargetHandleChatEnded;

        // ==================
        // Network Sync Overrides
        // ==================
        
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Adds no fields of its own: result stays false, so the return reports only whether
            // the base wrote anything.
            bool result = false;

            bool baseWriten = base.OnSerialize(writer, forceAll);

            return result || baseWriten;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Only the base reads, matching OnSerialize, which writes nothing extra.
            base.OnDeserialize(reader, initialState);

        }
    }
}

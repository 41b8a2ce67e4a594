using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class NPCChatPanel : BasePanel
    {
        [SerializeField] private Image _NPCImage;
        [SerializeField] private TextMeshProUGUI _NPCName;
        [SerializeField] private TextMeshProUGUI _message;
        [SerializeField] private Button[] _buttons;

        private bool _dialogViewed;
        private bool _skippable;
        private NPC _npc;
        private NPCChatConfigData _chatEntry;

        #region MONOBEHAVIOUR FUNCTIONS
        
        private void Awake()
        {
            DeactivateAllButtons();
        }

        #endregion // MONOBEHAVIOUR FUNCTIONS

        #region BASE PANEL INTERFACE

        public override void Setup()
        {
            base.Setup();

            if (!_skippable)
            {
                SetupClickBlockers();
            }
        }
        #endregion // BASE PANEL INTERFACE

        public void Setup(NPC npc, int npcChatEntryId, bool skippable)
        {
            if (_config != null)
            {
                _chatEntry = _config.GetNPCChatEntry(npcChatEntryId);
            }

            _npc = npc;
            if (_playerSpawner != null && _playerSpawner.Player != null && _npc != null)
            {
                _playerSpawner.Player.transform.LookAt(_npc.transform.position);
            }
            
            _skippable = skippable;
            SetupMessage();

            DisableClickBlockers();
            
            if (!_panelManager.PanelFullscreenHandler.IsFullscreen)
            {
                _dialogViewed = true;
                if (!_skippable)
                {
                    SetupClickBlockers();
                }
            }
            else
            {
                _dialogViewed = false;
                PanelFullscreenHandler.FullscreenStateChanged += OnFullscreenStateChanged;
            }
        }

        private void SetupClickBlockers()
        {
            if (_inputController != null)
            {
                _inputController.BlockWorldInput(this);
            }
            else
            {
                Debug.LogError("Input Controller not found when initializing NPC Chat. This may lead to undefined behaviour.");
            }

            if (_uifxManager != null)
            {
                _uifxManager.ToggleVignette(true);
            }

            if (_clickBlockerController != null)
            {
                _clickBlockerController.RegisterClickBlockingBehaviour(this, ClickBlockerIdentifier.PANEL_CONTROLS);
            }
            else
            {
                Debug.LogError("Click Blocker Controller not found when initializing NPC Chat. This may lead to undefined behaviour.");
            }
        }

        private void DisableClickBlockers()
        {
            if (_inputController != null)
            {
                _inputController.UnblockWorldInput(this);
            }

            if (_uifxManager != null)
            {
                _uifxManager.ToggleVignette(false);
            }

            if (_clickBlockerController != null)
            {
                _clickBlockerController.UnregisterClickBlockingBehaviour(this, ClickBlockerIdentifier.PANEL_CONTROLS);
            }

            PanelFullscreenHandler.FullscreenStateChanged -= OnFullscreenStateChanged;
        }

        /// <summary>
        /// Sets up the name and portrait of the NPC.
        /// </summary>
        private void SetupNPCInfo()
        {
            if (_config == null || _npc == null)
            {
                return;
            }

            var npcConfig = _config.GetNPC(_npc.CharacterIdentifier);
            if (npcConfig != null)
            {
                UIUtils.SetText(_NPCName, npcConfig.Name);
            }

            var avatarConfig = _config.GetAvatarForCharacter(_npc.CharacterIdentifier);
            if (avatarConfig != null)
            {
                UIUtils.SetSprite(_NPCImage, avatarConfig.LargeAvatarIconPath);
            }
        }

        /// <summary>
        /// Parses a chat message for special tags and converts them to their appropriate counterparts.
        /// </summary>
        /// <param name="message">The message to parse.</param>
        /// <returns>A formatted string representation of the message.</returns>
        private string ParseMessage(string message)
        {
            string newMessage = string.Empty;
            
            // Split them into segments
            string[] parts = Regex.Split(message, @"(\<[^\>]+)\>");
            
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("<"))
                {
                    string partID = parts[i].Substring(1);
                    switch (partID)
                    {
                        case "request_value":
                        case "request_item":
                        case "offer_value":
                        case "offer_item":
                            // These values are not intended to be parsed here, and should never be present when messages are checked.
                            // They will always be present when generating a new Chat Message, however.
                            // Items are not yet implemented into the chat system.
                            Debug.LogError("Invalid message tag");
                            break;
                        case "player_name":
                            if (_playerDataService != null && !string.IsNullOrEmpty(_playerDataService.PlayerName))
                            {
                                newMessage += _playerDataService.PlayerName;
                            }
                            else
                            {
                                newMessage += "<PLAYER_NAME_NOT_FOUND>";
                            }
                            break;
                        default:
                            newMessage += "<" + partID + ">";
                            break;
                    }
                }
                else
                {
                    newMessage += parts[i];
                }
            }

            return newMessage;
        }

        private void SetupMessage()
        {
            SetupNPCInfo();
            UIUtils.SetText(_message, ParseMessage(_chatEntry.Message));
            DeactivateAllButtons();
        }

        /// <summary>
        /// Clears all User Interface buttons and disables them.
        /// </summary>
        private void DeactivateAllButtons()
        {
            if (_buttons != null)
            {
                for (int i = 0; i < _buttons.Length; i++)
                {
                    _buttons[i].RemoveAllActions();
                    _buttons[i].SetGameObjectActive(false);
                }
            }
        }

        /// <summary>
        /// Changes the dialog window from one message to the specified ChatEntry
        /// </summary>
        /// <param name="chatEntry"></param>
        private void ChangeMessage(int chatEntry)
        {
            if (_config != null)
            {
                _chatEntry = _config.GetNPCChatEntry(chatEntry);
            }
            SetupMessage();
        }

        /// <summary>
        /// Closes the dialog window and accepts the NPC's proposition.
        /// </summary>
        private void Accept()
        {
            CloseDialog(NPCAnswerIdentifier.ACCEPT);
        }

        /// <summary>
        /// Closes the dialog window and declines the NPC's proposition.
        /// </summary>
        private void Decline()
        {
            CloseDialog(NPCAnswerIdentifier.DECLINE);
        }

        private void HandleClose()
        {
            HandleAnswer(NPCAnswerIdentifier.NONE);
        }

        private void CloseDialog(NPCAnswerIdentifier answerId)
        {
            HandleAnswer(answerId);
        }

        private void HandleNPCHandledAnswer()
        {
            // Unblock world input
            DisableClickBlockers();

            // If no dialog panel is shown - show default panel
            if (_panelManager != null && _panelManager.CurrentPanelId == PanelViewIdentifier.NPC_CHAT_DIALOG)
            {
                _panelManager.ShowDefaultPanel(true);
            }
        }

        #region EVENT HANDLING

        public override void Close()
        {
            base.Close();

            DisableClickBlockers();
        }

        ///<summary> This panel only gets hidden by other panels awkwardly showing in front of it. In this case, we don't want to show the next chat if the player is doing other things. </summary>
        public override void HandleHidden()
        {
            base.HandleHidden();

            // Remove NPC
            HandleAnswer(NPCAnswerIdentifier.IGNORE);
        }

        private void OnFullscreenStateChanged(bool isFullscreen)
        {
            if (!isFullscreen)
            {
                _dialogViewed = true;
                if (!_skippable)
                {
                    SetupClickBlockers();
                }
            }
        }

        #endregion // EVENT HANDLING

        private void HandleAnswer(NPCAnswerIdentifier answerId)
        {
            if (_npc != null && _npcActionHandler != null)
            {
                _npcActionHandler.HandleAnswer(_npc, answerId, _dialogViewed, HandleNPCHandledAnswer);
                _npc = null;
            }
        }
    }
}

/*
 * An idle-state panel with an emoji picker and a chat input bar. Setup binds the emoji selection
 * to SendEmoji. It also shows the content group only while the player data service is absent. A
 * chosen emoji goes straight to the town chat as its id, but only when it is unlocked and the chat
 * service is present. Closing the panel clears the chat input field.
 */
using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    using UI;

    public class IdlePanel : BasePanel
    {
        // ----------------------------------------------
        // Serialized Fields
        // ----------------------------------------------

        [SerializeField]
        private GameObject _contentGroup;
        [SerializeField]
        private ChatInputBar _chatInputBar;
        [SerializeField]
        private EmojiContainer _emojiContainer;

        // ----------------------------------------------
        // Protected and Private Members
        // ----------------------------------------------

        private bool _isTyping;

        // ----------------------------------------------
        // Setup Methods
        // ----------------------------------------------

        public override void Setup()
        {
            base.Setup();

            // Emojis
            if (_emojiContainer != null)
            {
                // The container calls SendEmoji with the picked emoji's data and whether it is
                // unlocked.
                _emojiContainer.Setup(true, SendEmoji);
            }

            // Enabling content during services are unavailable
            if (_playerDataService != null)
                _contentGroup.SetGameObjectActive(false);
            else
                _contentGroup.SetGameObjectActive(true);

            // The typing flag is reset on every Setup.
            _isTyping = false;
        }

        public override void Close()
        {
            base.Close();
            // The input is cleared after the base close runs, and only when a chat bar is
            // assigned.
            if (_chatInputBar != null) _chatInputBar.EmptyInputField();
        }

        // ----------------------------------------------
        // Emoji Methods
        // ----------------------------------------------

        private void SendEmoji(EmojiConfigData emojiData, bool emojiUnlocked)
        {
            // Emoji cannot be sent if locked
            if (!emojiUnlocked)
                return;
            // Checking if emoji data is valid
            if (emojiData == null)
            {
                Debug.LogError("IdlePanel -- Trying to send an Emoji with null data");
                return;
            }

            // Ensuring chat service is available
            if (_chatService == null)
            {
                Debug.LogError("IdlePanel -- Unable to access Chat Service");
                return;
            }

            // Bypassing regular message content
            _chatService.SendTownChatMessage(emojiData.Id);
        }

        /// <summary>
        /// Flips the bar's own active flag (activeSelf), so it toggles even while a parent is
        /// inactive.
        /// </summary>
        private void ToggleChatInputBar()
        {
            if (_chatInputBar != null)
                _chatInputBar.gameObject.SetGameObjectActive(!_chatInputBar.gameObject.activeSelf);
        }
    }

}

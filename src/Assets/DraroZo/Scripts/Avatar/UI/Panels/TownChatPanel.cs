/*
 * Shows another player's profile in the town chat, with buttons to visit that player's instance or
 * request a private chat, and sends emojis to town chat. Setup wires up the emoji picker and
 * clears the actions on both buttons. SetupPlayerInfo then fills the labels and adds actions bound
 * to that profile, so Setup must run before each new profile or the actions pile up. A private
 * chat is not opened here; the request is announced through a static event.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class TownChatPanel : BasePanel
    {
        [Header("Player")]
        [SerializeField]
        private TextMeshProUGUI _playerNameLabel;

        [SerializeField]
        private TextMeshProUGUI _playerQuoteLabel;

        [SerializeField]
        private Image _playerAvatarIcon;

        [SerializeField, Header("Emojis")]
        private EmojiContainer _emojiContainer;

        [SerializeField, Header("Buttons")]
        private Button _visitPlayerButton;

        [SerializeField]
        private Button _openChatButton;

        public delegate void PlayerEventHandler(PlayerProfile player);

        /// <summary>
        /// Static, so subscribers hear requests from every instance of this panel; it is raised
        /// only when a scene controller is available.
        /// </summary>
        public static event PlayerEventHandler PrivateChatRequested;

        public override void Setup()
        {
            base.Setup();

            if (_emojiContainer != null)
            {
                _emojiContainer.Setup(true, SendEmoji);
            }

            _visitPlayerButton.RemoveAllActions();
            _openChatButton.RemoveAllActions();
        }

        public void SetupPlayerInfo(PlayerProfile playerProfile)
        {
            // With no profile or no config nothing changes, and the previous profile's labels and
            // button actions stay in place.
            if (playerProfile == null || _config == null)
            {
                return;
            }

            _playerNameLabel.SetText(playerProfile.Name);
            // The quote is wrapped in literal double quotes, so Hello is shown as "Hello".
            _playerQuoteLabel.SetText($"\"{playerProfile.PersonalQuote}\"");

            AvatarTuple playerAvatarData = _config.GetPlayerAvatarData(playerProfile.AvatarId);
            if (playerAvatarData != null)
            {
                _playerAvatarIcon.SetSprite(playerAvatarData.SmallAvatarIconPath);
            }

            // Visiting is disabled for the local player's own tag and for the owner of the current
            // instance; the action still captures the tag, but a button that is not interactable
            // won't fire it.
            _visitPlayerButton.SetInteractable(CanVisitPlayer(playerProfile.LanroraTag));
            _visitPlayerButton.AddAction(delegate { VisitPlayer(playerProfile.LanroraTag); });

            // The private chat button is made non-interactable here, even though its action is
            // still bound to this profile.
            _openChatButton.SetInteractable(false);
            _openChatButton.AddAction(delegate { OpenPrivateChat(playerProfile); });

        }

        private void VisitPlayer(string playerId)
        {
            if (_levelInstanceService == null)
            {
                return;
            }

            _levelInstanceService.ChangeInstance(playerId);
        }

        private void OpenPrivateChat(PlayerProfile player)
        {
            if (_sceneController == null)
            {
                return;
            }

            if (PrivateChatRequested != null)
            {
                PrivateChatRequested(player);
            }
        }

        /// <summary>
        /// Returns true unless the tag matches the local player's tag or the current instance
        /// owner's tag; a missing service skips its check, so with neither service available every
        /// tag can be visited.
        /// </summary>
        private bool CanVisitPlayer(string lanroraTag)
        {
            if (_playerDataService != null && _playerDataService.LanroraTag == lanroraTag)
            {
                return false;
            }

            if (_levelInstanceService != null && _levelInstanceService.OwnerProfile != null && lanroraTag == _levelInstanceService.OwnerProfile.LanroraTag)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Locked emojis are ignored without any message, while null data or a missing chat service
        /// is logged; only the emoji id is sent.
        /// </summary>
        private void SendEmoji(EmojiConfigData emojiData, bool emojiUnlocked)
        {
            if (!emojiUnlocked)
            {
                return;
            }

            if (emojiData == null)
            {
                Debug.LogError("TownChatPanel -- Trying to send an Emoji with null data");
                return;
            }

            if (_chatService == null)
            {
                Debug.LogError("TownChatPanel -- Unable to access Chat Service");
                return;
            }

            _chatService.SendTownChatMessage(emojiData.Id);
        }
    }
}

/*
 * Fills one friend row from a PlayerProfile: the name label, an avatar icon looked up through the
 * config, and a visit button that asks the level instance service to change to the friend's
 * instance by LanroraTag.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class FriendProfileItem : AvatarMonoBehaviour
    {
        [SerializeField]
        private Image _playerAvatarIcon;

        [SerializeField]
        private TextMeshProUGUI _playerNameLabel;

        [SerializeField]
        private Button _visitFriendButton;

        public bool Setup(PlayerProfile playerProfile)
        {
            // Old actions are cleared before validation, so a rejected profile leaves a button
            // that does nothing.
            _visitFriendButton.RemoveAllActions();

            // Returns false for a profile with no LanroraTag, because the visit action needs it.
            if (playerProfile == null || string.IsNullOrEmpty(playerProfile.LanroraTag))
            {
                return false;
            }

            _playerNameLabel.SetText(playerProfile.Name);

        

            if (_config != null)
            {
                var avatarData = _config.GetPlayerAvatarData(playerProfile.AvatarId);

                if (avatarData != null)
                {
                    _playerAvatarIcon.SetSprite(avatarData.SmallAvatarIconPath);
                }
            }

            _visitFriendButton.AddAction(() =>
            {
                VisitFriend(playerProfile.LanroraTag);
            });

            return true;
        }

        private void VisitFriend(string lanroraTag)
        {
            if (_levelInstanceService != null)
            {
                _levelInstanceService.ChangeInstance(lanroraTag);
            }
        }
    }
}

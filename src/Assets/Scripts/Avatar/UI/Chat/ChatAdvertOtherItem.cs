/*
 * Shows a chat advert posted by another player, with the owner's name and avatar icon, a sold
 * marker and a buy button. Awake wires the button, Setup applies the display only after the base
 * setup accepts the data, and pressing buy moves to the owner's level instance.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class ChatAdvertOtherItem : BaseChatAdvertItem
    {
        [SerializeField]
        private Button _buyItemButton;

        [Header("Player details")]
        [SerializeField]
        private TextMeshProUGUI _playerNameLabel;

        [SerializeField]
        private Image _playerAvatarIcon;

        private void Awake()
        {
            UIUtils.AddAction(_buyItemButton, OnBuyItemButtonPress);
        }

        public override bool Setup(PlayerProfile ownerProfile, ChatAdvertPayloadData advertData)
        {
            // If the base setup rejects the data, the player display, sold marker and button state
            // are left as they were.
            if (!base.Setup(ownerProfile, advertData))
            {
                return false;
            }
            SetPlayerDisplay();
            // Only SOLD shows the marker and only NOT_SOLD enables buying, so any other status
            // disables the button without showing sold.
            GameObjectUtils.SetGameObjectActive(_soldIndicatorGroup, AdvertData.AdvertStatus == ChatAdvertStatusIdentifier.SOLD);
            UIUtils.SetInteractable(_buyItemButton, AdvertData.AdvertStatus == ChatAdvertStatusIdentifier.NOT_SOLD);
            return true;
        }

        private void SetPlayerDisplay()
        {
            UIUtils.SetText(_playerNameLabel, OwnerProfile.Name);
            AvatarTuple playerAvatarData = _config.GetPlayerAvatarData(OwnerProfile.AvatarId);
            // With no avatar entry the icon keeps its previous sprite.
            if (playerAvatarData != null)
            {
                UIUtils.SetSprite(_playerAvatarIcon, playerAvatarData.SmallAvatarIconPath);
            }
        }

        private void OnBuyItemButtonPress()
        {
            // A press with no service or no owner does nothing.
            if (!(_levelInstanceService == null) && OwnerProfile != null)
            {
                // Clearing actions first stops repeat presses from requesting a second change;
                // nothing in this class adds the handler back.
                UIUtils.RemoveAllActions(_buyItemButton);
                _levelInstanceService.ChangeInstance(OwnerProfile.LanroraTag);
            }
        }
    }
}

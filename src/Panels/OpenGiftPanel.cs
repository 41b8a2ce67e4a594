/*
 * Shows who sent a gift, by name and avatar icon, and lets the player open it. ShowGiftInfo stores
 * the gift state and item. When the open button is pressed, OpenGift passes both to the
 * collect-gift panel and updates the gift in the level instance. The sender's icon comes from the
 * config service when it can be found. An invalid id, a missing config or a missing icon path uses
 * one of two serialized fallback sprites, chosen by whether the sender is treated as a player.
 */
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Panel to Open Gifts Panel
    /// </summary>
    public class OpenGiftPanel : BasePanel
    {
        #region Fields
        [SerializeField]
        private TextMeshProUGUI _giftSenderNameLabel = null;
        [SerializeField]
        private Image _giftSenderAvatarIcon = null;
        [SerializeField]
        private Sprite _fallbackPlayerAvatarSprite = null;
        [SerializeField]
        private Sprite _fallbackOtherAvatarSprite = null;
        [SerializeField]
        private Button _openGiftButton = null;

        /// <summary>
        /// Set only by ShowGiftInfo. While it is null, pressing the open button does nothing.
        /// </summary>
        private GiftStateData _giftStateData = null;
        private GiftItem _giftItem;
        #endregion

        #region Unity Methods
        /// <summary>
        /// Unity Lifecycle - Awake()
        /// </summary>
        private void Awake()
        {
            UIUtils.RemoveAllActions(_openGiftButton);
            UIUtils.AddAction(_openGiftButton, OpenGift);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Show Gift Info
        /// </summary>
        public void ShowGiftInfo(GiftStateData giftStateData, GiftItem giftItem)
        {
            _giftStateData = giftStateData;
            _giftItem = giftItem;
            UIUtils.SetText(_giftSenderNameLabel, giftStateData.SenderName);

            // isPlayerGift is true for every sender name except one fixed literal. Gifts from that
            // name resolve their icon through the character avatar table instead of the player
            // avatar table.
            SetupAvatarIcon(giftStateData.SenderAvatarId, giftStateData.SenderName != "Clucker");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Open the Gift on Press
        /// </summary>
        private void OpenGift()
        {
            if (_giftStateData == null || _panelManager == null)
                return;

            // The result is cast with 'as'. If the panel shown is not a CollectGiftPanel, the gift
            // hand-off is skipped, but the gift update below still runs.
            CollectGiftPanel openGiftPanel = _panelManager.ShowPanel(PanelViewIdentifier.COLLECT_GIFT) as CollectGiftPanel;

            if (openGiftPanel != null)
            {
                openGiftPanel.ShowGiftInfo(_giftStateData, _giftItem);
            }

            if (_levelInstanceService != null)
            {
                // This runs whenever the level instance service exists, whether or not the collect
                // panel was found.
                _levelInstanceService.UpdateGift(_giftStateData.UniqueId, true);
            }
        }

        private void SetupAvatarIcon(int avatarId, bool isPlayerGift)
        {
            // Ids of zero or below, for example 0 or -3, skip every lookup. The fallback sprite is
            // then picked by sender kind alone.
            if (avatarId <= 0)
            {
                if (GameConfig.DebugAllFlag)
                    Debug.LogWarning($"OpenGiftPanel -- Invalid Avatar ID {avatarId}, using default avatar sprite");

                UIUtils.SetSprite(_giftSenderAvatarIcon, isPlayerGift ? _fallbackPlayerAvatarSprite : _fallbackOtherAvatarSprite);
                return;
            }

            if (_config == null)
            {
                if (GameConfig.DebugAllFlag)
                    Debug.LogError($"OpenGiftPanel -- Unable to access GCS, using default avatar sprite");

                UIUtils.SetSprite(_giftSenderAvatarIcon, isPlayerGift ? _fallbackPlayerAvatarSprite : _fallbackOtherAvatarSprite);
                return;
            }

            // Player senders look the id up as a player avatar. Other senders cast the same id to
            // a CharacterIdentifier. Each branch has its own fallback sprite if the entry or its
            // small icon path is missing.
            if (isPlayerGift)
            {
                AvatarTuple invitorAvatar = _config.GetPlayerAvatarData(avatarId);
                if (invitorAvatar == null || string.IsNullOrEmpty(invitorAvatar.SmallAvatarIconPath))
                {
                    if (GameConfig.DebugAllFlag)
                        Debug.LogError($"OpenGiftPanel -- Unable to find Player Avatar for ID {avatarId}, using default avatar sprite");

                    UIUtils.SetSprite(_giftSenderAvatarIcon, _fallbackPlayerAvatarSprite);
                    return;
                }

                UIUtils.SetSprite(_giftSenderAvatarIcon, invitorAvatar.SmallAvatarIconPath);
            }
            else
            {
                AvatarTuple invitorAvatar = _config.GetAvatarForCharacter((CharacterIdentifier)avatarId);
                if (invitorAvatar == null || string.IsNullOrEmpty(invitorAvatar.SmallAvatarIconPath))
                {
                    if (GameConfig.DebugAllFlag)
                        Debug.LogError($"OpenGiftPanel -- Unable to find Other Avatar for character ID {avatarId}, using default avatar sprite");

                    UIUtils.SetSprite(_giftSenderAvatarIcon, _fallbackOtherAvatarSprite);
                    return;
                }

                UIUtils.SetSprite(_giftSenderAvatarIcon, invitorAvatar.SmallAvatarIconPath);
            }
        }
        #endregion
    }
}

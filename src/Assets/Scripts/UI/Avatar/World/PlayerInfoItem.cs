/*
 * Shows one player's online icon, portrait, name, level and status line in a list entry, and
 * filters inherited notifications down to that player. Setup builds _lanroraTagComparer from the
 * player's tag. OnPlayerStatusUpdated is subscribed to the presence service in Awake and removed
 * in OnDestroy; it refreshes the entry only for events whose tag passes that comparer.
 * ProcessNotification applies the same test to sender ids. Setup also calls OnPlayerStatusUpdated
 * directly to fill the entry at once, and GetPlayerStatusText lets subclasses choose the status
 * text.
 */
using System;
using TMPro;
using DraroZo.Avatar.Utils;
using DraroZo.Services;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class PlayerInfoItem : InternalNotificationIndicator
    {
        [SerializeField, Header("Online indication")] private Image _onlineIndicator = null;
        [SerializeField] private Sprite _playerOnlineIcon = null;
        [SerializeField] private Sprite _playerOfflineIcon = null;

        [SerializeField, Header("Player Info")] 
        private TextMeshProUGUI _playerNameLabel = null;
        [SerializeField] private Image _playerAvatarIcon = null;
        [SerializeField] private TextMeshProUGUI _playerLevelLabel = null;
        [SerializeField, FormerlySerializedAs("_playerQuoteLabel")]
        private TextMeshProUGUI _playerStatusLabel = null;

        [SerializeField, Header("Dropdown")] 
        private Button _toggleDropdownButton = null;
        [SerializeField] private Transform _dropdownAnchorPoint = null;

        /// <summary>
        /// Null until a successful Setup; while it is null, status updates and notifications are
        /// all ignored.
        /// </summary>
        private Func<string, bool> _lanroraTagComparer;

        /// <summary>
        /// Falls back to this item's own position when no anchor transform is assigned.
        /// </summary>
        public Vector3 DropdownAnchorPoint => _dropdownAnchorPoint != null ? 
            _dropdownAnchorPoint.transform.position : transform.position;

        private void Awake()
        {
            if (_playerPresenceService != null)
            {
                _playerPresenceService.PlayerStatusUpdated += OnPlayerStatusUpdated;
            }
            else
            {
                Debug.LogError("PlayerInfoItem -- Unable to access PPS");
            }
        }

        /// <summary>
        /// Removes the handler added in Awake so that later status events no longer reach this
        /// destroyed item.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_playerPresenceService != null)
            {
                _playerPresenceService.PlayerStatusUpdated -= OnPlayerStatusUpdated;
            }
            else
            {
                Debug.LogError("PlayerInfoItem -- Unable to access PPS");
            }
        }

        /// <summary>
        /// The toggle button is cleared first, so a failed Setup leaves it without an action.
        /// Returns false, with the comparer cleared, when the player or the relationship service is
        /// missing.
        /// </summary>
        public bool Setup(PlayerProfile player, Action<PlayerProfile> openPrivateChatCallback, Action<PlayerInfoItem, PlayerProfile, Action<PlayerProfile>> toggleDropdownCallback)
        {
            UIUtils.RemoveAllActions(_toggleDropdownButton);

            if (player == null || _playerRelationshipService == null)
            {
                _lanroraTagComparer = null;

                return false;
            }

            // Captures the profile object, so comparisons use its LanroraTag as it is at call
            // time.
            _lanroraTagComparer = lanroraTag => player.LanroraTag.Equals(lanroraTag);

            SetupTrackedNotifications();

            UIUtils.SetText(_playerNameLabel, player.Name);
            OnPlayerStatusUpdated(player);

            if (toggleDropdownCallback != null)
            {
                UIUtils.AddAction(_toggleDropdownButton, () => toggleDropdownCallback(this, player, openPrivateChatCallback));
            }
            
            return true;
        }

        // Callbacks
        public void ToggleDropdown(bool isToggleTarget)
        {
            // When this item is the dropdown's target, its name and status labels are hidden;
            // false shows them again.
            GameObjectUtils.SetGameObjectActive(_playerNameLabel, !isToggleTarget);
            GameObjectUtils.SetGameObjectActive(_playerStatusLabel, !isToggleTarget);
        }

        /// <summary>
        /// Accepts a notification only if the base class accepts it and its SenderId matches this
        /// item's player tag.
        /// </summary>
        protected override bool ProcessNotification(NotificationDataTuple notification)
        {
            if (!base.ProcessNotification(notification))
            {
                return false;
            }

            if (_lanroraTagComparer == null)
            {
                return false;
            }

            return _lanroraTagComparer(notification.SenderId);
        }

        private void OnPlayerStatusUpdated(PlayerProfile player)
        {
            if (_lanroraTagComparer == null ||
                player == null)
            {
                return;
            }

            // Checks if the player is on the same profile
            if (_lanroraTagComparer.Invoke(player.LanroraTag))
            {
                // Reached only for this entry's player; an event for another tag changes nothing.
                // The portrait is set only when the config returns avatar data for AvatarId.
                UIUtils.SetSprite(_onlineIndicator, player.IsOnline ? _playerOnlineIcon : _playerOfflineIcon);

                if (_config != null)
                {
                    // Get the avatar data
                    AvatarTuple avatarData = _config.GetPlayerAvatarData(player.AvatarId);

                    // Set the portrait image
                    if (avatarData != null)
                    {
                        UIUtils.SetSprite(_playerAvatarIcon, avatarData.SmallAvatarIconPath);
                    }
                }
                
                UIUtils.SetText(_playerNameLabel, player.Name);
                UIUtils.SetText(_playerLevelLabel, player.PlayerLevel.ToString());
                UIUtils.SetText(_playerStatusLabel, GetPlayerStatusText(player));
            }
        }

        /// <summary>
        /// The default status line is the personal quote.
        /// </summary>
        protected virtual string GetPlayerStatusText(PlayerProfile player)
        {
            return player.PersonalQuote;
        }
    }
}

/*
 * Fills one row of a friend-request list with the other player's name, level, quote, avatar icon
 * and online indicator. Its dropdown holds either accept and decline buttons for an incoming
 * request or a cancel button for an outgoing one. A list owner calls SetupAsIncoming or
 * SetupAsOutgoing, and each call rebinds every button to the given callbacks, so one item can be
 * set up again for another player. The callbacks receive both the player and this item, and
 * ToggleDropdown lets the owner drive the open state. Presence updates for the same tag redraw the
 * player info.
 */
using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class FriendRequestItem : AvatarMonoBehaviour
    {
        [SerializeField, Header("Online status indicator")]
        private Image _onlineStatusIndicatorIcon = null;
        [SerializeField]
        private Sprite _playerOnlineSprite = null;
        [SerializeField]
        private Sprite _playerOfflineSprite = null;

        [SerializeField, Header("Player Info")]
        private TMPro.TextMeshProUGUI _playerNameLabel = null;
        [SerializeField]
        private Image _playerAvatarIcon = null;
        [SerializeField]
        private TMPro.TextMeshProUGUI _playerLevelLabel = null;
        [SerializeField]
        private TMPro.TextMeshProUGUI _playerQuoteLabel = null;

        [SerializeField, Header("Dropdown")]
        private Animator _dropdownAnimator = null;
        [SerializeField]
        private Button _toggleDropdownButton = null;
        [SerializeField]
        private Button _acceptFriendRequestButton = null;
        [SerializeField]
        private Button _declineFriendRequestButton = null;
        [SerializeField]
        private Button _cancelFriendRequestButton = null;



        private bool _isDropdownOpen;
        /// <summary>
        /// Tag of the player last passed to a setup method; presence updates are matched against
        /// it.
        /// </summary>
        private string _currentLanroraTag;


        /// <summary>
        /// Subscribes once for the item's lifetime. If the presence service is missing, the item
        /// never receives status changes and its indicator stays as it was set up.
        /// </summary>
        private void Awake()
        {
            if (_playerPresenceService == null)
            {
                Debug.LogError("FriendRequestItem -- Unable to access PPS");
                return;
            }
            _playerPresenceService.PlayerStatusUpdated += OnPlayerStatusUpdated;
        }

        /// <summary>
        /// Every enable starts with the dropdown counted as closed, so the next toggle on this item
        /// opens it.
        /// </summary>
        private void OnEnable()
        {
            _isDropdownOpen = false;
        }

        private void OnDestroy()
        {
            if (_playerPresenceService == null)
            {
                Debug.LogError("FriendRequestItem -- Unable to access PPS");
                return;
            }
            _playerPresenceService.PlayerStatusUpdated -= OnPlayerStatusUpdated;
        }

        /// <summary>
        /// Returns false and leaves the row unchanged when the player is null or the friends
        /// service is unavailable. Otherwise it returns true even if some callbacks are missing,
        /// and their buttons are hidden.
        /// </summary>
        public bool SetupAsIncoming(PlayerProfile player,
            System.Action<PlayerProfile, FriendRequestItem> acceptRequestCallback,
            System.Action<PlayerProfile, FriendRequestItem> declineRequestCallback,
            System.Action<FriendRequestItem> toggleDropdownCallback)
        {
            if (player == null)
            {
                Debug.LogError("FriendRequestItem -- Trying to SetupAsIncoming with a null player");
                return false;
            }
            if (_friendsService == null)
            {
                Debug.LogError("FriendRequestItem -- Unable to access Friends Service");
                return false;
            }

            _currentLanroraTag = player.LanroraTag;
            SetupPlayerInfo(player);
            // ResetButtons runs first: it shows accept and decline, hides cancel and clears old
            // actions. After that, a missing callback can still hide its own button.
            ResetButtons(true, toggleDropdownCallback);
            
            if (acceptRequestCallback == null)
            {
                Debug.LogError("FriendRequestItem -- No Accept callback provided");
                _acceptFriendRequestButton.SetGameObjectActive(false);
            }
            else
            {
                // The lambda captures the profile passed here, so the callback receives it even
                // after presence updates have redrawn the row from a newer profile.
                _acceptFriendRequestButton.AddAction(() =>
                {
                    acceptRequestCallback(player, this);
                });
            }

            if (declineRequestCallback == null)
            {
                Debug.LogError("FriendRequestItem -- No Decline callback provided");
                _declineFriendRequestButton.SetGameObjectActive(false);
            }
            else
            {
                _declineFriendRequestButton.AddAction(() =>
                {
                    declineRequestCallback(player, this);
                });
            }

            return true;
        }

        /// <summary>
        /// Same checks and return values as SetupAsIncoming, but ResetButtons is told the request
        /// is outgoing, so only the cancel button is shown.
        /// </summary>
        public bool SetupAsOutgoing(PlayerProfile player,
            System.Action<PlayerProfile, FriendRequestItem> cancelRequestCallback,
            System.Action<FriendRequestItem> toggleDropdownCallback)
        {
            if (player == null)
            {
                Debug.LogError("FriendRequestItem -- Trying to SetupAsOutgoing with a null player");
                return false;
            }
            if (_friendsService == null)
            {
                Debug.LogError("FriendRequestItem -- Unable to access Friends Service");
                return false;
            }

            _currentLanroraTag = player.LanroraTag;
            SetupPlayerInfo(player);
            ResetButtons(false, toggleDropdownCallback);
            
            if (cancelRequestCallback == null)
            {
                Debug.LogError("FriendRequestItem -- No Cancel callback provided");
                _cancelFriendRequestButton.SetGameObjectActive(false);
            }
            else
            {
                _cancelFriendRequestButton.AddAction(() =>
                {
                    cancelRequestCallback(player, this);
                });
            }

            return true;
        }

        /// <summary>
        /// With isToggleTarget true the open state flips; with false it is forced closed, so a
        /// caller can flip the clicked item and close the others through one method. The state
        /// reaches the animator through its Open bool, and nothing changes when no animator is
        /// assigned.
        /// </summary>
        public void ToggleDropdown(bool isToggleTarget)
        {
            if (_dropdownAnimator != null)
            {
                if (isToggleTarget)
				{
                    _isDropdownOpen = !_isDropdownOpen;
				}
				else
				{
                    _isDropdownOpen = false;
				}
                _dropdownAnimator.SetBool("Open", _isDropdownOpen);
            }
        }

        /// <summary>
        /// Clearing all four buttons before adding actions keeps a reused item from firing
        /// callbacks bound in an earlier setup. A null toggle callback leaves the dropdown button
        /// with no action.
        /// </summary>
        private void ResetButtons(bool isIncomingRequest, System.Action<FriendRequestItem> toggleDropdownCallback)
        {
            _acceptFriendRequestButton.SetGameObjectActive(isIncomingRequest);
            _declineFriendRequestButton.SetGameObjectActive(isIncomingRequest);
            _cancelFriendRequestButton.SetGameObjectActive(!isIncomingRequest);

            _acceptFriendRequestButton.RemoveAllActions();
            _declineFriendRequestButton.RemoveAllActions();
            _cancelFriendRequestButton.RemoveAllActions();
            _toggleDropdownButton.RemoveAllActions();
            if (toggleDropdownCallback == null)
            {
                Debug.LogError("FriendRequestItem -- No Toggle Dropdown callback provided");
            }
            else
            {
                _toggleDropdownButton.AddAction(() =>
                {
                    toggleDropdownCallback(this);
                });
            }
        }

        /// <summary>
        /// Text fields are set before the config check, so name, quote and level still update when
        /// the avatar lookup fails. In that case the avatar icon keeps whatever sprite it had.
        /// </summary>
        private void SetupPlayerInfo(PlayerProfile player)
        {
            _onlineStatusIndicatorIcon.SetSprite(player.IsOnline ?
                _playerOnlineSprite : _playerOfflineSprite);

            _playerNameLabel.SetText(player.Name);
            _playerQuoteLabel.SetText(player.PersonalQuote);
            _playerLevelLabel.SetText(player.PlayerLevel.ToString());
            if (_config == null)
            {
                Debug.LogError("FriendReqestItem -- Unable to set Player Avatar, _config is null");
                return;
            }
            AvatarTuple avatar = _config.GetPlayerAvatarData(player.AvatarId);
            if (avatar == null)
            {
                Debug.LogError($"FriendRequestItem -- Unable to set Player Avatar, no Avatar Data found with ID {player.AvatarId}");
                return;
            }
            _playerAvatarIcon.SetSprite(avatar.SmallAvatarIconPath);
        }

        private void OnPlayerStatusUpdated(PlayerProfile playerProfile)
        {
            // Updates for other players are ignored; a matching one redraws everything from the
            // new profile, including the online indicator.
            if (playerProfile.LanroraTag == _currentLanroraTag)
            {
                SetupPlayerInfo(playerProfile);
            }
        }
    }
}

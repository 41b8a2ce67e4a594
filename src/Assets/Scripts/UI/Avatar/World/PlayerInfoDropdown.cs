/*
 * Fills a player-info dropdown for one PlayerProfile and wires its visit, follow/unfollow, join
 * and private-chat buttons. Setup clears all listeners first. Once the profile and both services
 * are present, it plays the open animation, writes the name and level, and asks the relationship
 * service whether the player is followed. SetupJoinAndFollowButtons turns that flag into the
 * follow label and the join button. FollowPlayer and UnfollowPlayer send a request and rebuild the
 * buttons only when the service raises its followed or unfollowed event.
 */
using DraroZo.Avatar.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class PlayerInfoDropdown : AvatarMonoBehaviour
    {
        [SerializeField] private Animator _animator = null;

        [Header("Labels")]
        [SerializeField] private TextMeshProUGUI _playerNameLabel = null;
        [SerializeField] private TextMeshProUGUI _playerLevelLabel = null;
        [SerializeField] private TextMeshProUGUI _followButtonLabel = null;

        [Header("Buttons")]
        [SerializeField] private Button _visitButton = null;
        [SerializeField] private Button _followButton = null;
        [SerializeField] private Button _joinButton = null;
        [SerializeField] private Button _openChatButton = null;

        [Header("Text Formats")]
        [SerializeField] private string _followPlayerTextFormat = "Follow";
        [SerializeField] private string _unfollowPlayerTextFormat = "Unfollow";

        public void Setup(PlayerProfile playerProfile, Action<PlayerProfile> openPrivateChatCallback)
        {
            // Runs before the null checks, so listeners from an earlier profile are gone even when
            // this call returns early. An early return leaves the visit, follow and join buttons
            // visible but without actions.
            ResetButtons();

            // If the player profile is missing, we need to return
            if (playerProfile == null ||
                _playerRelationshipService == null ||
                _levelInstanceService == null)
            {
                return;
            }

            AnimatorUtils.SetTrigger(_animator, "Open");
            UIUtils.SetText(_playerNameLabel, playerProfile.Name);
            UIUtils.SetText(_playerLevelLabel, playerProfile.PlayerLevel.ToString());

            bool isFollowing = _playerRelationshipService.IsFollowingPlayer(playerProfile.LanroraTag);
            SetupJoinAndFollowButtons(isFollowing, playerProfile);

            UIUtils.AddAction(_visitButton, () => VisitPlayer(playerProfile.LanroraTag));
            UIUtils.AddAction(_openChatButton, () => openPrivateChatCallback(playerProfile));

            // The visit button is hidden only when the current instance has an owner whose tag
            // equals this player's tag; with no owner it stays visible.
            bool showVisitButton = _levelInstanceService.OwnerProfile == null ||
                                   _levelInstanceService.OwnerProfile.LanroraTag != playerProfile.LanroraTag;

            GameObjectUtils.SetGameObjectActive(_visitButton, showVisitButton);
        }

        private void ResetButtons()
        {
            UIUtils.RemoveAllActions(_visitButton);
            UIUtils.RemoveAllActions(_followButton);
            UIUtils.RemoveAllActions(_joinButton);
            UIUtils.RemoveAllActions(_openChatButton);

            GameObjectUtils.SetGameObjectActive(_visitButton, true);
            GameObjectUtils.SetGameObjectActive(_followButton, true);
            GameObjectUtils.SetGameObjectActive(_joinButton, true);
            GameObjectUtils.SetGameObjectActive(_openChatButton, false);
        }

        /// <summary>
        /// Listeners are removed before the request, so further taps do nothing while the service
        /// answers. The local callback unsubscribes itself on the first PlayerFollowed event and
        /// rebuilds the buttons from the captured playerProfile, not from the profile passed with
        /// the event.
        /// </summary>
        private void FollowPlayer(PlayerProfile playerProfile)
        {
            if (_playerRelationshipService != null)
            {
                UIUtils.RemoveAllActions(_followButton);
                _playerRelationshipService.PlayerFollowed += OnPlayFollowedCallback;
                _playerRelationshipService.FollowPlayer(playerProfile.LanroraTag);
            }

            void OnPlayFollowedCallback(PlayerProfile profile)
            {
                _playerRelationshipService.PlayerFollowed -= OnPlayFollowedCallback;
                SetupJoinAndFollowButtons(true, playerProfile);
            }
        }

        /// <summary>
        /// Mirrors FollowPlayer. The button stays inactive until the first PlayerUnfollowed event,
        /// which unsubscribes the callback and rebuilds the buttons in the not-following state.
        /// </summary>
        private void UnfollowPlayer(PlayerProfile playerProfile)
        {
            if (_playerRelationshipService != null)
            {
                UIUtils.RemoveAllActions(_followButton);
                _playerRelationshipService.PlayerUnfollowed += OnPlayerUnfollowedCallback;
                _playerRelationshipService.UnfollowPlayer(playerProfile.LanroraTag);
            }

            void OnPlayerUnfollowedCallback(PlayerProfile profile)
            {
                _playerRelationshipService.PlayerUnfollowed -= OnPlayerUnfollowedCallback;
                SetupJoinAndFollowButtons(false, playerProfile);
            }
        }

        /// <summary>
        /// Clearing the visit listeners stops a second tap from issuing another ChangeInstance
        /// until Setup wires the button again.
        /// </summary>
        private void VisitPlayer(string lanroraTag)
        {
            if (_levelInstanceService != null)
            {
                UIUtils.RemoveAllActions(_visitButton);
                _levelInstanceService.ChangeInstance(lanroraTag);
            }
        }

        /// <summary>
        /// Same as VisitPlayer but for the join button, and called with the followed player's
        /// LocationId rather than their tag.
        /// </summary>
        private void JoinPlayer(string lanroraTag)
        {
            if (_levelInstanceService != null)
            {
                UIUtils.RemoveAllActions(_joinButton);
                _levelInstanceService.ChangeInstance(lanroraTag);
            }
        }

        /// <summary>
        /// Assumes _levelInstanceService is not null, which Setup checks before the first call.
        /// Both buttons are cleared and rewired, so repeated calls never stack actions.
        /// </summary>
        private void SetupJoinAndFollowButtons(bool isFollowing, PlayerProfile playerProfile)
        {
            string buttonText;

            GameObjectUtils.SetGameObjectActive(_followButton, true);
            
            UIUtils.RemoveAllActions(_followButton);
            UIUtils.RemoveAllActions(_joinButton);

            if (isFollowing)
            {
                buttonText = _unfollowPlayerTextFormat;
                UIUtils.AddAction(_followButton, () => UnfollowPlayer(playerProfile));
                UIUtils.AddAction(_joinButton, () => JoinPlayer(playerProfile.LocationId));
            }
            else
            {
                buttonText = _followPlayerTextFormat;
                UIUtils.AddAction(_followButton, () => FollowPlayer(playerProfile));
            }

            // Example: when following, with LocationId "abc" and IsPlayerInSameInstance false, the
            // result is true and join shows. When not following, or when LocationId is null or
            // empty, join is hidden even if an action was added above.
            bool canJoinPlayer = isFollowing && !string.IsNullOrEmpty(playerProfile.LocationId) && !_levelInstanceService.IsPlayerInSameInstance(playerProfile.LocationId);
            
            GameObjectUtils.SetGameObjectActive(_joinButton, canJoinPlayer);
            UIUtils.SetText(_followButtonLabel, buttonText);
        }
    }
}

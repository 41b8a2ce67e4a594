/*
 * Popup about another player that shows their name and level and offers follow or unfollow and a
 * visit. ParseArgs reads everything from the popup args and closes the popup when they are too
 * short. The follow button is rebuilt after each follow or unfollow event, so its label and action
 * flip. Visiting changes the level instance to the player's tag. The visit button is hidden when
 * that tag matches the owner of the current instance.
 */
using System;
using DraroZo.Services.Client;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class SocialInteractionPopup : BasePopup
    {
        private static readonly LanroraLogger   _logger = new LanroraLogger(typeof(SocialInteractionPopup));
        
        [SerializeField]
        private TextMeshProUGUI         _playerNameLabel;

        [SerializeField]
        private TextMeshProUGUI         _playerLevelLabel;

        [SerializeField]
        private Button                  _followButton;

        [SerializeField]
        private TextMeshProUGUI         _followButtonLabel;

        [SerializeField]
        private Button                  _visitButton;

        [SerializeField]
        private string                  _followPlayerTextFormat     = "Follow";

        [SerializeField]
        private string                  _unfollowPlyaerTextFormat   = "Unfollow";

        protected override void ResetPopup()
        {
            base.ResetPopup();
            
            // Clears both buttons so actions bound for a previous player do not carry into the
            // next showing.
            UIUtils.RemoveAllActions(_followButton);
            UIUtils.RemoveAllActions(_visitButton);            
        }        

        protected override void ParseArgs(PopupArgs args)
        {
            base.ParseArgs(args);
            
            // Expected layout: StringArgs[0] is the name, StringArgs[1] the player tag, IntArgs[0]
            // the level and ObjectArgs[0] the current following flag.
            if (args == null || args.StringArgs.Count < 2 || args.IntArgs.Count == 0 || args.ObjectArgs.Count == 0)
            {
                _logger.Error($"Invalid Args");
                Close();
                return;
            }

            UIUtils.SetText(_playerNameLabel, args.StringArgs[0]);
            UIUtils.SetText(_playerLevelLabel, args.IntArgs[0].ToString());
            // Convert.ToBoolean turns a null first object arg into false, so the button then
            // offers Follow.
            SetupFollowButton(Convert.ToBoolean(args.ObjectArgs[0]), args.StringArgs[1]);
            UIUtils.AddAction(_visitButton, () => VisitPlayer(args.StringArgs[1]));

            // If the service or owner profile is missing the player counts as different, so the
            // visit button stays visible.
            bool differentFromOwner = _levelInstanceService == null || _levelInstanceService.OwnerProfile == null || _levelInstanceService.OwnerProfile.LanroraTag != args.StringArgs[1];
            GameObjectUtils.SetGameObjectActive(_visitButton, differentFromOwner);
        }

        #region Actions
        private void VisitPlayer(string lanroraTag)
        {
            if (_levelInstanceService == null)
            {
                _logger.Error("Unable to access LevelInstanceService");
                return;
            }
            
            _levelInstanceService.ChangeInstance(lanroraTag);
        }
        
        private void FollowPlayer(string lanroraTag)
        {
            if (_playerRelationshipService == null)
            {
                _logger.Error("FollowPlayer failed, no access to PlayerRelationshipService");
                return;                
            }

            // Declared null first so the lambda can unsubscribe itself; it runs once on the next
            // PlayerFollowed event, whatever profile that event carries, and flips the button to
            // Unfollow.
            PlayerRelationshipService.SingleRelationshipEventHandler handler = null;
            handler = (PlayerProfile profile) =>
            {
                _playerRelationshipService.PlayerFollowed -= handler;
                SetupFollowButton(true, lanroraTag);
            };

            _playerRelationshipService.PlayerFollowed += handler;
            _playerRelationshipService.FollowPlayer(lanroraTag);
        }
        
        private void UnfollowPlayer(string lanroraTag)
        {
            if (_playerRelationshipService == null)
            {
                _logger.Error("UnfollowPlayer failed, no access to PlayerRelationshipService");
                return;                
            }

            // Same one-shot pattern as FollowPlayer, flipping the button back to Follow on the
            // next PlayerUnfollowed event.
            PlayerRelationshipService.SingleRelationshipEventHandler handler = null;
            handler = (PlayerProfile profile) =>
            {
                _playerRelationshipService.PlayerUnfollowed -= handler;
                SetupFollowButton(false, lanroraTag);
            };

            _playerRelationshipService.PlayerUnfollowed += handler;
            _playerRelationshipService.UnfollowPlayer(lanroraTag);
        }
        #endregion

        #region Utils
        private void SetupFollowButton(bool following, string lanroraTag)
        {
            // Only one action stays bound, so a press runs either follow or unfollow, never both.
            UIUtils.RemoveAllActions(_followButton);
            string labelText;
            Action action;
            
            if (following)
            {
                labelText        = _unfollowPlyaerTextFormat;
                action           = () => UnfollowPlayer(lanroraTag);
            }
            else
            {
                labelText        = _followPlayerTextFormat;
                action           = () => FollowPlayer(lanroraTag);
            }
            
            UIUtils.SetText(_followButtonLabel, labelText);
            UIUtils.AddAction(_followButton, action);
        }
        #endregion
    }
}

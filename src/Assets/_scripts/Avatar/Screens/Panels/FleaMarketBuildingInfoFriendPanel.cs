/*
 * Fills the flea market info panel shown when visiting another player's building: a welcome header
 * with the owner's name and the building name, the owner's avatar icon, and buttons to send a
 * friend request or open a private chat. SetupBuildingAndSlot first clears and hides both buttons.
 * On any early return (missing building, config data, services or owner profile), the panel
 * therefore keeps no stale actions and the base setup is skipped.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
	public class FleaMarketBuildingInfoFriendPanel : FleaMarketPanel
	{
		[SerializeField] private TextMeshProUGUI _welcomeHeader;
		[SerializeField] private Image _ownersAvatarIcon;
		[SerializeField] private Button _addFriendButton;
		[SerializeField] private Button _openPrivateChatButton;
		[SerializeField] private string _welcomeHeaderTextFormat = "Welcome to {0}'s {1}";

		public override void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
		{
			UIUtils.RemoveAllActions(_addFriendButton);
			UIUtils.RemoveAllActions(_openPrivateChatButton);
			_addFriendButton.SetGameObjectActive(false);
			_openPrivateChatButton.SetGameObjectActive(false);

			if (fleaMarketBuilding == null || fleaMarketBuilding.ConfigData == null ||
			    _friendsService == null || _config == null || _levelInstanceService == null) {
				return;
			}

			var ownersProfile = _levelInstanceService.OwnerProfile;
			if (ownersProfile == null) {
				return;
			}

			base.SetupBuildingAndSlot(fleaMarketBuilding, fleaMarketSlot);

			_addFriendButton.SetGameObjectActive(true);
			_openPrivateChatButton.SetGameObjectActive(true);

			// With owner name X and building name Y, the default format yields "Welcome to X's Y".
			UIUtils.SetText(_welcomeHeader, string.Format(_welcomeHeaderTextFormat, ownersProfile.Name, fleaMarketBuilding.ConfigData.Name));

			//Friend Button
			_addFriendButton.SetGameObjectActive(_friendsService.GetFriend(ownersProfile.LanroraTag) == null);
			// The add-friend button was just hidden again when GetFriend finds an entry for the
			// owner's LanroraTag. The closures capture this setup's ownersProfile, and each new
			// setup replaces them because of the RemoveAllActions calls above.
			UIUtils.AddAction(_addFriendButton, () => {
				AddFriend(ownersProfile);
			});

			// Private Chat Button
			UIUtils.AddAction(_openPrivateChatButton, () => {
				OpenPrivateChat(ownersProfile);
			});

			// When the config has no avatar data for the owner's AvatarId, SetSprite is not called
			// and the icon keeps whatever sprite it already had.
			var playerAvatarData = _config.GetPlayerAvatarData(ownersProfile.AvatarId);
			if (playerAvatarData != null) {
				UIUtils.SetSprite(_ownersAvatarIcon, playerAvatarData.SmallAvatarIconPath);
			}
		}

		private void AddFriend(PlayerProfile newFriendsProfile)
		{
			_friendsService.SendFriendRequest(newFriendsProfile);

			// The button is hidden right after the request is sent, so the same panel cannot send
			// it twice. It only reappears on a later setup, and only while the owner is still not
			// a friend.
			_addFriendButton.SetGameObjectActive(false);
		}

		private void OpenPrivateChat(PlayerProfile chatTargetsProfile)
		{
		}
	}
}

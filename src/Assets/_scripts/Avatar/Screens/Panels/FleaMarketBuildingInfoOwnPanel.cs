/*
 * Fills the flea market panel for the player's own building with a horizontal strip of friend
 * profile items, one per friend returned by the friends service. Items are pooled in
 * _cachedFriendProfileItems across setups. Existing items are reused by index, and new ones are
 * instantiated under _friendProfileParent only when there are more friends than pooled items. Pool
 * entries left over after the last friend are hidden.
 */
using DraroZo.Avatar.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class FleaMarketBuildingInfoOwnPanel : FleaMarketPanel
	{
		[SerializeField] private Transform _friendProfileParent;
		[SerializeField] private FriendProfileItem _friendProfilePrefab;
		[SerializeField] private ScrollRect _scrollRect;

		private List<FriendProfileItem> _cachedFriendProfileItems;

		[SerializeField] private int _requiredItemsForScrolling = 4;

		public override void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
		{
			base.SetupBuildingAndSlot(fleaMarketBuilding, fleaMarketSlot);

			if (_friendsService == null)
			{
				return;
			}

			var profiles = _friendsService.GetAllFriends();
			if (profiles == null) {
				return;
			}

			if (_cachedFriendProfileItems == null) {
				_cachedFriendProfileItems = new List<FriendProfileItem>();
			}

			var profileIndex = 0;
			if (_scrollRect != null) {
				// Scrolling turns on only above the threshold: with the default 4, five friends
				// scroll and four do not.
				_scrollRect.horizontal = profiles.Count > _requiredItemsForScrolling;
			}

			foreach (var friendProfile in profiles) {
				FriendProfileItem profileItem;
				if (profileIndex < _cachedFriendProfileItems.Count) {
					profileItem = _cachedFriendProfileItems[profileIndex];
				} else {
					profileItem = Instantiate(_friendProfilePrefab);
					if (profileItem != null) {
						profileItem.SetParent(_friendProfileParent, false);
						_cachedFriendProfileItems.Add(profileItem);
					}
				}
				profileItem.SetGameObjectActive(true);
				if (profileItem != null) {
					if (profileItem.Setup(friendProfile)) {
						// The index advances only when Setup reports success. An item whose friend
						// failed to set up is therefore reused for the next friend, or hidden by
						// the loop below if no friend follows.
						profileIndex++;
					}
				}
			}

			// Disable remaining / left-over cached buttons
			for (; profileIndex < _cachedFriendProfileItems.Count; profileIndex++) {
				_cachedFriendProfileItems[profileIndex].SetGameObjectActive(false);
			}
		}
	}
}

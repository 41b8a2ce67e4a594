/*
 * Shows a player's followers and followed players in two list containers and keeps both in step
 * with the player relationship service. Init subscribes the handlers to the service's events and
 * initializes the tab container. Setup fills both lists from the service's current data and then
 * asks the service to update. OnDestroy removes the subscriptions. Each single follow or follower
 * event rebuilds that whole list from the service rather than adding or removing one entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Services.Client;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI {
	public class PlayerRelationshipContainer : AvatarMonoBehaviour {

		private static readonly LanroraLogger _logger = new LanroraLogger(typeof(LanroraLogger));

		[SerializeField] private TabContainer _tabContainer;
		[SerializeField] private PlayerListContainer _followerContainer;
		[SerializeField] private PlayerListContainer _followedPlayersContainer;

		/// <summary>
		/// Unsubscribing here stops the service's events from calling into a destroyed object.
		/// </summary>
		private void OnDestroy() {
			CleanupEventListeners();
		}

		public void Init() {
			SetupEventListeners();

			if(_tabContainer != null) {
				_tabContainer.Init();
			}
		}

		public void Setup() {
			// Without the service, neither list is filled and no update is requested.
			if(_playerRelationshipService == null) {
				_logger.Error("Unable to Setup, no access to Player Relationship Service");
				return;
			}

			SetupFollowers(_playerRelationshipService.Followers);
			SetupFollowedPlayers(_playerRelationshipService.FollowedPlayers);

			// The lists already shown come from the service's current data. If Init ran first, the
			// RelationshipsUpdated handler rebuilds both lists whenever that event fires.
			_playerRelationshipService.UpdateRelationships();
		}

		private void SetupEventListeners() {
			if(_playerRelationshipService != null) {
				_playerRelationshipService.PlayerFollowed += OnPlayerFollowed;
				_playerRelationshipService.PlayerUnfollowed += OnPlayerUnfollowed;
				_playerRelationshipService.FollowerAdded += OnFollowerAdded;
				_playerRelationshipService.FollowerRemoved += OnFollowerRemoved;
				_playerRelationshipService.RelationshipsUpdated += OnRelationshipsUpdated;
			}
		}

		private void CleanupEventListeners() {
			if(_playerRelationshipService != null) {
				_playerRelationshipService.PlayerFollowed -= OnPlayerFollowed;
				_playerRelationshipService.PlayerUnfollowed -= OnPlayerUnfollowed;
				_playerRelationshipService.FollowerAdded -= OnFollowerAdded;
				_playerRelationshipService.FollowerRemoved -= OnFollowerRemoved;
				_playerRelationshipService.RelationshipsUpdated -= OnRelationshipsUpdated;
			}
		}

		/// <summary>
		/// Both setup methods log and skip only their own list when its container reference is
		/// missing, so the other list can still be filled.
		/// </summary>
		private void SetupFollowedPlayers(List<PlayerProfile> followedPlayers) {
			if(_followedPlayersContainer == null) {
				_logger.Error("Missing reference to Followed Players Container");
				return;
			}

			_followedPlayersContainer.Setup(followedPlayers, null);
		}

		private void SetupFollowers(List<PlayerProfile> followers) {
			if(_followerContainer == null) {
				_logger.Error("Missing reference to Follower Container");
				return;
			}

			_followerContainer.Setup(followers, null);
		}

		/// <summary>
		/// The profile argument is not used; the full followed list is re-read from the service, so
		/// follow and unfollow take the same path.
		/// </summary>
		private void OnPlayerFollowed(PlayerProfile playerProfile) {
			SetupFollowedPlayers(_playerRelationshipService.FollowedPlayers);
		}

		private void OnPlayerUnfollowed(PlayerProfile playerProfile) {
			SetupFollowedPlayers(_playerRelationshipService.FollowedPlayers);
		}

		private void OnFollowerAdded(PlayerProfile playerProfile) {
			SetupFollowers(_playerRelationshipService.Followers);
		}

		private void OnFollowerRemoved(PlayerProfile playerProfile) {
			SetupFollowers(_playerRelationshipService.Followers);
		}

		/// <summary>
		/// This uses the lists carried by the event instead of the service's properties.
		/// </summary>
		private void OnRelationshipsUpdated(List<PlayerProfile> followers, List<PlayerProfile> followedPlayers) {
			SetupFollowers(followers);
			SetupFollowedPlayers(followedPlayers);
		}
	}

}

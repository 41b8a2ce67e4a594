/*
 * Keeps the local player's friends list and incoming and outgoing friend requests, all keyed by
 * tag, and changes them through a REST friend API. Each action first checks that the service is
 * online. It then hands ExecuteThreadedAction two delegates: one makes the API call and captures
 * its result or exception, and the other updates the maps, sends a notification and raises an
 * event. The friends list, but not the request maps, is persisted as JSON in PlayerPrefs on pause
 * and quit and reloaded in Initialize. Presence updates from the linked presence service keep the
 * stored friend profiles current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

using DraroZo.Services.Rest.API.Api;
using DraroZo.Services.Rest.API.Model;
using DraroZo.Services.Rest.API.Client;
using DraroZo.Services.Utils;
using DraroZo.Avatar;

namespace DraroZo.Services.Client
{
    public class FriendsService : BaseService, IFriendsService, IRequireAppStateUpdate, IRequireReset, IGameService,
        IRequireService<IPlayerPresenceService>, IRequireService<PlayerDataService>, IRequireService<INotificationService>
    {
        /// <summary>
        /// This PlayerPrefs key holds the friends list as a JSON array of profiles. SaveFriendsList
        /// writes it, LoadCachedData reads it, and OnResetData deletes it.
        /// </summary>
        private const string CACHED_FRIENDSLIST_KEY = "CachedFriendsList";

        /// <summary>
        /// This map is created in LoadCachedData and OnResetData, not in the constructor, so it is
        /// null until Initialize runs.
        /// </summary>
        private Dictionary<string, PlayerProfile> _friendsList;

        private IPlayerPresenceService _playerPresenceService;
        private PlayerDataService _playerDataService;
        private INotificationService _notificationService;

        private FriendApi _friendApi;

        public event FriendEventHandler FriendRequestReceived;
        public event FriendEventHandler FriendRequestSent;
        public event FriendEventHandler FriendRequestAccepted;
        public event FriendEventHandler FriendRequestDeclined;
        public event FriendEventHandler FriendRequestCancelled;
        public event FriendEventHandler FriendRemoved;
        public event FriendListEventHandler FriendListUpdated;
        public event FriendRequestEventHandler FriendRequestsUpdated;

        /// <summary>
        /// The request maps are created in the constructor, so they exist before Initialize. They
        /// live only in memory; a restart needs FetchFriendRequests to fill them again.
        /// </summary>
        private Dictionary<string, PlayerProfile> _incomingFriendRequests;
        private Dictionary<string, PlayerProfile> _outgoingFriendRequests;

        public FriendsService() : base()
        {
            _incomingFriendRequests = new Dictionary<string, PlayerProfile>();
            _outgoingFriendRequests = new Dictionary<string, PlayerProfile>();
        }

        public override Type GetIType()
        {
            // Returns the interface type rather than the concrete class.
            return typeof(IFriendsService);
        }

        public override void GoOffline()
        {
            // The action methods guard on _status rather than on the client. FetchFriends and
            // FetchFriendRequests have no guard, so if they are called now, the null client throws
            // inside their try blocks and the failure is only logged.
            _friendApi = null;

            // Change status
            ChangeStatus(ServiceStatus.OFFLINE);
        }

        public override void GoOnline()
        {
            // The client has to exist before the two fetches below, because their first delegates
            // call it.
            _friendApi = new FriendApi(GameConfig.FriendApiEndpoint);

            FetchFriends();
            FetchFriendRequests();

            // Change status
            ChangeStatus(ServiceStatus.ONLINE);
        }

        public override void Initialize()
        {
            // LoadCachedData queries the presence service for every cached friend. The presence
            // link must therefore be made before this, or the resulting exception is swallowed by
            // its catch-all and the cache is not loaded.
            LoadCachedData();
        }

        public void OnResetData()
        {
            // Only the friends list is reset here; the incoming and outgoing request maps keep
            // their entries.
            _friendsList = new Dictionary<string, PlayerProfile>();

            // Clear cached friends list
            if (PlayerPrefs.HasKey(CACHED_FRIENDSLIST_KEY))
            {
                PlayerPrefs.DeleteKey(CACHED_FRIENDSLIST_KEY);
            }
        }

        public void SendFriendRequest(PlayerProfile playerProfile)
        {
            // When the service is not online the call is silently dropped: no request, no event
            // and no error log.
            if (_status != ServiceStatus.ONLINE)
                return;

            // Both delegates capture these locals. The first stores the API result or the
            // exception, and the second reads them to decide whether to touch local state.
            Status response = null;
            Exception catchedException = null;

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    UserId userId = new UserId(playerProfile.LanroraTag);
                    response = _friendApi.FriendsAddPost(userId);
                }
                catch (Exception e)
                {
                    catchedException = e;
                    response = null;
                }
            }, () =>
            {
                if (catchedException != null)
                {
                    Debug.LogError(string.Format("FriendsService -- Failed to Send a friend request, exception: {0}", catchedException.Message));
                    return;
                }

                if (response == null)
                {
                    Debug.LogError(string.Format("FriendsService -- Received a null response when sending a friend request"));
                    return;
                }

                // Add to Outgoing Friend Requests
                _outgoingFriendRequests[playerProfile.LanroraTag] = playerProfile;

                // A missing notification service only costs the notification; the local map and
                // the FriendRequestSent event still go ahead.
                if (_notificationService == null)
                {
                    Debug.LogWarning("FriendsService -- Unable to send Friend Request Received notification, no access to notifications service");
                }
                else
                {
                    // The notification is addressed to the receiving player's tag, telling them a
                    // request has arrived.
                    _notificationService.SendInternalNotification(playerProfile.LanroraTag, NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED);
                }

                if (FriendRequestSent != null)
                {
                    FriendRequestSent(playerProfile);
                }
            });
        }

        public void CancelFriendRequest(PlayerProfile player)
        {
            if (_status != ServiceStatus.ONLINE)
                return;

            Status response = null;
            Exception catchedException = null;

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    UserId userId = new UserId(player.LanroraTag);
                    response = _friendApi.FriendsDeclinePost(userId);
                }
                catch (Exception e)
                {
                    catchedException = e;
                    response = null;
                }
            }, () =>
            {
                if (catchedException != null)
                {
                    Debug.LogError(string.Format("FriendsService -- Failed to Cancel a friend request, exception: {0}", catchedException.Message));
                    return;
                }

                if (response == null)
                {
                    Debug.LogError(string.Format("FriendsService -- Received a null response when cancelling a friend request"));
                    return;
                }

                // Remove from Outgoing Friend Requests
                if (!_outgoingFriendRequests.ContainsKey(player.LanroraTag))
                {
                    Debug.LogError("Congratulations! You just cancelled a friend request that wasn't even listed in your outgoing requests");
                }
                else
                {
                    _outgoingFriendRequests.Remove(player.LanroraTag);
                }

                if (FriendRequestCancelled != null)
                {
                    FriendRequestCancelled(player);
                }
            });
        }

        public void AcceptFriendRequest(PlayerProfile player)
        {
            if (_status != ServiceStatus.ONLINE)
                return;

            Status response = null;
            Exception catchedException = null;

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    UserId userId = new UserId(player.LanroraTag);
                    response = _friendApi.FriendsAcceptPost(userId);
                }
                catch (Exception e)
                {
                    catchedException = e;
                    response = null;
                }
            }, () =>
            {
                if (catchedException != null)
                {
                    Debug.LogError(string.Format("Failed to Accept Friend Request, exception: {0}", catchedException.Message));
                    return;
                }

                // Remove from Incoming Friend Requests
                if (!_incomingFriendRequests.ContainsKey(player.LanroraTag))
                {
                    Debug.LogError("Congratulations! You just accepted a friend request that wasn't even listed in incoming requests *slow clap*");
                }
                else
                {
                    _incomingFriendRequests.Remove(player.LanroraTag);
                }

                // Add to friends list
                _friendsList.Add(player.LanroraTag, player);

                if (_notificationService == null)
                {
                    Debug.LogWarning("FriendsService -- Unable to send Friend Request Accepted notification, no access to notifications service");
                }
                else
                {
                    // The requester is notified under their own tag that the request was accepted.
                    _notificationService.SendInternalNotification(player.LanroraTag, NotificationContentIdentifier.FRIEND_REQUEST_ACCEPTED);
                }

                if (FriendRequestAccepted != null)
                {
                    FriendRequestAccepted(player);
                }
            });
        }

        public void DeclineFriendRequest(PlayerProfile player)
        {
            if (_status != ServiceStatus.ONLINE)
                return;

            Status response = null;
            Exception catchedException = null;

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    UserId userId = new UserId(player.LanroraTag);
                    response = _friendApi.FriendsDeclinePost(userId);
                }
                catch (Exception e)
                {
                    catchedException = e;
                    response = null;
                }
            }, () =>
            {
                if (catchedException != null)
                {
                    Debug.LogError(string.Format("FriendsService -- Failed to Decline a friend request, exception: {0}", catchedException.Message));
                    return;
                }

                if (response == null)
                {
                    Debug.LogError(string.Format("FriendsService -- Received a null response when declining a friend request"));
                    return;
                }

                // Remove from Incoming Friend Requests
                if (!_incomingFriendRequests.ContainsKey(player.LanroraTag))
                {
                    Debug.LogError("Congratulations! You just declined a friend request that wasn't even listed in your incoming requests");
                }
                else
                {
                    _incomingFriendRequests.Remove(player.LanroraTag);
                }

                if (FriendRequestDeclined != null)
                {
                    FriendRequestDeclined(player);
                }
            });
        }

        public void RemoveFriend(PlayerProfile player)
        {
            if (_status != ServiceStatus.ONLINE)
                return;

            Status response = null;
            Exception catchedException = null;

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    UserId userId = new UserId(player.LanroraTag);
                    response = _friendApi.FriendsRemovePost(userId);
                }
                catch (Exception e)
                {
                    catchedException = e;
                    response = null;
                }
            }, () =>
            {
                if (catchedException != null)
                {
                    Debug.LogError(string.Format("FriendsService -- Failed to Remove a friend, exception: {0}", catchedException.Message));
                    return;
                }

                if (response == null)
                {
                    Debug.LogError(string.Format("FriendsService -- Received a null response when Removing a friend"));
                    return;
                }

                // Remove from Friend List
                if (!_friendsList.ContainsKey(player.LanroraTag))
                {
                    Debug.LogError("Congratulations! You just removed a friend that wasn't even listed in your friends list");
                }
                else
                {
                    _friendsList.Remove(player.LanroraTag);
                }

                if (FriendRemoved != null)
                {
                    FriendRemoved(player);
                }
            });
        }

        /// <summary>
        /// Replaces the friends list with the server's copy. Unlike the action methods, this does
        /// not check _status before calling the API.
        /// </summary>
        public void FetchFriends()
        {
            UserProfiles friends = null;
            Exception catchedExceptionFriends = null;

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    friends = _friendApi.FriendsGet();
                }
                catch (Exception e)
                {
                    friends = null;
                    catchedExceptionFriends = e;
                }
            }, () =>
            {
                // Handle data
                if (friends == null || friends._UserProfiles == null)
                {
                    Debug.LogError(string.Format("Failed to retrieve friends, exception: {0}", catchedExceptionFriends != null ? catchedExceptionFriends.Message : "null"));
                    return;
                }

                _friendsList.Clear();
                PlayerProfile profile = null;
                foreach (UserProfile rp in friends._UserProfiles)
                {
                    // Profiles that fail to convert are skipped without a log entry, unlike in
                    // FetchFriendRequests.
                    profile = ServiceUtils.ConvertToPlayerProfile(rp);
                    if (profile == null)
                        continue;

                    // The online flag is a snapshot taken at fetch time; later changes arrive
                    // through OnPlayerStatusUpdated.
                    profile.IsOnline = _playerPresenceService.IsPlayerOnline(rp.UserId);

                    // When the server lists the same id twice, the first occurrence is kept and
                    // each later one is logged and skipped.
                    if (_friendsList.ContainsKey(rp.UserId))
                    {
                        Debug.LogError(string.Format("FriendsService -- Received a duplicate player profile in friends list with ID {0}, skipping", rp.UserId));
                        continue;
                    }

                    _friendsList.Add(rp.UserId, profile);
                }

                if (FriendListUpdated != null)
                {
                    // Listeners receive a new list, so changing it does not affect the map.
                    FriendListUpdated(new List<PlayerProfile>(_friendsList.Values));
                }
            });
        }

        public List<PlayerProfile> GetAllFriends()
        {
            // The result is a fresh list built on each call; adding or removing items does not
            // change the service's map.
            return new List<PlayerProfile>(_friendsList.Values);
        }

        public PlayerProfile GetFriend(string lanroraTag)
        {
            // Returns null for a tag that is not a friend.
            if (_friendsList.ContainsKey(lanroraTag))
                return _friendsList[lanroraTag];

            return null;
        }

        public List<PlayerProfile> GetIncomingFriendRequests()
        {
            return new List<PlayerProfile>(_incomingFriendRequests.Values);
        }

        public List<PlayerProfile> GetOutgoingFriendRequests()
        {
            return new List<PlayerProfile>(_outgoingFriendRequests.Values);
        }

        /// <summary>
        /// Rebuilds both request maps from the server's response and then raises
        /// FriendRequestsUpdated with copies of each map.
        /// </summary>
        public void FetchFriendRequests()
        {
            FriendRequests friendRequests = null;
            Exception catchedExceptionRequests = null;

            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    friendRequests = _friendApi.FriendsRequestsGet();
                }
                catch (Exception e)
                {
                    friendRequests = null;
                    catchedExceptionRequests = e;
                }
            }, () =>
            {
                // Handle data
                if (friendRequests == null)
                {
                    Debug.LogError(string.Format("Failed to retrieve friend requests, exception: {0}", catchedExceptionRequests != null ? catchedExceptionRequests.Message : "null"));
                    return;
                }

                if (friendRequests.Incoming == null)
                {
                    Debug.LogError(string.Format("FriendsService -- Received null for incoming friend requests"));
                }
                else
                {
                    // Both maps are cleared inside the Incoming branch, before either list is
                    // read, so a valid response replaces both sets of entries rather than merging
                    // with them.
                    _incomingFriendRequests.Clear();
                    _outgoingFriendRequests.Clear();
                    PlayerProfile profile = null;
                    foreach (UserProfile rp in friendRequests.Incoming)
                    {
                        profile = ServiceUtils.ConvertToPlayerProfile(rp);
                        if (profile == null)
                        {
                            Debug.LogError(string.Format("FriendsService -- Received a null player profile in incoming friend requests"));
                            continue;
                        }
                        else
                        {
                            profile.IsOnline = _playerPresenceService.IsPlayerOnline(rp.UserId);

                            // Duplicates keep the first profile for an id, matching FetchFriends.
                            if (_incomingFriendRequests.ContainsKey(rp.UserId))
                            {
                                Debug.LogError(string.Format("FriendsService -- Received a duplicate player profile in incoming friend requests with ID {0}, skipping", rp.UserId));
                                continue;
                            }

                            _incomingFriendRequests.Add(rp.UserId, profile);
                        }
                    }
                }

                if (friendRequests.Outgoing == null)
                {
                    Debug.LogError(string.Format("FriendsService -- Received null for outgoing friend requests"));
                }
                else
                {
                    PlayerProfile profile = null;
                    foreach (UserProfile rp in friendRequests.Outgoing)
                    {
                        profile = ServiceUtils.ConvertToPlayerProfile(rp);
                        if (profile == null)
                        {
                            Debug.LogError(string.Format("FriendsService -- Received a null player profile in outgoing friend requests"));
                            continue;
                        }
                        else
                        {
                            profile.IsOnline = _playerPresenceService.IsPlayerOnline(rp.UserId);

                            if (_outgoingFriendRequests.ContainsKey(rp.UserId))
                            {
                                Debug.LogError(string.Format("FriendsService -- Received a duplicate player profile in outgoing friend requests with ID {0}, skipping", rp.UserId));
                                continue;
                            }

                            _outgoingFriendRequests.Add(rp.UserId, profile);
                        }
                    }
                }

                // The event fires whenever a response arrived, even if one or both parts were
                // null.
                if (FriendRequestsUpdated != null)
                {
                    FriendRequestsUpdated(new List<PlayerProfile>(_incomingFriendRequests.Values), new List<PlayerProfile>(_outgoingFriendRequests.Values));
                }
            });
        }

        public bool IsRequestPending(string lanroraTag)
        {
            // Returns true for a request in either direction. For example, a tag present only in
            // the incoming map still counts as pending.
            return _outgoingFriendRequests.ContainsKey(lanroraTag) || _incomingFriendRequests.ContainsKey(lanroraTag);
        }

        private void OnPlayerStatusUpdated(PlayerProfile player)
        {
            // This only refreshes players who are already friends; a status update never adds
            // anyone. The null check covers updates that arrive before Initialize has created the
            // map.
            if (_friendsList != null && _friendsList.ContainsKey(player.LanroraTag))
            {
                _friendsList[player.LanroraTag] = player;
            }
        }

        public void OnApplicationPaused(bool isPaused)
        {
            // Saving only when pausing, not when resuming, persists the list at the point the app
            // may be suspended or killed.
            if (isPaused)
            {
                SaveFriendsList();
            }
        }

        public void OnApplicationQuit()
        {
            SaveFriendsList();
        }

        public void LinkService(IPlayerPresenceService playerPresenceService)
        {
            _playerPresenceService = playerPresenceService;

            // Subscribe to certain playerPresence events
            _playerPresenceService.PlayerStatusUpdated += OnPlayerStatusUpdated;
        }

        public void LinkService(PlayerDataService playerDataService)
        {
            _playerDataService = playerDataService;
        }

        public void LinkService(INotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        private void LoadCachedData()
        {
            // The map starts empty so that a missing or unreadable cache still leaves a usable,
            // empty list.
            _friendsList = new Dictionary<string, PlayerProfile>();

            try
            {
                // Load friends list from disk
                string cachedFriends = PlayerPrefs.GetString(CACHED_FRIENDSLIST_KEY, string.Empty);
                // An absent key falls back to the empty default, and the cache is skipped.
                if (!string.IsNullOrEmpty(cachedFriends))
                {
                    List<PlayerProfile> friendsList = JsonConvert.DeserializeObject<List<PlayerProfile>>(cachedFriends);
                    for (int i = 0; i < friendsList.Count; ++i)
                    {
                        // Entries without a tag are dropped because the tag is the map key. A
                        // repeated tag makes Add throw; the catch then logs the raw string, and
                        // entries added before it remain.
                        if (!string.IsNullOrEmpty(friendsList[i].LanroraTag))
                        {
                            friendsList[i].IsOnline = _playerPresenceService.IsPlayerOnline(friendsList[i].LanroraTag);
                            _friendsList.Add(friendsList[i].LanroraTag, friendsList[i]);
                        }
                    }
                }
            }
            catch
            {
                // The catch has no filter, so JSON errors, a null deserialized list and
                // presence-service exceptions all end here with only a log entry.
                Debug.LogError("Friends list exploded, string: " + PlayerPrefs.GetString(CACHED_FRIENDSLIST_KEY, string.Empty));
            }
        }

        private void SaveFriendsList()
        {
            // An empty list deletes the key instead of writing "[]". For example, after the last
            // friend is removed, the next start sees no key and loads nothing rather than an older
            // saved list.
            if (_friendsList.Count > 0)
            {
                PlayerPrefs.SetString(CACHED_FRIENDSLIST_KEY, JsonConvert.SerializeObject(new List<PlayerProfile>(_friendsList.Values)));
            }
            else if (PlayerPrefs.HasKey(CACHED_FRIENDSLIST_KEY))
            {
                PlayerPrefs.DeleteKey(CACHED_FRIENDSLIST_KEY);
            }
        }
    }
}

/*
 * Runs the social chat panel, where a tab container switches between global chat, friends, online
 * players, friend requests and relationships, and private and bot chatrooms open over them. Three
 * dictionaries keyed by LanroraTag mirror the friends service's friends, incoming requests and
 * outgoing requests. Each service event edits these lookups or replaces them wholesale, then the
 * affected containers are refilled from fresh lists. The first Setup subscribes to events, builds
 * the lookups, wires buttons and initialises the tabs, and every Setup and Close clears friend
 * notifications for the visible list.
 */
using System.Collections.Generic;
using DraroZo.Services.Client;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Services;

namespace DraroZo.Avatar
{
    public class MainChatPanel : BasePanel
    {
        [Header("Tabs")]
        [SerializeField]
        private TabContainer _tabContainer = null;

        [Header("Containers")]
        [SerializeField]
        private GlobalChatroomPanel _globalChatroomPanel = null;
        [SerializeField]
        private PrivateChatroomPanel _privateChatroomPanel = null;
        [SerializeField]
        private BotChatroomPanel _botChatroomPanel = null;
        [SerializeField]
        private PlayerListContainer _friendsListContainer = null;
        [SerializeField]
        private PlayerListContainer _onlinePlayersContainer = null;
        [SerializeField]
        private FriendRequestsContainer _friendRequestsContainer = null;
        [SerializeField]
        private PlayerRelationshipContainer _playerRelationshipContainer = null;

        [Header("Top bar")]
        [SerializeField]
        private TextMeshProUGUI _topBarStatusText = null;
        [SerializeField]
        private Button _backButton = null;

        [SerializeField, Header("Connection Indicator")]
        private RealTimeChatConnectionIndicator _channelConnectionIndicator = null;


        /// <summary>
        /// Friends, incoming requests and outgoing requests keyed by LanroraTag. All three are
        /// created during the first Setup and are null before it.
        /// </summary>
        private Dictionary<string, PlayerProfile> _friends;
        private Dictionary<string, PlayerProfile> _incomingFriendRequests;
        private Dictionary<string, PlayerProfile> _outgoingRequests;
        /// <summary>
        /// Set at the end of the first Setup, so events are subscribed and lookups built only once
        /// per panel.
        /// </summary>
        private bool _isInitialized;


        [Header("Text Formats")]
        [SerializeField]
        private string _friendsListHeaderFormat = "Friends";
        [SerializeField]
        private string _globalChatHeaderFormat = "Global Chat";
        [SerializeField]
        private string _onlinePlayersListHeaderFormat = "Online Players";
        /// <summary>
        /// Passed to string.Format with the chat partner's name as {0}.
        /// </summary>
        [SerializeField]
        private string _privateChatHeaderFormat = "Chatting with {0}";
        [SerializeField]
        private string _friendRequestsHeaderFormat = "Friend Requests";
        [SerializeField]
        private string _playerRelationshipsHeaderFormat = string.Empty;


        /// <summary>
        /// Unsubscribing from the static PrivateChatRequested event keeps it from calling into this
        /// destroyed panel. Removing a handler that was never added has no effect, so this also
        /// runs if Setup never did.
        /// </summary>
        private void OnDestroy()
        {
            RemoveCallbacks();
        }

        /// <summary>
        /// TabChanged is subscribed and the lookups are built before the tab container is
        /// initialised, so any tab change it reports finds them ready. Later calls skip straight to
        /// notification clearing.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            if (!_isInitialized)
            {
                AssignCallbacks();
                InitPanelsAndContainers();
                InitButtons();
                if (_tabContainer != null)
                {
                    _tabContainer.Init();
                }
                _isInitialized = true;
            }

            // Clears only one kind of notification: received requests when the requests list is
            // visible, otherwise accepted requests when the friends list is visible. If both are
            // active, the requests list wins.
            if (_friendRequestsContainer != null && _friendRequestsContainer.gameObject.activeSelf)
            {
                RemoveNotifications(NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED);
            }
            else if (_friendsListContainer != null && _friendsListContainer.gameObject.activeSelf)
            {
                RemoveNotifications(NotificationContentIdentifier.FRIEND_REQUEST_ACCEPTED);
            }
        }

        /// <summary>
        /// Clears the same notification kinds as Setup before the base class closes the panel.
        /// </summary>
        public override void Close()
        {
            if (_friendRequestsContainer != null && _friendRequestsContainer.gameObject.activeSelf)
            {
                RemoveNotifications(NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED);
            }
            else if (_friendsListContainer != null && _friendsListContainer.gameObject.activeSelf)
            {
                RemoveNotifications(NotificationContentIdentifier.FRIEND_REQUEST_ACCEPTED);
            }

            base.Close();
        }

        /// <summary>
        /// Switches to the tab at index 1 and shows the adverts content of the global chatroom.
        /// </summary>
        public void OpenChatAdvertises()
        {
            if (_tabContainer != null)
            {
                _tabContainer.ChangeTab(1);
            }

            if (_globalChatroomPanel != null)
            {
                _globalChatroomPanel.ChangeContent(ChatContentIdentifier.ADVERTS);
                _globalChatroomPanel.UpdateChatAdvertPanel(true, null, null);
            }
        }

        private enum ContentIdentifier
        {
            KEYBOARD,
            GIFT,
            EMOJI
        }

        /// <summary>
        /// Panels are set up first, then the lookups are filled from the service's current lists,
        /// then every container is drawn from them. Without a friends service the lookups stay
        /// empty and the containers get empty lists.
        /// </summary>
        private void InitPanelsAndContainers()
        {
            if (_globalChatroomPanel != null)
            {
                _globalChatroomPanel.Setup();
            }
            if (_privateChatroomPanel != null)
            {
                _privateChatroomPanel.Setup();
            }
            if (_botChatroomPanel != null)
            {
                _botChatroomPanel.Setup();
            }

            _friends = new Dictionary<string, PlayerProfile>();
            _incomingFriendRequests = new Dictionary<string, PlayerProfile>();
            _outgoingRequests = new Dictionary<string, PlayerProfile>();

            if (_friendsService != null)
            {
                SetupFriendsLookup(_friendsService.GetAllFriends());
                SetupFriendRequestLookups(_friendsService.GetIncomingFriendRequests(),
                    _friendsService.GetOutgoingFriendRequests());
            }
            else
            {
                Debug.LogError("MainChatPanel -- Unable to access Friends Service");
            }

            if (_playerRelationshipContainer != null)
			{
                _playerRelationshipContainer.Init();
			}

            UpdateOnlinePlayersList();
            UpdateFriendsList();
            UpdateFriendRequests();
        }

        /// <summary>
        /// Clearing before adding keeps the back button from holding more than one HandleBack
        /// action.
        /// </summary>
        private void InitButtons()
        {
            _backButton.RemoveAllActions();
            _backButton.AddAction(HandleBack);
        }

        private void AssignCallbacks()
        {
            TownChatPanel.PrivateChatRequested += OnPrivateChatRequested;
            if (_playerPresenceService != null)
            {
                _playerPresenceService.PlayerStatusUpdated += OnPlayerStatusUpdated;
            }
            if (_friendsService != null)
            {
                _friendsService.FriendRequestReceived += OnFriendRequestReceived;
                _friendsService.FriendRequestSent += OnFriendRequestSent;
                _friendsService.FriendRequestCancelled += OnFriendRequestCancelled;
                _friendsService.FriendRequestAccepted += OnFriendRequestAccepted;
                _friendsService.FriendRequestDeclined += OnFriendRequestDeclined;
                _friendsService.FriendRemoved += OnFriendRemoved;
                _friendsService.FriendListUpdated += OnFriendListUpdated;
                _friendsService.FriendRequestsUpdated += OnFriendRequestsUpdated;
            }
            if (_tabContainer != null)
            {
                _tabContainer.TabChanged += OnTabChanged;
            }
        }

        private void RemoveCallbacks()
        {
            TownChatPanel.PrivateChatRequested -= OnPrivateChatRequested;
            if (_playerPresenceService != null)
            {
                _playerPresenceService.PlayerStatusUpdated -= OnPlayerStatusUpdated;
            }
            if (_friendsService != null)
            {
                _friendsService.FriendRequestReceived -= OnFriendRequestReceived;
                _friendsService.FriendRequestSent -= OnFriendRequestSent;
                _friendsService.FriendRequestCancelled -= OnFriendRequestCancelled;
                _friendsService.FriendRequestAccepted -= OnFriendRequestAccepted;
                _friendsService.FriendRequestDeclined -= OnFriendRequestDeclined;
                _friendsService.FriendRemoved -= OnFriendRemoved;
                _friendsService.FriendListUpdated -= OnFriendListUpdated;
                _friendsService.FriendRequestsUpdated -= OnFriendRequestsUpdated;
            }
            if (_tabContainer != null)
            {
                _tabContainer.TabChanged -= OnTabChanged;
            }
        }

        private void UpdateOnlinePlayersList()
        {
            if (_playerPresenceService != null && _onlinePlayersContainer != null)
            {
                // The container receives OnPrivateChatRequested, the same handler the town chat
                // event triggers.
                _onlinePlayersContainer.Setup(_playerPresenceService.GetPresentPlayers(), OnPrivateChatRequested);
            }
        }

        private void UpdateFriendsList()
        {
            if (_friends != null && _friendsListContainer != null)
            {
                // A new list is copied from the dictionary values each time, so the container does
                // not hold the live collection the handlers keep editing.
                _friendsListContainer.Setup(new List<PlayerProfile>(_friends.Values), OnPrivateChatRequested);
            }
        }

        private void UpdateFriendRequests()
        {
            if (_friendRequestsContainer != null)
            {
                _friendRequestsContainer.Setup(new List<PlayerProfile>(_incomingFriendRequests.Values),
                    new List<PlayerProfile>(_outgoingRequests.Values));
            }
        }

        /// <summary>
        /// Closes the innermost view first: an open private chat, else an open bot chat, else it
        /// returns to the previous panel. With both chats open, one press closes only the private
        /// one.
        /// </summary>
        public void HandleBack()
        {
            if (_privateChatroomPanel != null && _privateChatroomPanel.gameObject.activeSelf)
            {
                _privateChatroomPanel.gameObject.SetGameObjectActive(false);
            }
            else if (_botChatroomPanel != null && _botChatroomPanel.gameObject.activeSelf)
            {
                _botChatroomPanel.SetGameObjectActive(false);
            }
            else if (_panelManager != null)
            {
                _panelManager.ShowPreviousPanel();
            }
        }

        /// <summary>
        /// Rebuilds from scratch; Dictionary.Add throws if two profiles in the list share a
        /// LanroraTag.
        /// </summary>
        private void SetupFriendsLookup(List<PlayerProfile> allFriends)
        {
            _friends.Clear();
            foreach (PlayerProfile friend in allFriends)
            {
                _friends.Add(friend.LanroraTag, friend);
            }
        }

        /// <summary>
        /// Both request lookups are cleared before refilling, so profiles missing from the new
        /// lists are dropped. Duplicate tags within one list make Add throw.
        /// </summary>
        private void SetupFriendRequestLookups(List<PlayerProfile> incomingRequests, List<PlayerProfile> outgoingRequests)
        {
            _incomingFriendRequests.Clear();
            _outgoingRequests.Clear();
            foreach (PlayerProfile request in incomingRequests)
            {
                _incomingFriendRequests.Add(request.LanroraTag, request);
            }

            foreach (PlayerProfile request in outgoingRequests)
            {
                _outgoingRequests.Add(request.LanroraTag, request);
            }
        }

        /// <summary>
        /// A null player opens the bot chatroom instead of a private one, and the header then uses
        /// a fixed bot name. Nothing happens without a chat service, and the channel is switched
        /// before the panel is shown.
        /// </summary>
        private void OnPrivateChatRequested(PlayerProfile player)
        {
            if (_chatService == null)
            {
                return;
            }

            if (player != null)
			{
                _privateChatroomPanel.SwitchChannel(player);
			}

            _privateChatroomPanel.SetGameObjectActive(player != null);
            _botChatroomPanel.SetGameObjectActive(player == null);
            _topBarStatusText.SetText(string.Format(_privateChatHeaderFormat,
                player != null ? player.Name : "Sarah"));
        }

        /// <summary>
        /// Matches the active tab body against each container's GameObject; the first match sets
        /// the header and refreshes that view. Both chatroom overlays are hidden afterwards on
        /// every tab change, matched or not.
        /// </summary>
        private void OnTabChanged(TabContainer.Tab activeTab, int tabIndex)
        {
            if (_friendsListContainer != null && activeTab.Body == _friendsListContainer.gameObject)
            {
                _topBarStatusText.SetText(_friendsListHeaderFormat);
                // The cached lookup is drawn right away, before the service is asked to fetch
                // friends again.
                UpdateFriendsList();
                if (_friendsService != null)
                {
                    _friendsService.FetchFriends();
                }
                else
                {
                    Debug.LogError("MainChatPanel -- Unable to access Friends Service");
                }
                RemoveNotifications(NotificationContentIdentifier.FRIEND_REQUEST_ACCEPTED);
            }
            else if (_globalChatroomPanel != null && activeTab.Body == _globalChatroomPanel.gameObject)
            {
                _topBarStatusText.SetText(_globalChatHeaderFormat);
            }
            else if (_onlinePlayersContainer != null && activeTab.Body == _onlinePlayersContainer.gameObject)
            {
                _topBarStatusText.SetText(_onlinePlayersListHeaderFormat);
                UpdateOnlinePlayersList();
            }
            else if (_friendRequestsContainer != null && activeTab.Body == _friendRequestsContainer.gameObject)
            {
                _topBarStatusText.SetText(_friendRequestsHeaderFormat);
                UpdateFriendRequests();
                if (_friendsService != null)
                {
                    _friendsService.FetchFriendRequests();
                }
                else
                {
                    Debug.LogError("MainChatPanel -- Unable to access Friends Service");
                }
                RemoveNotifications(NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED);
            }
            else if (_playerRelationshipContainer != null && activeTab.Body == _playerRelationshipContainer.gameObject)
			{
                _topBarStatusText.SetText(_playerRelationshipsHeaderFormat);
                _playerRelationshipContainer.Setup();
            }

            _privateChatroomPanel.SetGameObjectActive(false);
            _botChatroomPanel.SetGameObjectActive(false);
        }

        private void OnPlayerStatusUpdated(PlayerProfile playerProfile)
        {
            if (playerProfile == null)
            {
                return;
            }

            // The online list is always redrawn. The friends lookup only replaces an existing
            // entry and never adds a player who is not already a friend.
            UpdateOnlinePlayersList();

            if (_friends != null && _friends.ContainsKey(playerProfile.LanroraTag))
            {
                _friends[playerProfile.LanroraTag] = playerProfile;
                UpdateFriendsList();
            }
        }

        private void OnFriendRequestSent(PlayerProfile playerProfile)
        {
            // The ContainsKey check keeps a repeated event from throwing on Add; the online list
            // is redrawn either way.
            if (!_outgoingRequests.ContainsKey(playerProfile.LanroraTag))
            {
                _outgoingRequests.Add(playerProfile.LanroraTag, playerProfile);
                UpdateFriendRequests();
            }

            UpdateOnlinePlayersList();
        }

        private void OnFriendRequestReceived(PlayerProfile playerProfile)
        {
            if (!_incomingFriendRequests.ContainsKey(playerProfile.LanroraTag))
            {
                _incomingFriendRequests.Add(playerProfile.LanroraTag, playerProfile);
                UpdateFriendRequests();
            }

            UpdateOnlinePlayersList();
        }

        /// <summary>
        /// Adds the profile as a friend, overwriting any existing entry, then removes the tag from
        /// both request lookups because either an incoming or an outgoing request may have led
        /// here. RemoveFriendRequestFromLookup already redraws the request and online lists, so
        /// only the friends list is left to redraw.
        /// </summary>
        private void OnFriendRequestAccepted(PlayerProfile playerProfile)
        {
            if (playerProfile == null)
            {
                return;
            }

            if (_friends == null)
            {
                _friends = new Dictionary<string, PlayerProfile>();
            }

            if (!_friends.ContainsKey(playerProfile.LanroraTag))
            {
                _friends.Add(playerProfile.LanroraTag, playerProfile);
            }
            else
            {
                Debug.LogWarning("OnFriendAdded -- Friend already found in the _friends lookup, updating existing value");
                _friends[playerProfile.LanroraTag] = playerProfile;
            }

            RemoveFriendRequestFromLookup(playerProfile);
            UpdateFriendsList();
        }

        /// <summary>
        /// Declined and cancelled requests both just leave the lookups, which redraws the request
        /// and online lists.
        /// </summary>
        private void OnFriendRequestDeclined(PlayerProfile playerProfile)
        {
            RemoveFriendRequestFromLookup(playerProfile);
        }

        private void OnFriendRequestCancelled(PlayerProfile playerProfile)
        {
            RemoveFriendRequestFromLookup(playerProfile);
        }


        /// <summary>
        /// A null profile or a missing lookup returns early without redrawing. Otherwise both lists
        /// are redrawn even when the tag was not a friend.
        /// </summary>
        private void OnFriendRemoved(PlayerProfile playerProfile)
        {
            if (playerProfile == null)
            {
                return;
            }

            if (_friends == null)
            {
                return;
            }

            if (_friends.ContainsKey(playerProfile.LanroraTag))
            {
                _friends.Remove(playerProfile.LanroraTag);
            }

            UpdateFriendsList();
            UpdateOnlinePlayersList();
        }

        /// <summary>
        /// Replaces the whole friends lookup with the service's list rather than merging.
        /// </summary>
        private void OnFriendListUpdated(List<PlayerProfile> friendList)
        {
            SetupFriendsLookup(friendList);
            UpdateFriendsList();
        }

        /// <summary>
        /// Replaces both request lookups, then redraws the requests and the online list.
        /// </summary>
        private void OnFriendRequestsUpdated(List<PlayerProfile> incomingRequests, List<PlayerProfile> outgoingRequests)
        {
            SetupFriendRequestLookups(incomingRequests, outgoingRequests);
            UpdateFriendRequests();
            UpdateOnlinePlayersList();
        }

        /// <summary>
        /// Checks both lookups, since the tag is not known to be in either one, then redraws the
        /// requests and online lists. For example, cancelling an outgoing request removes the tag
        /// only from the outgoing lookup, and the incoming check finds nothing.
        /// </summary>
        private void RemoveFriendRequestFromLookup(PlayerProfile playerProfile)
        {
            if (_outgoingRequests.ContainsKey(playerProfile.LanroraTag))
            {
                _outgoingRequests.Remove(playerProfile.LanroraTag);
            }
            if (_incomingFriendRequests.ContainsKey(playerProfile.LanroraTag))
            {
                _incomingFriendRequests.Remove(playerProfile.LanroraTag);
            }
            UpdateFriendRequests();
            UpdateOnlinePlayersList();
        }

        /// <summary>
        /// Only INTERNAL notifications with the given content id are removed. Without a
        /// notification service a warning is logged and nothing changes.
        /// </summary>
        private void RemoveNotifications(NotificationContentIdentifier contentId)
        {
            if (_notificationService == null)
            {
                Debug.LogWarning("MainChatPanel -- Unable to access notification service");
                return;
            }

            _notificationService.RemoveNotifications(NotificationCategory.INTERNAL, contentId);
        }
    }
}

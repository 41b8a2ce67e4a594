/*
 * Turns presence and follow-relationship events into short text lines for a feed. Initialize
 * subscribes five handlers to the two linked services. Each handler picks a message identifier and
 * passes the player's name to HandleFeedMessage, which fills the matching template and raises
 * FeedMessageReceived. Both LinkService calls must run before Initialize, because Initialize
 * subscribes through the references they store.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar;

namespace DraroZo.Services.Client
{
    public class FeedService : BaseService, IGameService, IRequireService<IPlayerPresenceService>,
        IRequireService<PlayerRelationshipService>
    {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(FeedService));

        private IPlayerPresenceService _playerPresenceService;
        private PlayerRelationshipService _playerRelationshipService;

        /// <summary>
        /// This is a public delegate field rather than an event, so outside code can assign or
        /// invoke it directly. While it is null, HandleFeedMessage skips formatting altogether.
        /// </summary>
        public FeedMessageHandler FeedMessageReceived;

        /// <summary>
        /// The templates are keyed by identifier, and {0} receives the player name. For example,
        /// with the name Rook the PLAYER_ONLINE entry yields "Rook came online!".
        /// </summary>
        private readonly Dictionary<FeedMessageIdentifier, string> _messageLookup = new Dictionary<FeedMessageIdentifier, string>
        {
            {FeedMessageIdentifier.PLAYER_ONLINE, "{0} came online!"},
            {FeedMessageIdentifier.PLAYER_FOLLOWED, "Started following {0}"},
            {FeedMessageIdentifier.PLAYER_UNFOLLOWED, "Stopped following {0}"},
            {FeedMessageIdentifier.NEW_FOLLOWER, "{0} started to follow you!"},
            {FeedMessageIdentifier.FOLLOWER_LOST, "{0} stopped following you"}
        };

        /// <summary>
        /// This dereferences both linked services, so it throws if either LinkService call has not
        /// happened yet.
        /// </summary>
        public override void Initialize()
        {
            _playerPresenceService.PlayerCameOnline += OnPlayerCameOnline;
            _playerRelationshipService.PlayerFollowed += OnPlayerFollowed;
            _playerRelationshipService.PlayerUnfollowed += OnPlayerUnfollowed;
            _playerRelationshipService.FollowerAdded += OnFollowerAdded;
            _playerRelationshipService.FollowerRemoved += OnFollowerRemoved;
        }

        public override void GoOnline()
        {
        }

        public override void GoOffline()
        {
        }

        public override Type GetIType()
        {
            return typeof(FeedService);
        }

        public void LinkService(IPlayerPresenceService playerPresenceService)
        {
            _playerPresenceService = playerPresenceService;
        }

        public void LinkService(PlayerRelationshipService playerRelationshipService)
        {
            _playerRelationshipService = playerRelationshipService;
        }

        private void OnPlayerCameOnline(PlayerProfile player)
        {
            // Online messages are limited to players the local user follows, looked up by their
            // tag rather than by display name.
            if (_playerRelationshipService.IsFollowingPlayer(player.LanroraTag))
            {
                HandleFeedMessage(FeedMessageIdentifier.PLAYER_ONLINE, player.Name);
            }
        }

        private void OnPlayerFollowed(PlayerProfile player)
        {
            HandleFeedMessage(FeedMessageIdentifier.PLAYER_FOLLOWED, player.Name);
        }

        private void OnPlayerUnfollowed(PlayerProfile player)
        {
            HandleFeedMessage(FeedMessageIdentifier.PLAYER_UNFOLLOWED, player.Name);
        }

        private void OnFollowerAdded(PlayerProfile player)
        {
            HandleFeedMessage(FeedMessageIdentifier.NEW_FOLLOWER, player.Name);
        }

        private void OnFollowerRemoved(PlayerProfile player)
        {
            HandleFeedMessage(FeedMessageIdentifier.FOLLOWER_LOST, player.Name);
        }

        private void HandleFeedMessage(FeedMessageIdentifier id, params object[] messageParameters)
        {
            string message;
            // A missing identifier is only logged. In that case message stays null, the
            // string.Format below throws ArgumentNullException, and the second catch logs it
            // instead of letting it escape.
            if (!_messageLookup.TryGetValue(id, out message))
            {
                _logger.ErrorFormat("No Message found for ID {0}", id);
            }

            try
            {
                // Formatting and dispatch share this try block, so a FormatException or
                // ArgumentNullException thrown by a subscriber is caught and logged here as well.
                // Other exception types propagate to the caller.
                if (FeedMessageReceived != null)
                {
                    FeedMessageReceived(string.Format(message, messageParameters));
                }
            }
            catch (FormatException e)
            {
                _logger.ErrorFormat("Failed to Handle Feed Message, exception: {0}", e.ToString());
            }
            catch (ArgumentNullException a)
            {
                _logger.ErrorFormat("Failed to Handle Feed Message, exception: {0}", a.ToString());
            }
        }

        private enum FeedMessageIdentifier
        {
            PLAYER_ONLINE,
            PLAYER_FOLLOWED,
            PLAYER_UNFOLLOWED,
            NEW_FOLLOWER,
            FOLLOWER_LOST,
        }

        public delegate void FeedMessageHandler(string message);
    }
}

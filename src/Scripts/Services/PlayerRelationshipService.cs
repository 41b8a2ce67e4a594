/*
 * Keeps the client's view of whom the player follows and who follows them, and sends follow,
 * unfollow and refresh requests to the server. Requests go out through the linked
 * ServerProxyService as PlayerRelationship messages. Local state changes only when a reply arrives
 * as text in the string overload of HandleMessage. That reply is decoded twice, first the envelope
 * and then its payload by action, and handed to a helper that edits one of two tag-keyed
 * dictionaries and raises the matching event. Both dictionaries are created lazily, and the public
 * lists are copies, so callers cannot alter the stored state.
 */
using DraroZo.Avatar;
using DraroZo.Server;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// Client side service for dealing with Player Relationship Follow/Unfollow interactions
    /// </summary>
    public class PlayerRelationshipService : BaseService, IGameService, IRequireService<ServerProxyService>, IRequireServerAccess
    {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(PlayerRelationshipService));

        private ServerProxyService _serverProxy;
        /// <summary>
        /// Null until the first reply that needs it; every reader checks for null, so creation can
        /// stay lazy.
        /// </summary>
        private Dictionary<string, PlayerProfile> _followedPlayers;
        private Dictionary<string, PlayerProfile> _followers;
        private readonly AvatarMessageCode[] _messageCodes = new AvatarMessageCode[] { AvatarMessageCode.PlayerRelationship };

        /// <summary>
        /// Only PlayerRelationship appears; it is decoded by the string overload of HandleMessage,
        /// while the NetworkMessage overload logs every code as unhandled.
        /// </summary>
        public AvatarMessageCode[] MessageCodes { get { return _messageCodes; } }

        public delegate void SingleRelationshipEventHandler(PlayerProfile profile);
        public event SingleRelationshipEventHandler PlayerFollowed;
        public event SingleRelationshipEventHandler PlayerUnfollowed;
        public event SingleRelationshipEventHandler FollowerAdded;
        public event SingleRelationshipEventHandler FollowerRemoved;

        public delegate void MultiRelationshipEventHandler(List<PlayerProfile> followers, List<PlayerProfile> followedPlayers);
        /// <summary>
        /// Raised after a full refresh with fresh copies of both lists, followers first.
        /// </summary>
        public event MultiRelationshipEventHandler RelationshipsUpdated;

        public List<PlayerProfile> FollowedPlayers
        {
            // A new list on each read, so callers can keep or change it without touching the
            // dictionary, at the cost of a copy per call.
            get { return _followedPlayers != null ? new List<PlayerProfile>(_followedPlayers.Values) : new List<PlayerProfile>(); }
        }

        public List<PlayerProfile> Followers
        {
            get { return _followers != null ? new List<PlayerProfile>(_followers.Values) : new List<PlayerProfile>(); }
        }

        public PlayerRelationshipService()
        {
        }

        public override void Initialize()
        {
        }

        public override void GoOnline()
        {
            // The guards make both transitions idempotent; GoOffline also does nothing from any
            // status other than ONLINE.
            if (_status == ServiceStatus.ONLINE)
            {
                return;
            }

            ChangeStatus(ServiceStatus.ONLINE);
        }

        public override void GoOffline()
        {
            if (_status != ServiceStatus.ONLINE)
            {
                return;
            }

            ChangeStatus(ServiceStatus.OFFLINE);
        }
        public override Type GetIType()
        {
            // Reports the concrete class rather than an interface as this service's type.
            return typeof(global::DraroZo.Services.Client.PlayerRelationshipService);
        }

        public void LinkService(ServerProxyService serverProxy)
        {
            _serverProxy = serverProxy;
        }

        public void HandleMessage(AvatarMessageCode messageCode, NetworkMessage msg)
        {
            switch (messageCode)
            {
                default:
                    _logger.ErrorFormat("Received HandleMessage call for Message Code {0} which has not been setup", messageCode);
                    break;
            }
        }

        public void HandleMessage(AvatarMessageCode messageCode, string serializedData)
        {
            switch (messageCode)
            {
                case AvatarMessageCode.PlayerRelationship:
                    PlayerRelationshipResponseMessage response;
                    // A malformed envelope is logged inside DeserializeResponse and the message is
                    // dropped.
                    if (!DeserializeResponse(serializedData, out response))
                    {
                        return;
                    }

                    // Action ids with no case here leave the switch with no log.
                    switch (response.ActionId)
                    {
                        case PlayerRelationshipActionIdentifier.FOLLOW:
                            // Declared in the FOLLOW section but scoped to the whole switch block,
                            // which is why UNFOLLOW can reuse it; wrapping this section in braces
                            // would break the UNFOLLOW case. followerProfile below works the same
                            // way.
                            PlayerProfile followedPlayerProfile;
                            if (DeserializeResponse(response.Payload, out followedPlayerProfile))
                            {
                                AddFollowedPlayer(followedPlayerProfile);
                            }
                            break;

                        case PlayerRelationshipActionIdentifier.UNFOLLOW:
                            if (DeserializeResponse(response.Payload, out followedPlayerProfile))
                            {
                                RemoveFollowedPlayer(followedPlayerProfile);
                            }
                            break;

                        case PlayerRelationshipActionIdentifier.UPDATE:
                            PlayerRelationshipUpdateTuple relationshipUpdate;
                            if (DeserializeResponse(response.Payload, out relationshipUpdate))
                            {
                                ProcessRelationshipUpdate(relationshipUpdate);
                            }
                            break;

                        case PlayerRelationshipActionIdentifier.NEW_FOLLOWER:
                            PlayerProfile followerProfile;
                            if (DeserializeResponse(response.Payload, out followerProfile))
                            {
                                AddFollower(followerProfile);
                            }
                            break;

                        case PlayerRelationshipActionIdentifier.FOLLOWER_LOST:
                            if (DeserializeResponse(response.Payload, out followerProfile))
                            {
                                RemoveFollower(followerProfile);
                            }
                            break;
                    }
                    break;

                default:
                    _logger.ErrorFormat("Received HandleMessage call for Message Code {0} which has not been setup", messageCode);
                    break;
            }
        }

        /// <summary>
        /// Returns false and default(T) when Json.NET throws, after logging the exception, so
        /// callers test the result before using data.
        /// </summary>
        private bool DeserializeResponse<T>(string serializedData, out T data)
        {
            try
            {
                data = JsonConvert.DeserializeObject<T>(serializedData);
                return true;
            }
            catch (Exception e)
            {
                data = default(T);
                _logger.ErrorFormat("Failed to Deserialize response, exception: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds a follow relationship of the current player to another player, provided the remote player
        /// exists.
        /// </summary>
        /// <param name="lanroraTag">Friend tag of the player to follow</param>
        public void FollowPlayer(string lanroraTag)
        {
            // Nothing changes locally here; the followed list updates only when the server answers
            // with FOLLOW and AddFollowedPlayer runs.
            SendPlayerRelationshipRequest(PlayerRelationshipActionIdentifier.FOLLOW, lanroraTag);
        }

        /// <summary>
        /// Removes a follow relationship of the current player to another player, provided the remote player
        /// exists.
        /// </summary>
        /// <param name="lanroraTag">Friend tag of the player to unfollow</param>
        public void UnfollowPlayer(string lanroraTag)
        {
            SendPlayerRelationshipRequest(PlayerRelationshipActionIdentifier.UNFOLLOW, lanroraTag);
        }

        public void UpdateRelationships()
        {
            // Sends no tag; the reply replaces both lists through ProcessRelationshipUpdate.
            SendPlayerRelationshipRequest(PlayerRelationshipActionIdentifier.UPDATE);
        }

        public bool IsFollowingPlayer(string lanroraTag)
        {
            // Builds a copy through FollowedPlayers and compares tags with ordinal, case-sensitive
            // equality; before any followed list exists the result is false.
            return FollowedPlayers.FirstOrDefault(player => player.LanroraTag == lanroraTag) != null;
        }

        private void AddFollowedPlayer(PlayerProfile profile)
        {
            if (_followedPlayers == null)
            {
                _followedPlayers = new Dictionary<string, PlayerProfile>();
            }

            // Indexer assignment, so a repeated FOLLOW for the same tag replaces the profile and
            // still raises PlayerFollowed.
            _followedPlayers[profile.LanroraTag] = profile;

            if (PlayerFollowed != null)
            {
                PlayerFollowed(profile);
            }
        }

        private void RemoveFollowedPlayer(PlayerProfile profile)
        {
            if (_followedPlayers != null)
            {
                _followedPlayers.Remove(profile.LanroraTag);
            }

            // Raised even when the list is missing or the tag was not in it.
            if (PlayerUnfollowed != null)
            {
                PlayerUnfollowed(profile);
            }
        }

        private void ProcessRelationshipUpdate(PlayerRelationshipUpdateTuple update)
        {
            if (_followedPlayers == null)
            {
                _followedPlayers = new Dictionary<string, PlayerProfile>();
            }

            if (_followers == null)
            {
                _followers = new Dictionary<string, PlayerProfile>();
            }

            // Clearing before refilling makes the update a full replacement: a tag absent from the
            // new lists is dropped, and a tag listed twice keeps its last profile.
            _followedPlayers.Clear();
            _followers.Clear();

            foreach (PlayerProfile profile in update.FollowedPlayersList)
            {
                _followedPlayers[profile.LanroraTag] = profile;
            }

            foreach (PlayerProfile profile in update.FollowerList)
            {
                _followers[profile.LanroraTag] = profile;
            }

            if (RelationshipsUpdated != null)
            {
                // The properties build the copies, so handlers receive snapshots taken after both
                // lists are filled.
                RelationshipsUpdated(Followers, FollowedPlayers);
            }
        }

        private void SendPlayerRelationshipRequest(PlayerRelationshipActionIdentifier actionId, string lanroraTag = null)
        {
            // Without a linked proxy the request is logged and dropped; no event fires, so callers
            // see no change.
            if (_serverProxy == null)
            {
                _logger.Error("Unable send Player Relationship Update Request, no access to Server Proxy");
                return;
            }

            // A null or empty tag is sent as string.Empty, which is also what UPDATE sends.
            _serverProxy.SendMessage(
                AvatarMessageCode.PlayerRelationship,
                new PlayerRelationshipRequestMessage(actionId, !string.IsNullOrEmpty(lanroraTag) ? lanroraTag : string.Empty));
        }

        private void AddFollower(PlayerProfile profile)
        {
            if (_followers == null)
            {
                _followers = new Dictionary<string, PlayerProfile>();
            }

            _followers[profile.LanroraTag] = profile;

            if (FollowerAdded != null)
            {
                FollowerAdded(profile);
            }
        }

        private void RemoveFollower(PlayerProfile profile)
        {
            if (_followers != null)
            {
                _followers.Remove(profile.LanroraTag);
            }

            // As with unfollows, FollowerRemoved fires whether or not the tag was stored.
            if (FollowerRemoved != null)
            {
                FollowerRemoved(profile);
            }
        }
    }
}

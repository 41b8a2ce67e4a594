/*
 * Tracks which other players the server reports as online or recently online, holding each in at
 * most one of two tag-keyed dictionaries and raising events as entries move. Presence messages
 * arrive through HandleMessage, which reads the action and a JSON payload and passes them to
 * HandleUpdatedPlayerList. That method moves each profile into the matching dictionary, raises the
 * events and stamps the time of the update. IsNewOnlinePlayer reads those stamps to decide whether
 * PlayerCameOnline fires. Once LinkService supplies the player data service, the client's own
 * profile is filtered out; GetPresentPlayers and IsPlayerOnline read the dictionaries.
 */
using DraroZo.Avatar;
using DraroZo.Server;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Shared.Identifiers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace DraroZo.Services.Client
{
    // PlayerPresenceHandler is declared beside IPlayerPresenceService (the same delegate stood here too)

    /// <summary>
    /// Client side system for handling the Presence of other players on the server
    /// </summary>
    public class PlayerPresenceService : BaseService, IPlayerPresenceService, IRequireServerAccess, IRequireService<PlayerDataService>
    {
        /// <summary>
        /// Seconds that must pass since a player's last presence update before an online report for
        /// them can count as a new arrival in IsNewOnlinePlayer.
        /// </summary>
        private const int NEW_ONLINE_PLAYER_PRESENCE_UPDATE_THRESHOLD = 15;

        private static LanroraLogger _logger = new LanroraLogger(typeof(PlayerPresenceService));

        private PlayerDataService _playerDataService;

        /// <summary>
        /// Players last reported online. HandleUpdatedPlayerList removes a tag from one dictionary
        /// whenever it writes it to the other, so a tag sits in at most one of these two.
        /// </summary>
        private readonly Dictionary<string, PlayerProfile> _currentlyOnlinePlayers = new Dictionary<string, PlayerProfile>();
        private readonly Dictionary<string, PlayerProfile> _recentlyOnlinePlayers = new Dictionary<string, PlayerProfile>();
        /// <summary>
        /// UTC time of the last presence update applied to each tag, from either list; entries are
        /// overwritten but never removed.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastPresenceUpdateTimestampLookup = new Dictionary<string, DateTime>();
        /// <summary>
        /// Only Presence is decoded by HandleMessage; the other two codes reach its default branch
        /// and are logged as errors.
        /// </summary>
        private readonly AvatarMessageCode[] _messageCodes = new AvatarMessageCode[] { AvatarMessageCode.Presence, AvatarMessageCode.AddPlayer, AvatarMessageCode.RemovePlayer };

        /// <summary>
        /// Event triggered when a peers status (online or offline) has been queried by the client
        /// </summary>
        public event PlayerPresenceHandler PlayerStatusUpdated;

        /// <summary>
        /// Raised before the dictionaries change, for a tag that IsNewOnlinePlayer judges new;
        /// PlayerStatusUpdated then follows for the same profile.
        /// </summary>
        public event PlayerPresenceHandler PlayerCameOnline;

        public PlayerPresenceService()
        {
        }

        public override void Initialize()
        {
            _status = ServiceStatus.OFFLINE;
        }

        public override void GoOnline()
        {
            // Only the online dictionary is reset; recent players and timestamps survive, so a
            // player seen before going offline still has a timestamp that IsNewOnlinePlayer
            // checks.
            _currentlyOnlinePlayers.Clear();
            ChangeStatus(ServiceStatus.ONLINE);
        }

        public override void GoOffline()
        {
            ChangeStatus(ServiceStatus.OFFLINE);
        }

        public override Type GetIType()
        {
            return typeof(IPlayerPresenceService);
        }

        public void LinkService(PlayerDataService playerDataService)
        {
            _playerDataService = playerDataService;
        }

        public AvatarMessageCode[] MessageCodes
        {
            get { return _messageCodes; }
        }

        public void HandleMessage(AvatarMessageCode messageCode, NetworkMessage msg)
        {
            switch (messageCode)
            {

                case AvatarMessageCode.Presence:
                    ActionPayloadEventMessage responseMessage = msg.ReadMessage<ActionPayloadEventMessage>();
                    // ActionId is cast without a check; a value that is neither ONLINE_PLAYERS nor
                    // RECENT_PLAYERS is logged by the default branch in HandleUpdatedPlayerList.
                    HandleUpdatedPlayerList((PresenceUpdateIdentifier) responseMessage.ActionId, responseMessage.Payload);
                    break;

                default:
                    _logger.ErrorFormat("Received HandleMessage call for Message Code {0} which has not been setup", messageCode);
                    break;
            }
        }

        public void HandleMessage(AvatarMessageCode messageCode, string serializedData)
        {
            switch (messageCode)
            {
                default:
                    _logger.ErrorFormat("Received HandleMessage call for Message Code {0} which has not been setup", messageCode);
                    break;
            }
        }

        private void HandleUpdatedPlayerList(PresenceUpdateIdentifier action, string data)
        {
            try
            {
                // A malformed payload throws here and a null list throws at the first foreach;
                // both land in the catch below, which logs and drops the message.
                List<PlayerProfile> updatedPlayers = JsonConvert.DeserializeObject<List<PlayerProfile>>(data);
                // Empty when no player data service is linked, which turns off the self filter in
                // both loops.
                string clientLanroraTag = _playerDataService != null ? _playerDataService.LanroraTag : string.Empty;

                switch (action)
                {
                    case PresenceUpdateIdentifier.ONLINE_PLAYERS:
                        foreach (PlayerProfile operatorProfile in updatedPlayers)
                        {
                            // If we have access to the player data service, we want to skip updating the
                            // Players that are online or not, since we don't want it to show up in
                            // around the client's player
                            if (!string.IsNullOrEmpty(clientLanroraTag) &&
                                operatorProfile.LanroraTag.Equals(clientLanroraTag, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            // Must run before the dictionaries and timestamp are written below;
                            // afterwards the player would already be in _currentlyOnlinePlayers
                            // with a fresh stamp and could never count as new.
                            if (IsNewOnlinePlayer(operatorProfile) && PlayerCameOnline != null)
                            {
                                PlayerCameOnline.Invoke(operatorProfile);
                            }

                            // A repeat online report only replaces the stored profile; removing
                            // the tag from the recent list keeps the two dictionaries disjoint.
                            _currentlyOnlinePlayers[operatorProfile.LanroraTag] = operatorProfile;
                            _recentlyOnlinePlayers.Remove(operatorProfile.LanroraTag);

                            if (PlayerStatusUpdated != null)
                            {
                                PlayerStatusUpdated.Invoke(operatorProfile);
                            }

                            _lastPresenceUpdateTimestampLookup[operatorProfile.LanroraTag] = DateTime.UtcNow;
                        }
                        break;

                    case PresenceUpdateIdentifier.RECENT_PLAYERS:
                        foreach (PlayerProfile operatorProfile in updatedPlayers)
                        {
                            // If we have access to the player data service, we want to skip updating the
                            // Players that are online or not, since we don't want it to show up in
                            // around the client's player
                            if (!string.IsNullOrEmpty(clientLanroraTag) &&
                                operatorProfile.LanroraTag.Equals(clientLanroraTag, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            // Mirror of the online case: the profile moves to the recent list and
                            // leaves the online one, and no arrival event is raised.
                            _recentlyOnlinePlayers[operatorProfile.LanroraTag] = operatorProfile;
                            _currentlyOnlinePlayers.Remove(operatorProfile.LanroraTag);

                            if (PlayerStatusUpdated != null)
                            {
                                PlayerStatusUpdated.Invoke(operatorProfile);
                            }

                            _lastPresenceUpdateTimestampLookup[operatorProfile.LanroraTag] = DateTime.UtcNow;
                        }
                        break;

                    default:
                        _logger.ErrorFormat("Unhandled action {0}", action);
                        break;
                }

            }
            catch (Exception e)
            {
                // Profiles handled before the failure keep their updates; the rest of the message
                // is lost.
                _logger.Error("Failed to update presence", e);
            }
        }

        public List<PlayerProfile> GetPresentPlayers()
        {
            // Combine both of the lists of players and return it.
            List<PlayerProfile> presentPlayers = new List<PlayerProfile>(_currentlyOnlinePlayers.Values);
            // Online players come first in the result, then recent ones whose tag is not online.
            foreach (KeyValuePair<string, PlayerProfile> playerEntry in _recentlyOnlinePlayers)
            {
                // Make sure not to add any online players to the list
                if (!_currentlyOnlinePlayers.ContainsKey(playerEntry.Key))
                {
                    presentPlayers.Add(playerEntry.Value);
                }
            }
            return presentPlayers;
        }

        public bool IsPlayerOnline(string lanroraTag)
        {
            if (_currentlyOnlinePlayers == null || !_currentlyOnlinePlayers.ContainsKey(lanroraTag))
            {
                return false;
            }

            // Being listed is not enough: the result is the IsOnline flag on the stored profile,
            // so a listed profile with that flag false reports false.
            return _currentlyOnlinePlayers[lanroraTag].IsOnline;
        }

        private bool IsNewOnlinePlayer(PlayerProfile player)
        {
            bool isInWaitingPeriod = true;
            DateTime lastUpdateTimestamp;
            if (_lastPresenceUpdateTimestampLookup.TryGetValue(player.LanroraTag, out lastUpdateTimestamp))
            {
                // True once the threshold has elapsed: with the last update 10 seconds ago this is
                // false, 20 seconds ago it is true; a tag never seen keeps the default of true.
                isInWaitingPeriod = DateTime.UtcNow >= lastUpdateTimestamp.AddSeconds(NEW_ONLINE_PLAYER_PRESENCE_UPDATE_THRESHOLD);
            }

            // A tag already in the online dictionary never counts as new, so PlayerCameOnline
            // fires for a tag only after it has left that dictionary through a recent report and
            // 15 seconds have passed since that report.
            return isInWaitingPeriod && !_currentlyOnlinePlayers.ContainsKey(player.LanroraTag);
        }
    }
}

/*
 * Routes the client's chat traffic through three paths: one public channel, one private channel
 * per other player, and a local conversation with a bot. Both kinds of channel are
 * MessageChannel<ChatMessageData> instances obtained through the messaging and player data
 * services. Bot messages go to a remote bot API and are cached locally. Callers register callbacks
 * through the Subscribe methods, then send, read and mark messages through the matching public
 * methods. Each of these does nothing, or returns an empty list, until GoOnline has created the
 * channels. Town chat never touches a channel and is raised through a static event only.
 */
using DraroZo.Avatar;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Rest.API.Api;
using DraroZo.Services.Rest.API.Model;
using DraroZo.Services.Shared.Core;
using DraroZo.Services.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// The base service drives the lifecycle: Initialize marks it offline, GoOnline builds the
    /// channels and bot state, and GoOffline drops only the bot API, so channels and cached
    /// messages carry over to the next GoOnline.
    /// </summary>
    public class ChatService : BaseService, IGameService,
		IRequireService<MessagingService>,
		IRequireService<PlayerDataService>, IRequireReset,
        IRequireService<INotificationService>,
        IRequireService<ICacheService>
    {
		// Associated Services
        private MessagingService _messagingService;
        private PlayerDataService _playerDataService;
        private INotificationService _notificationService;
        private ICacheService _cacheService;

        // Lets keep the global messages and private messages in their own dedicated message channels
        private MessageChannel<ChatMessageData> _globalMessageChannel;
        /// <summary>
        /// Keyed by the other player's LanroraTag and filled lazily by GetPrivateChannel, so each
        /// peer gets one channel that is reused on later calls. It stays null until GoOnline, which
        /// turns every private-channel method into a no-op before then.
        /// </summary>
        private Dictionary<string, MessageChannel<ChatMessageData>> _privateMessageChannels;

        // Local Bot
        private BotApi _botApi;
		/// <summary>
		/// Holds both the local player's outgoing bot messages and the bot's replies in one list,
		/// and is written to the cache under "BotMessages" after each addition.
		/// </summary>
		private List<ChatMessageData> _botChatMessages;
        public List<ChatMessageData> BotChatMessages
        {
            get
            {
                // Sorted in place on every read, so the stored list itself is reordered, using
                // whatever ordering ChatMessageData defines; callers receive that same list
                // instance.
                _botChatMessages.Sort();
                return _botChatMessages;
            }
        }
		/// <summary>
		/// Built once in GoOnline and set as the sender of every bot reply.
		/// </summary>
		private PlayerProfile _botProfile;

        // a subscribe delegate defines the signature of the message Listener.
        public delegate void ChatMessageEventHandler(ChatMessageData messageData);

        // expose an Event - similar to publishing an subscribe interface
        public static event TownChatMessageHandler TownChatMessageSent;
        public delegate void TownChatMessageHandler(TownChatData messageData);

        /// <summary>
        /// Static, so handlers attached here hear replies from any ChatService instance and stay
        /// attached until removed explicitly.
        /// </summary>
        public static event ChatMessageEventHandler BotMessageReceived;

		/// <summary>
		/// Attaches all four callbacks to the given channel; returns false only when the channel is
		/// null, which means nothing was attached.
		/// </summary>
		private bool SubscribeToChannel(MessageChannel<ChatMessageData> channel, MessageChannel<ChatMessageData>.MessageEventHandler messageReceivedCallback, MessageChannel<ChatMessageData>.MessageSentEventHandler messageSentCallback, MessageChannel<ChatMessageData>.MultiMessageEventHandler historyCallback, ChannelStatusHandler channelStatusCallback)
		{
			if (channel == null)
			{
				return false;
			}

			channel.MessageReceived += messageReceivedCallback;
			channel.MessageSent += messageSentCallback;
			channel.MessageHistoryReceived += historyCallback;
            channel.ChannelStatusChanged += channelStatusCallback;

            return true;
		}

		/// <summary>
		/// Mirror of SubscribeToChannel; removing a delegate that was never attached leaves a C#
		/// event unchanged, which is what lets the subscribe methods call this first.
		/// </summary>
		private bool UnsubscribeFromChannel(MessageChannel<ChatMessageData> channel, MessageChannel<ChatMessageData>.MessageEventHandler messageReceivedCallback, MessageChannel<ChatMessageData>.MessageSentEventHandler messageSentCallback, MessageChannel<ChatMessageData>.MultiMessageEventHandler historyCallback, ChannelStatusHandler channelStatusCallback)
		{
			if (channel == null)
			{
				return false;
			}

			channel.MessageReceived -= messageReceivedCallback;
			channel.MessageSent -= messageSentCallback;
			channel.MessageHistoryReceived -= historyCallback;
            channel.ChannelStatusChanged -= channelStatusCallback;
            return true;
		}

		public bool SubscribeToGlobalChannel(MessageChannel<ChatMessageData>.MessageEventHandler messageReceivedCallback, MessageChannel<ChatMessageData>.MessageSentEventHandler messageSentCallback, MessageChannel<ChatMessageData>.MultiMessageEventHandler historyCallback, ChannelStatusHandler channelStatusCallback)
		{
			// Detaching first means subscribing twice with the same callbacks leaves one
			// registration instead of firing each callback twice per message.
			UnsubscribeFromChannel(_globalMessageChannel, messageReceivedCallback, messageSentCallback, historyCallback, channelStatusCallback);
			return SubscribeToChannel(_globalMessageChannel, messageReceivedCallback, messageSentCallback, historyCallback, channelStatusCallback);
		}

		public bool UnsubscribeFromGlobalChannel(MessageChannel<ChatMessageData>.MessageEventHandler messageReceivedCallback, MessageChannel<ChatMessageData>.MessageSentEventHandler messageSentCallback, MessageChannel<ChatMessageData>.MultiMessageEventHandler historyCallback, ChannelStatusHandler channelStatusCallback)
		{
			return UnsubscribeFromChannel(_globalMessageChannel, messageReceivedCallback, messageSentCallback, historyCallback, channelStatusCallback);
		}

		public bool SubscribeToPrivateChannel(PlayerProfile player, MessageChannel<ChatMessageData>.MessageEventHandler messageReceivedCallback, MessageChannel<ChatMessageData>.MessageSentEventHandler messageSentCallback, MessageChannel<ChatMessageData>.MultiMessageEventHandler historyCallback, ChannelStatusHandler channelStatusCallback)
		{
			// Creates the channel on first use, so subscribing alone is enough to open a
			// conversation with that player.
			var channel = GetPrivateChannel(player);
			if (channel == null)
			{
				Debug.LogError(String.Format("Couldn't get a private message channel for {0}({1})", player.Name, player.LanroraTag));
				return false;
			}

			UnsubscribeFromChannel(channel, messageReceivedCallback, messageSentCallback, historyCallback, channelStatusCallback);
			return SubscribeToChannel(channel, messageReceivedCallback, messageSentCallback, historyCallback, channelStatusCallback);
		}

		public bool UnsubscribeFromPrivateChannel(PlayerProfile player, MessageChannel<ChatMessageData>.MessageEventHandler messageReceivedCallback, MessageChannel<ChatMessageData>.MessageSentEventHandler messageSentCallback, MessageChannel<ChatMessageData>.MultiMessageEventHandler historyCallback, ChannelStatusHandler channelStatusCallback)
		{
			// Goes through GetPrivateChannel too, so this creates and caches the channel if it did
			// not exist yet.
			var channel = GetPrivateChannel(player);
			if (channel == null)
			{
				return false;
			}

			return UnsubscribeFromChannel(channel, messageReceivedCallback, messageSentCallback, historyCallback, channelStatusCallback);
		}

		public void SendGlobalMessage(ChatMessageData messageData)
		{
			if (_globalMessageChannel == null)
			{
				return;
			}

			_globalMessageChannel.SendMessage(messageData);
		}

		public void SendPrivateMessage(ChatMessageData messageData, PlayerProfile player)
		{
			var channel = GetPrivateChannel(player);
			if (channel == null)
			{
				return;
			}

			// The message is sent before the notification check, so a missing notification service
			// skips only the whisper notification, not the message.
			channel.SendMessage(messageData);

            if (_notificationService == null)
            {
                Debug.LogWarning("ChatService -- Unable to send a PM notification, no access to notification service");
                return;
            }

            // The whole message is serialized to JSON as the notification body and addressed by
            // the recipient's LanroraTag.
            _notificationService.SendInternalNotification(player.LanroraTag, NotificationContentIdentifier.WHISPER_RECEIVED, JsonConvert.SerializeObject(messageData));
        }

		public void MarkGlobalMessageRead(ChatMessageData messageData)
		{
			if (_globalMessageChannel == null)
			{
				return;
			}
			_globalMessageChannel.MarkMessageRead(messageData);
		}

		public void MarkPrivateMessageRead(ChatMessageData messageData, PlayerProfile player)
		{
			var channel = GetPrivateChannel(player);
			if (channel == null)
			{
				return;
			}
			channel.MarkMessageRead(messageData);
		}

        public void SendTownChatMessage(int emojiId)
        {
            // Raised only when a listener exists; with none the emoji is dropped without effect.
            if (TownChatMessageSent != null) {
				var data = new TownChatData(emojiId);
                TownChatMessageSent(data);
            }
        }

        public void SendTownChatMessage(string message)
        {
            // Same as the emoji overload, but carrying free text in the TownChatData.
            if (TownChatMessageSent != null) {
				var data = new TownChatData(message);
                TownChatMessageSent(data);
            }
        }

        public List<ChatMessageData> GetGlobalMessages()
		{
			if (_globalMessageChannel == null)
			{
				// A fresh empty list is returned while offline, so callers can iterate without a
				// null check.
				return new List<ChatMessageData>();
			}
			return _globalMessageChannel.Messages;
		}

		public List<ChatMessageData> GetPrivateMessages(PlayerProfile player)
		{
			var channel = GetPrivateChannel(player);
			if (channel == null)
			{
				return new List<ChatMessageData>();
			}
			return channel.Messages;
		}

		public void RequestGlobalMessageHistory()
		{
			if (_globalMessageChannel == null)
			{
				return;
			}
			// Asks the channel to fetch history and presence; results come back through the
			// history and status callbacks registered at subscription.
			_globalMessageChannel.ProcessHistoryAndHereNow();
		}

		public void RequestPrivateMessageHistory(PlayerProfile player)
		{
			var channel = GetPrivateChannel(player);
			if (channel == null)
			{
				return;
			}
			channel.ProcessHistoryAndHereNow();
		}

        private MessageChannel<ChatMessageData> GetPrivateChannel(PlayerProfile player)
        {
	        // Null before GoOnline or for a null player; every caller treats null as "do nothing".
	        if (_privateMessageChannels == null || player == null)
	        {
		        return null;
	        }

	        // Cache hit: the same channel is returned, so callbacks subscribed on it earlier stay
	        // attached.
	        if (_privateMessageChannels.ContainsKey(player.LanroraTag))
	        {
		        return _privateMessageChannels[player.LanroraTag];
	        }
	        // The local player's tag comes first, then the peer's. For example, local "A#1" and
	        // peer "B#2" give users {"A#1","B#2"}, and the channel is stored under "B#2".
	        var usersList = new string[]{ _playerDataService.LanroraTag, player.LanroraTag };
	        var channelName = MessageUtils.GenerateChannelName(ChannelIdentifier.PRIVATE_CHAT, usersList);
	        // Only logs: a name of 92 or more characters still goes on to create and cache the
	        // channel.
	        if (channelName.Length >= 92)
	        {
		        Debug.LogError(String.Format("channel name {0} is longer than 92 chars (Pubnub docs say this is the max length. We're not stopping this from going through but check that things don't explode!", channelName));
	        }
	        var channel = MessageChannel<ChatMessageData>.GetChannel(ChannelIdentifier.PRIVATE_CHAT, _messagingService, _playerDataService, usersList);
	        // Add rather than the indexer, because the ContainsKey check above guarantees the key
	        // is new.
	        _privateMessageChannels.Add(player.LanroraTag, channel);
	        return channel;
        }

        public void SendBotMessage(ChatMessageData messageData)
        {
            // Each guard returns before anything is stored, so a rejected message is neither
            // cached nor sent.
            if (_status != ServiceStatus.ONLINE)
            {
                Debug.LogWarning("ChatService -- Tried to send a Bot Message when not Online");
                return;
            }

            if (_playerDataService == null || _playerDataService.Profile == null)
            {
                Debug.LogError("ChatService -- Unable to access Player Profile, cannot send a Bot Message");
                return;
            }

            if (messageData == null || messageData.Payload == null)
            {
                Debug.LogError("ChatService -- Trying to send a null message to BotApi, bailing out");
                return;
            }

            // Stamps the outgoing message with the local profile before storing it, overwriting
            // any profile the caller set.
            messageData.PlayerProfile = _playerDataService.Profile;

            // local player message
            _botChatMessages.Add(messageData);
            // Saved before the request, so the player's own line persists even when the bot call
            // fails.
            SaveBotMessages();

            // to be retrieved on the main thread later
            ChatMessage receivedBotMessage = null;
            // Both locals are written inside the first delegate and read by the second, and they
            // are the only hand-off between the two.
            System.Exception catchedException = null;
            
            // The first delegate performs the blocking bot call; the second runs after it
            // completes, and only the second touches the list, the event and the cache.
            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                try
                {
                    // The payload is ChatMessagePayloadData JSON; only its Message text is
                    // forwarded, and malformed JSON throws into the catch below.
                    var payload = JsonConvert.DeserializeObject<ChatMessagePayloadData>(messageData.Payload);
                    var text = new ChatMessage(payload.Message);
                    receivedBotMessage = _botApi.BotsSarahPost(text);
                }
                catch (Exception e)
                {
                    catchedException = e;
                    receivedBotMessage = null;
                }
            }, () =>
            {
                // Three outcomes: an exception, a reply with missing or empty text, or a valid
                // reply; only the last changes any state.
                if (catchedException != null)
                {
                    Debug.LogError(String.Format("ChatService -- Failed to Send Bot Message, Exception: {0}", catchedException.Message));
                }
                else if (receivedBotMessage == null || String.IsNullOrEmpty(receivedBotMessage.Text))
                {
                    Debug.LogError("ChatService -- Received an invalid Bot Message");
                }
                else
                {
                    // bot message, generate a chat message with a payload containing the response
                    var botMessage = new ChatMessageData();
                    botMessage.PlayerProfile = _botProfile;
                    // The reply uses PayloadType 0 and wraps the bot text in a payload whose
                    // sender is the bot profile.
                    botMessage.PayloadType = 0;
                    botMessage.Payload = JsonConvert.SerializeObject(
                        new ChatMessagePayloadData()
                        {
                            SenderProfile = _botProfile, Message = receivedBotMessage.Text
                        }
                    );
                    _botChatMessages.Add(botMessage);

                    // Listeners are notified before the save, so they see the reply even when no
                    // cache service is linked.
                    if (BotMessageReceived != null)
                    {
                        BotMessageReceived(botMessage);
                    }                    
                    
                    SaveBotMessages();
                }
            });
        }

        /// <summary>
        /// Replaces the in-memory list with the cached one each time GoOnline runs; a missing cache
        /// service or cache entry yields a new empty list, so _botChatMessages is non-null
        /// afterwards.
        /// </summary>
        private void LoadCachedBotMessages()
        {
            if (_cacheService == null)
            {
                Debug.LogError("ChatService -- Unable to access Cache Service");
            }
            else
            {
                _botChatMessages = _cacheService.ReadFromCache<List<ChatMessageData>>("BotMessages");
            }

            if (_botChatMessages == null)
            {
                _botChatMessages = new List<ChatMessageData>();
            }
        }

        private void SaveBotMessages()
        {
            if (_cacheService == null)
            {
                Debug.LogError("ChatService -- Unable to access Cache Service");
                return;
            }

            // Writes the whole list each time under the same key, overwriting the previous
            // snapshot.
            _cacheService.WriteToCache("BotMessages", _botChatMessages);
        }

        public void OnResetData()
        {
            // A new list replaces the old one and is saved at once, so the cached copy is emptied
            // too.
            _botChatMessages = new List<ChatMessageData>();
            SaveBotMessages();
        }

		public void LinkService(MessagingService messagingService)
		{
			_messagingService = messagingService;
		}

		public void LinkService(PlayerDataService playerDataService)
		{
			_playerDataService = playerDataService;
		}

        public void LinkService(INotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        public void LinkService(ICacheService cacheService)
        {
            _cacheService = cacheService;
        }

        /// <summary>
        /// Only sets the status; channels and bot state are created later, in GoOnline.
        /// </summary>
        public override void Initialize()
        {
            _status = ServiceStatus.OFFLINE;
        }

		public override void GoOnline()
		{
			// Repeat calls while online are ignored, so the bot cache is not reloaded over newer
			// in-memory messages.
			if (_status == ServiceStatus.ONLINE)
			{
				return;
			}

			// lets grab the global message channel cuz its easy
            if (_globalMessageChannel == null)
            {
                // The public channel's user list holds only the configured general chat name, so
                // every player resolves the same channel.
                string[] usersList = {GameConfig.GeneralChatName};
                _globalMessageChannel = MessageChannel<ChatMessageData>.GetChannel(ChannelIdentifier.PUBLIC_CHAT, _messagingService, _playerDataService, usersList);
            }

			// Private channels survive an offline/online cycle because the dictionary is created
			// only when null.
			if (_privateMessageChannels == null)
			{
				_privateMessageChannels = new Dictionary<string, MessageChannel<ChatMessageData>>();
			}

            // setup the bot profile
            if (_botProfile == null)
            {
                _botProfile = new PlayerProfile("Sarah", 1, 1, "What a wonderful world!");
                _botProfile.PlayerLevel = 3;
                _botProfile.LanroraTag = "Sarah#1";
            }

            // load any cached bot messages
            LoadCachedBotMessages();

            // create a bot api
            _botApi = new BotApi(GameConfig.BotApiEndpoint);

			// Status flips to online last, after every field SendBotMessage depends on has been
			// set.
			ChangeStatus(ServiceStatus.ONLINE);
		}

		public override void GoOffline()
		{
            // bot API has no decent tear down or initialize approach at this moment so we'll just null out here
            _botApi = null;

            // The channels, the private-channel dictionary and the bot messages are kept, so a
            // later GoOnline reuses them and only recreates the bot API and reloads the cache.
            ChangeStatus(ServiceStatus.OFFLINE);
		}

		public override Type GetIType()
		{
			return typeof(ChatService);
		}
	}
}

/*
 * Wraps one publish/subscribe chat channel and caches channel objects by generated name, so
 * GetChannel hands back the same instance for repeated requests. A new channel queues itself with
 * the MessagingService for initial connection; ProcessJoin subscribes, and the subscribe-connect
 * callback marks the connection, sends messages queued while offline and subscribes to presence,
 * whose connect callback queues the channel for ProcessHistoryAndHereNow. History is parsed into a
 * store keyed by MessageId and raised as a sorted list, and its callback then requests the
 * here-now list. Presence events keep that list current, and ChannelStatusChanged reports the
 * status flags from several of these steps.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using DraroZo.Services.Client;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Utils;

namespace DraroZo.Avatar
{ 
	/// <summary>
	/// Chat entry payload that carries either an emoji id or a text message.
	/// </summary>
	public struct TownChatData
	{
		public int EmojiId;
		public string Message;

        public TownChatData(int emojiId)
        {
            EmojiId = emojiId;
            Message = null;
        }

        public TownChatData(string message) {
            // -1 marks a text entry; the emoji constructor instead leaves Message null.
            EmojiId = -1;
            Message = message;
        }
    }

    /// <summary>
    /// MessageFormat must derive from BaseMessageData, which supplies the MessageId, Unread,
    /// Deleted and PlayerProfile members used below, and must have a parameterless constructor.
    /// </summary>
    public class MessageChannel<MessageFormat> : IChannel where MessageFormat : BaseMessageData, new()
    {
        /// <summary>
        /// Static per closed generic type, so each MessageFormat has its own cache and GetChannel
        /// and LeaveAllChannels only see channels of that message type; keys come from
        /// MessageUtils.GenerateChannelName.
        /// </summary>
        private static Dictionary<string, MessageChannel<MessageFormat>> _channelLookUp = new Dictionary<string, MessageChannel<MessageFormat>>();
        public delegate void MessageEventHandler(MessageFormat message);
        public delegate void MessageSentEventHandler(string response);
        public delegate void MultiMessageEventHandler(List<MessageFormat> message);
        public delegate void PresenceEventHandler(string uuid, string action);
        public delegate void HereNowEventHandler();

        public event ChannelStatusHandler ChannelStatusChanged;
        public event MessageEventHandler MessageReceived;
        public event MessageSentEventHandler MessageSent;
        public event MultiMessageEventHandler MessageHistoryReceived;
        public event PresenceEventHandler PresenceUpdated;
        public event HereNowEventHandler HereNowUpdated;

        private MessagingService _messagingService;
        private PlayerDataService _playerDataService;

        private string _channelName;
        public string ChannelName
        {
            get { return _channelName; }
        }

        public string DisplayChannelName
        {
            get;
            set;
        }

        private ChannelIdentifier _channelType;
        public ChannelIdentifier ChannelType { get { return _channelType; } }

        #region Channel Status

        /// <summary>
        /// Set by ProcessJoin before subscribing and cleared by Leave before unsubscribing;
        /// together with _hasChannelConnection it guards joins, leaves and sends.
        /// </summary>
        private bool _isInitialized;
        public bool IsInitialized { get { return _isInitialized; } }

        /// <summary>
        /// Set only in the subscribe-connect callback and cleared by the unsubscribe callbacks, so
        /// it trails _isInitialized while a join or leave is pending.
        /// </summary>
        private bool _hasChannelConnection;
        public bool HasChannelConnection { get { return _hasChannelConnection; } }
        
        private bool _hasPresence;
        public bool HasPresence { get { return _hasPresence; } }

        /// <summary>
        /// Each flag is set as soon as its callback arrives, even for empty or unparsable
        /// responses, and nothing here clears them; GetChannel uses both together to decide whether
        /// to request history again.
        /// </summary>
        private bool _historyReceived;
        private bool _hereNowReceived;
        public bool HistoryAndHereNowReceived { get { return _historyReceived && _hereNowReceived; } }
        #endregion
        
        /// <summary>
        /// Keyed by MessageId so a later copy of the same message, such as a read or delete update,
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<string, MessageFormat> _messages;
        public List<MessageFormat> Messages
        {
            // Builds a new list on each call and sorts it with MessageFormat's default comparison;
            // the list is a copy but the message objects are the stored ones, so changing one
            // changes the store.
            get {
                List<MessageFormat> returnList = new List<MessageFormat>();
                foreach (MessageFormat message in _messages.Values)
                {
                    returnList.Add(message);
                }
                returnList.Sort();
                return returnList;
            }
        }

        public List<MessageFormat> UnreadMessages
        {
            get
            {
                // Same as Messages but keeps only entries whose Unread flag is set.
                List<MessageFormat> returnList = new List<MessageFormat>();
                foreach (MessageFormat message in _messages.Values)
                {
                    if (message.Unread)
                    {
                        returnList.Add(message);
                    }
                }
                returnList.Sort();
                return returnList;
            }
        }

        /// <summary>
        /// Present user ids, filled from here-now results and adjusted by join, leave and timeout
        /// events; ids are never added twice.
        /// </summary>
        private List<string> _hereNow;
        public List<string> HereNow
        {
            get { return _hereNow; }
        }

        /// <summary>
        /// Messages given to SendMessage before the channel was both initialized and connected;
        /// sent and cleared in OnChannelConnectSuccess.
        /// </summary>
        private List<MessageFormat> _unsentMessages;

        /// <summary>
        /// Private, so channels are only built through GetChannel, which already rejects a null
        /// MessagingService; at least one naming token is needed because namingTokens[0] becomes
        /// the display name.
        /// </summary>
        private MessageChannel(ChannelIdentifier channelType, MessagingService messagingService, PlayerDataService playerDataService, params string[] namingTokens)
        {
            _messagingService = messagingService;
            _playerDataService = playerDataService;

            if (_messagingService == null)
            {
                Debug.LogError(string.Format("MessageChannel {0} couldn't access the MessagingService during startup", string.Join(", ", namingTokens)));
                return;
            }

            _channelName = MessageUtils.GenerateChannelName(channelType, namingTokens);

            DisplayChannelName = namingTokens[0];
            
            _channelType = channelType;
            _unsentMessages = new List<MessageFormat>();
            _messages = new Dictionary<string, MessageFormat>();
            _hereNow = new List<string>();

            _hasChannelConnection = false;
            _hasPresence = false;
            _isInitialized = false;

            // Queued last, after every field is set, so the channel starts in its disconnected,
            // uninitialized state when the service handles it.
            _messagingService.EnqueueChannelForInitialConnection(this);
        }

        ~MessageChannel()
        {
        }

        /// <summary>
        /// Not every flag change calls this: OnChannelUnsubscribeConnect and
        /// OnPresenceUnsubscribeConnect clear flags without reporting.
        /// </summary>
        private void UpdateChannelStatus()
        {
            if (ChannelStatusChanged != null)
            {
                ChannelStatusChanged(_channelName, _isInitialized, _hasChannelConnection, _hasPresence);
            }
        }
        
        /// <summary>
        /// Contains and IndexOf use the message type's equality, so a message equal to one already
        /// queued overwrites that slot instead of adding a second entry.
        /// </summary>
        private void EnqueueUnsentMessage(MessageFormat message)
        {
            if (_unsentMessages.Contains(message))
            {
                int index = _unsentMessages.IndexOf(message);
                _unsentMessages[index] = message;
            }
            else
            {
                _unsentMessages.Add(message);
            }
        }

        /// <summary>
        /// Runs after _hasChannelConnection is set, so each SendMessage publishes instead of
        /// queuing again; the list is cleared only after the loop.
        /// </summary>
        private void ProcessUnsentQueue()
        {
            for (int i = 0; i < _unsentMessages.Count; i++)
            {
                SendMessage(_unsentMessages[i]);
            }
            _unsentMessages.Clear();
        }

        /// <summary>
        /// Returns null when either service is missing; otherwise returns the cached channel for
        /// the generated name or creates one.
        /// </summary>
        public static MessageChannel<MessageFormat> GetChannel(ChannelIdentifier channelType, MessagingService messagingService, PlayerDataService playerDataService, params string[] namingTokens)
        {
            if (messagingService == null || playerDataService == null)
            {
                return null;
            }
            string requestChannelName = MessageUtils.GenerateChannelName(channelType, namingTokens);
            if (_channelLookUp.ContainsKey(requestChannelName))
            {
                MessageChannel<MessageFormat> oldChannel = _channelLookUp[requestChannelName];

                // No connection yet: queue it again for initial connection; ProcessJoin does
                // nothing if the channel is already initialized, so this does not subscribe twice.
                if (!oldChannel.HasChannelConnection)
                {
                    // if the channel does not have a connection yet, wait until it is initialized
                    messagingService.EnqueueChannelForInitialConnection(oldChannel);
                    return oldChannel;
                }
                else if (!oldChannel.HistoryAndHereNowReceived)
                {
                    // Connected but history or here-now not yet both received: request them again
                    // and return the channel.
                    messagingService.EnqueueChannelForHistoryAndHereNow(oldChannel);
                }
                else
                {
                    // Fully loaded: no network callback will fire again, so the sorted messages
                    // and a here-now notification are raised now for current handlers.
                    if (oldChannel.MessageHistoryReceived != null)
                    {
                        oldChannel.MessageHistoryReceived(oldChannel.Messages);
                    }
                    
                    if (oldChannel.HereNowUpdated != null)
                    {
                        oldChannel.HereNowUpdated();
                    }
                }
                return oldChannel;
            }
            else
            {
                // New name: the constructor queues it for connection before it is cached.
                MessageChannel<MessageFormat> newChannel = new MessageChannel<MessageFormat>(channelType, messagingService, playerDataService, namingTokens);
                _channelLookUp.Add(requestChannelName, newChannel);

                return newChannel;
            }
        }

        /// <summary>
        /// Leave only acts on channels that are initialized and connected, so others are skipped;
        /// with clearChannels the cache is emptied and later GetChannel calls build fresh
        /// instances.
        /// </summary>
        public static void LeaveAllChannels(bool clearChannels)
        {
            foreach (MessageChannel<MessageFormat> channel in _channelLookUp.Values)
            {
                channel.Leave();
            }

            if (clearChannels)
            {
                _channelLookUp.Clear();
            }
        }

        /// <summary>
        /// Acts only on a channel that is neither initialized nor connected; _isInitialized is set
        /// before subscribing so a second call while the subscribe is pending is ignored.
        /// </summary>
        public void ProcessJoin()
        {
            if (!_isInitialized && !HasChannelConnection)
            {
                _isInitialized = true;
                UpdateChannelStatus();
                _messagingService.ChannelSubscribe(_channelName, OnChannelMessageReceived, OnChannelConnectSuccess);
            }
        }

        /// <summary>
        /// Acts only on a joined and connected channel; _isInitialized is cleared at once, while
        /// the connection and presence flags are cleared later by the unsubscribe callbacks, and
        /// OnUnsubscribeDisconnect starts the presence unsubscribe.
        /// </summary>
        private void Leave()
        {
            if (_isInitialized && HasChannelConnection)
            {
                _isInitialized = false;
                UpdateChannelStatus();
                _messagingService.ChannelUnsubscribe(_channelName, OnChannelUnsubscribe, OnChannelUnsubscribeConnect, OnUnsubscribeDisconnect);
                
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "Leaving from channel " + DisplayChannelName));
            }
        }

        /// <summary>
        /// Starts the history-then-here-now chain with a count of 100; OnHistoryReceived requests
        /// here-now when it finishes.
        /// </summary>
        public void ProcessHistoryAndHereNow()
        {
            // Request channel history
            _messagingService.FetchHistory(_channelName, 100, OnHistoryReceived, OnHistoryError);
        }

        /// <summary>
        /// Marks history as received before parsing, so HistoryAndHereNowReceived can become true
        /// even for an empty or malformed response.
        /// </summary>
        private void OnHistoryReceived(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "HISTORY REQUEST CALLBACK"));
                Debug.Log(response);
            }

            _historyReceived = true;

            if (!string.IsNullOrEmpty(response) && !string.IsNullOrEmpty(response.Trim()))
            {
                List<object> messageList = _messagingService.DeserializePubnubResponse(response);

                if (messageList == null)
                {
                    Debug.LogError(string.Format("MessageChannel {0} -- Deserializeed history response was null", _channelName));
                }
                else if (messageList.Count > 0)
                {
                    // A non-empty list is read as messages, time token, original time token and
                    // channel name, so it must hold at least four elements.
                    object data = messageList[0];
                    string timeToken = messageList[1].ToString();
                    string originalTimeToken = messageList[2].ToString();
                    string channelName = messageList[3].ToString();

                    IList<object> deserializedMessages = data as IList<object>;

                    if (deserializedMessages != null)
                    {
                        foreach (object message in deserializedMessages)
                        {
                            // Each entry is serialized back to JSON and deserialized as
                            // MessageFormat; an entry that fails is logged and skipped, and the
                            // rest still go through InsertMessage, which merges duplicates by
                            // MessageId.
                            string serializedMessage = _messagingService.SerializePubnubPayload(message);

                            try
                            {
                                MessageFormat formattedMessage = JsonConvert.DeserializeObject<MessageFormat>(serializedMessage);
                                InsertMessage(formattedMessage);
                            }
                            catch (Exception ex)
                            {
                                Debug.LogError(string.Format("MessagingChannel {0}-- Failed to Deserialize history object, payload string: {1}, exception: {2}", _channelName, serializedMessage, ex.Message));
                                continue;
                            }
                        }

                        if (GameConfig.DebugAllFlag)
                        {
                            Debug.Log(string.Format("{0} History update: {1} messages", channelName, deserializedMessages.Count));
                        }
                        
                        // Raised once after all entries are merged, with the whole sorted store
                        // rather than only the entries from this response.
                        if (MessageHistoryReceived != null)
                        {
                            MessageHistoryReceived(Messages);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError(string.Format("MessageChannel {0} -- Received an invalid response for history: {1}", _channelName, response));
            }

            // Here-now is requested after every history response whatever it held; OnHistoryError
            // requests nothing and leaves _historyReceived false.
            _messagingService.FetchHereNow(_channelName, OnHereNowResponseReceived, OnHereNowError);
        }

        private void OnHistoryError(PubNubMessaging.Core.PubnubClientError error)
        {
	        // Status 122 is logged only as a warning and any other code as an error; in both cases
	        // the history flag stays false, so a later GetChannel queues the channel for history
	        // again.
	        if (error.StatusCode == 122) {
		        Debug.LogWarning(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "History -- connection error, retrying for channel " + error.Channel));
	        } else {
		        Debug.LogError($"History for channel {error.Channel}, Pubnub error code {error.StatusCode}: {error.Message} - {error.Description}");
	        }
        }

        private void OnHereNowResponseReceived(string response)
        {
            if(GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "HERENOW REQUEST CALLBACK"));
                Debug.Log(response);
            }

            // Set first, like the history flag, so an empty or unparsable response still counts as
            // received.
            _hereNowReceived = true;

            if (!string.IsNullOrEmpty(response) && !string.IsNullOrEmpty(response.Trim()))
            {
                List<object> messageList = _messagingService.DeserializePubnubResponse(response);

                if (messageList != null && messageList.Count > 0)
                {
                    object data = messageList[0];
                    string timeToken = messageList[1].ToString();

                    if (data != null)
                    {
                        string serializedMessage = _messagingService.SerializePubnubPayload(data);
                        HereNowData formattedMessage = JsonConvert.DeserializeObject<HereNowData>(serializedMessage);

                        if(GameConfig.DebugAllFlag)
                        {
                            Debug.Log(string.Format("{0} HereNow update: {1}", timeToken, string.Join(",", formattedMessage.Uuids.ToArray())));
                        }

                        // Ids are only added here, never removed, so ids missing from this result
                        // stay until a leave or timeout event removes them.
                        for(int i = 0; i < formattedMessage.Uuids.Count; ++i)
                        {
                            if(!_hereNow.Contains(formattedMessage.Uuids[i]))
                            {
                                _hereNow.Add(formattedMessage.Uuids[i]);
                            }
                        }
                    }
                    
                    // Raised for any non-empty parsed list, even when its first element was null
                    // and nothing was merged.
                    if(HereNowUpdated != null)
                    {
                        HereNowUpdated();
                    }
                }
            }
        }
        
        /// <summary>
        /// Same logging split as OnHistoryError; _hereNowReceived stays false.
        /// </summary>
        private void OnHereNowError(PubNubMessaging.Core.PubnubClientError error)
        {
	        if (error.StatusCode == 122) {
		        Debug.LogWarning(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "HereNow -- connection error, retrying for channel " + error.Channel));
	        } else {
		        Debug.LogError($"HereNow for channel {error.Channel}, Pubnub error code {error.StatusCode}: {error.Message} - {error.Description}");
	        }
        }

        /// <summary>
        /// Fills in the sender profile when it is missing, then publishes if joined and connected;
        /// otherwise the message waits in _unsentMessages, for example a send made right after
        /// GetChannel before the subscribe callback.
        /// </summary>
        public void SendMessage(MessageFormat message)
        {
            if (_playerDataService != null && message.PlayerProfile == null)
            {
                message.PlayerProfile = _playerDataService.Profile;
            }
            if (!_isInitialized || !HasChannelConnection)
            {
                EnqueueUnsentMessage(message);
                return;
            }

            // submit message
            _messagingService.PublishMessage(_channelName, message, OnPublishCallback);
        }

        /// <summary>
        /// Sets the flags on the given object and republishes it under the same MessageId; nothing
        /// is removed from _messages, and unlike SendMessage it publishes without checking
        /// connection state.
        /// </summary>
        public void DeleteMessage(MessageFormat message, bool markMessageAsRead)
        {
            if (markMessageAsRead)
            {
                message.Unread = false;
            }
            message.Deleted = true;

            _messagingService.PublishMessage(_channelName, message, OnPublishCallback);
        }

        /// <summary>
        /// Same republish approach as DeleteMessage, with only Unread cleared.
        /// </summary>
        public void MarkMessageRead(MessageFormat message)
        {
            message.Unread = false;
            _messagingService.PublishMessage(_channelName, message, OnPublishCallback);
        }

        /// <summary>
        /// Upsert by MessageId: a later copy replaces the earlier one, so republished read or
        /// delete updates overwrite the stored message.
        /// </summary>
        public void InsertMessage(MessageFormat message)
        {
            if(_messages.ContainsKey(message.MessageId))
            {
                _messages[message.MessageId] = message;
            }
            else
            {
                _messages.Add(message.MessageId, message);
            }
        }

        #region Pubnub callbacks
        // SUBSCRIBE CALLBACKS
        private void OnChannelMessageReceived(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "SUBSCRIBE MESSAGE CALLBACK"));
                Debug.Log(response);
            }

            // A live message arrives as payload, time token and channel name; the payload is
            // round-tripped through JSON into MessageFormat, merged by MessageId and then raised
            // to MessageReceived.
            if (!string.IsNullOrEmpty(response) && !string.IsNullOrEmpty(response.Trim()))
            {
                List<object> messageList = _messagingService.DeserializePubnubResponse(response);

                if (messageList != null && messageList.Count > 0)
                {
                    object data = messageList[0];
                    string timeToken = messageList[1].ToString();
                    string channelName = messageList[2].ToString();
                    string serializedMessage = _messagingService.SerializePubnubPayload(data);
                    MessageFormat formattedMessage = JsonConvert.DeserializeObject<MessageFormat>(serializedMessage);

                    InsertMessage(formattedMessage);
                    if (MessageReceived != null)
                    {
                        MessageReceived(formattedMessage);
                    }
                }
            }
        }

        // PUBLISH CALLBACK
        private void OnPublishCallback(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "PUBLISH MESSAGE CALLBACK"));
                Debug.Log(response);
            }

            // Every publish in this class uses this callback, so MessageSent also fires for
            // deletes and read marks.
            if (MessageSent != null)
            {
                MessageSent(response);
            }
        }

        // SUBSCRIBE CONNECT CALLBACK
        private void OnChannelConnectSuccess(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "SUBSCRIBE CONNECT CALLBACK"));
                Debug.Log(response);
            }

            // The parsed values only feed the debug log; the connection flag below is set whatever
            // the response holds.
            if (!string.IsNullOrEmpty(response) && !string.IsNullOrEmpty(response.Trim()))
            {
                List<object> messageList = _messagingService.DeserializePubnubResponse(response);

                if (messageList != null && messageList.Count > 0)
                {
                    int connectResult = (int)messageList[0];
                    string description = messageList[1].ToString();
                    string channelOrGroupName = messageList[2].ToString();

                    if (GameConfig.DebugAllFlag)
                    {
                        Debug.Log("Successfully connected to " + channelOrGroupName);
                    }
                }
            }
            
            // Set before the unsent queue is sent so SendMessage publishes instead of queuing
            // again; the presence subscribe comes last, and its connect callback queues history
            // and here-now.
            _hasChannelConnection = true;

            if(_unsentMessages.Count > 0)
            {
                ProcessUnsentQueue();
            }
            
            UpdateChannelStatus();
            _messagingService.PresenceSubscribe(_channelName, OnPresenceMessageReceived, OnPresenceConnectSuccess, OnPresenceConnectError);
        }

        // UNSUBSCRIBE CALLBACK
        private void OnChannelUnsubscribe(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "UNSUBSCRIBE CALLBACK"));
                Debug.Log(response);
            }
        }

        // UNSUBSCRIBE CONNECT CALLBACK
        private void OnChannelUnsubscribeConnect(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "UNSUBSCRIBE CONNECT CALLBACK"));
                Debug.Log(response);
            }
            // Clears the connection without reporting it; OnUnsubscribeDisconnect reports the
            // change.
            _hasChannelConnection = false;
        }

        // SUBSCRIBE DISCONNECT CALLBACK
        private void OnUnsubscribeDisconnect(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "SUBSCRIBE DISCONNECT CALLBACK"));
                Debug.Log(response);
            }

            if (!string.IsNullOrEmpty(response) && !string.IsNullOrEmpty(response.Trim()))
            {
                List<object> messageList = _messagingService.DeserializePubnubResponse(response);

                if (messageList != null && messageList.Count > 0)
                {
                    int disconnectResult = (int)messageList[0];
                    string description = messageList[1].ToString();
                    string channelOrGroupName = messageList[2].ToString();
                }
            }
            // The parsed values are unused; after the flag is cleared and reported, the presence
            // subscription is torn down, and its callbacks clear _hasPresence.
            _hasChannelConnection = false;
            UpdateChannelStatus();
            _messagingService.PresenceUnsubscribe(_channelName, OnPresenceUnsubscribe, OnPresenceUnsubscribeConnect, OnPresenceUnsubscribeDisconnect);
        }

        // PRESENCE'S SUBSCRIBE CONNECT CALLBACK
        private void OnPresenceConnectSuccess(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "PRESENCE CONNECT CALLBACK"));
                Debug.Log(response);
            }

            // Presence is the last step of a join; only now is the channel queued for history and
            // here-now.
            _hasPresence = true;
            UpdateChannelStatus();
	        _messagingService.EnqueueChannelForHistoryAndHereNow(this);
        }
        
        private void OnPresenceConnectError(PubNubMessaging.Core.PubnubClientError error)
        {
	        // if we ever get subscription timeout errors (code 113)
	        // just treat it as a successful connection
	        if (error.StatusCode == 113) {
		        _hasPresence = true;
		        UpdateChannelStatus();
		        _messagingService.EnqueueChannelForHistoryAndHereNow(this);
	        }
	        
	        // Code 113 was handled above as a successful connection, but it still reaches the
	        // error log below, since only 122 is logged as a warning.
	        if (error.StatusCode == 122) {
		        Debug.LogWarning(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "Presence -- connection error, retrying for channel " + error.Channel));
	        } else {
		        Debug.LogError($"Prsence for channel {error.Channel}, Pubnub error code {error.StatusCode}: {error.Message} - {error.Description}");
	        }
        }

        // PRESENCE'S UNSUBSCRIBE CALLBACK
        private void OnPresenceUnsubscribe(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "PRESENCE UNSUBSCRIBE CALLBACK"));
                Debug.Log(response);
            }

            _hasPresence = false;
            UpdateChannelStatus();
        }

        // PRESENCE'S UNSUBSCRIBE CONNECT CALLBACK
        private void OnPresenceUnsubscribeConnect(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "PRESENCE UNSUBSCRIBE CONNECT CALLBACK"));
                Debug.Log(response);
            }
            // Clears presence without reporting it; OnPresenceUnsubscribe and
            // OnPresenceUnsubscribeDisconnect both report the change.
            _hasPresence = false;
        }

        // PRESENCE'S SUBSCRIBE DISCONNECT CALLBACK
        private void OnPresenceUnsubscribeDisconnect(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "PRESENCE DISCONNECT CALLBACK"));
                Debug.Log(response);
            }
            _hasPresence = false;
            UpdateChannelStatus();
        }

        // PRESENCE MESSAGE CALLBACK
        private void OnPresenceMessageReceived(string response)
        {
            if (GameConfig.DebugAllFlag)
            {
                Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "PRESENCE UPDATE CALLBACK"));
                Debug.Log(response);
            }

            if (!string.IsNullOrEmpty(response) && !string.IsNullOrEmpty(response.Trim()))
            {
                List<object> messageList = _messagingService.DeserializePubnubResponse(response);

                if (messageList != null && messageList.Count > 0)
                {
                    // A presence event arrives as payload, time token and channel name; the
                    // payload becomes a PresenceData holding Uuid and Action.
                    object data = messageList[0];
                    string timeToken = messageList[1].ToString();
                    string channelName = messageList[2].ToString();

                    if (data != null)
                    {
                        string serializedMessage = _messagingService.SerializePubnubPayload(data);
                        PresenceData formattedMessage = JsonConvert.DeserializeObject<PresenceData>(serializedMessage);

                        if(GameConfig.DebugAllFlag)
                        {
                            Debug.Log(channelName + " presence update: " + formattedMessage.Uuid + " " + formattedMessage.Action);
                        }
                        
                        // Action is compared lowercased: join adds the id once, leave and timeout
                        // remove it, and any other action leaves _hereNow unchanged but is still
                        // passed on; for example Action Leave for id u1 removes u1 and raises
                        // PresenceUpdated(u1, leave).
                        switch(formattedMessage.Action.ToLower())
                        {
                            case "join":
                            {
                                if(!_hereNow.Contains(formattedMessage.Uuid))
                                {
                                    _hereNow.Add(formattedMessage.Uuid);
                                }
                                break;
                            }
                            case "timeout":
                            case "leave":
                            {
                                if(_hereNow.Contains(formattedMessage.Uuid))
                                {
                                    _hereNow.Remove(formattedMessage.Uuid);
                                }
                                break;
                            }
                        }

                        if (PresenceUpdated != null)
                        {
                            PresenceUpdated(formattedMessage.Uuid, formattedMessage.Action.ToLower());
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Equal to any IChannel with the same ChannelName, whatever its concrete type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IChannel)
            {
                return (obj as IChannel).ChannelName == ChannelName;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

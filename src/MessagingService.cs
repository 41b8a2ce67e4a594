using System;
using System.Collections.Generic;
using UnityEngine;
using PubNubMessaging.Core;
using DraroZo.Avatar;
using DraroZo.Services.Rest;
using Newtonsoft.Json;

namespace DraroZo.Services.Client
{
    namespace Internal
    {
        /// <summary>
        /// Wraps a single Pubnub client for the game. LinkService must run before GoOnline, because
        /// GoOnline reads the session UUID from the linked PlayerDataService.
        /// </summary>
        public class MessagingService : BaseService, IDependencyLinkedGameService, IRequireService<PlayerDataService>
        {
			private Pubnub _pubnub;
			private PlayerDataService _playerDataService;

			private string _sessionUUID;
			public string SessionUUID { get { return _sessionUUID; } }

			bool _initialized;

			public MessagingService()
			{
				
			}

			#region IDependencyLinkedGameService implementation

			public void LinkService(PlayerDataService playerDataService)
			{
				_playerDataService = playerDataService;
				// This is a static event, so the handler fires for any profile whose tag changes.
				// Empty tags are ignored so that an existing session UUID is never cleared.
				PlayerDataService.LanroraTagUpdated += ((PlayerProfile profile) => {
					if (!string.IsNullOrEmpty(profile.LanroraTag))
					{
						_sessionUUID = profile.LanroraTag;
						// Before GoOnline there is no client yet, so the tag is only stored.
						// GoOnline then replaces it with the tag it reads from PlayerDataService.
						if (_pubnub != null)
						{
							_pubnub.SessionUUID = _sessionUUID;
						}
					}
				});
			}

			#endregion

			#region IGameService implementation

			/// <summary>
			/// The client is not created here; creation waits until the first GoOnline.
			/// </summary>
			public override void Initialize()
			{
				_initialized = false;
			}

			public override void GoOnline()
			{
				// Returning early keeps repeated GoOnline calls from changing state or logging
				// again.
				if (_status == ServiceStatus.ONLINE)
				{
					return;
				}

				_initialized = true;

				// The client is built once and kept. GoOffline does not release it, so later
				// GoOnline calls reuse the same client and session UUID.
				if (_pubnub == null)
				{
					_pubnub = new Pubnub(GameConfig.PubnubPublishKey, GameConfig.PubnubSubscribeKey, string.Empty, string.Empty, true);
					if(GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("Pubnub Version: {0}", _pubnub.Version))); }
					// This throws if LinkService has not supplied a PlayerDataService yet.
					_sessionUUID = _playerDataService.LanroraTag;
					_pubnub.SessionUUID = _sessionUUID;
					if (GameConfig.DebugAllFlag) { Debug.Log("setting session UUID to:" + _sessionUUID); }
				}

				ChangeStatus(ServiceStatus.ONLINE);
			}

			public override void GoOffline()
			{
				ChangeStatus(ServiceStatus.OFFLINE);
			}

			public override System.Type GetIType()
			{
				return typeof(MessagingService);
			}

			#endregion
			
			public void OnApplicationPaused(bool isPaused)
			{
				if (_pubnub == null)
				{
					Debug.LogWarning("Pubnub not initialized, skipping channel " + (isPaused ? "leaving" : "resuming"));
					return;
				}
			}

			public void OnApplicationQuit()
				{
					// Channels of each of these three message types are left. A channel typed with
					// any other message type is not covered here.
					MessageChannel<BaseMessageData>.LeaveAllChannels(true);
					MessageChannel<ChatMessageData>.LeaveAllChannels(true);
					MessageChannel<InstanceControlData>.LeaveAllChannels(true);
				}
			#region Messaging API

			/// <summary>
			/// Subscribes to a pubnub channel
			/// </summary>
			/// <param name="channelName">The name of the channel to subscribe to</param>
			/// <param name="channelMessageCallback">Callback executed whenever a message is received on a channel</param>
			/// <param name="channelConnectCallback">Callback executed on successful connection to the channel</param>
			public void ChannelSubscribe(string channelName, Action<string> channelMessageCallback, Action<string> channelConnectCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: SUBSCRIBE called for {0}", channelName))); }

				// If GoOnline has not run, _pubnub is null. The resulting exception, like any
				// synchronous failure, is logged and swallowed, and none of the callbacks run.
				try
				{
					// Asynchronous failures go to OnError, which only logs them, so the caller is
					// never told about them.
					_pubnub.Subscribe<string>(channelName, channelMessageCallback, channelConnectCallback, OnError);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in Subscribe call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Unsubscribes from a pubnub channel
			/// </summary>
			/// <param name="channelName">The name of the channel to unsubscribe from</param>
			/// <param name="unsubscribeCallback">Callback executed 0 seconds after the unsubscribe request executes for the channel</param>
			/// <param name="pubnubConnectCallback">Callback executed when the pubnub channel has been closed</param>
			/// <param name="pubnubDisconnectCallback">Callback executed when there was an error closing the channel</param>
			public void ChannelUnsubscribe(string channelName, Action<string> unsubscribeCallback, Action<string> pubnubConnectCallback, Action<string> pubnubDisconnectCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: UNSUBSCRIBE called for {0}", channelName))); }

				try
				{
					_pubnub.Unsubscribe<string>(channelName, unsubscribeCallback, pubnubConnectCallback, pubnubDisconnectCallback, OnError);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in Unsubscribe call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Subscribes to presence updates on a channel
			/// </summary>
			/// <param name="channelName">The name of the channel to subscribe to</param>
			/// <param name="presenceUpdateCallback">Callback executed whenever there is a presence update on a channel</param>
			/// <param name="presenceConnectCallback">Callback executed on successfully connecting to a channel for presence updates</param>
			public void PresenceSubscribe(string channelName, Action<string> presenceUpdateCallback, Action<string> presenceConnectCallback, Action<PubnubClientError> errorCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: PRESENCE SUBSCRIBE called for {0}", channelName))); }

				try
				{
					// This overload passes the caller's error callback through, unlike the
					// subscribe and unsubscribe calls, which use OnError.
					_pubnub.Presence<string>(channelName, presenceUpdateCallback, presenceConnectCallback, errorCallback);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in Presence call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Unsubscribe from presence updates on a channel
			/// </summary>
			/// <param name="channelName">The name of the channel to unsubscribe from</param>
			/// <param name="unsubscribeCallback">Callback executed INSTANTLY after the unsubscribe request is executed on the given channel</param>
			/// <param name="pubnubConnectCallback">Callback executed when the presence channel has been closed</param>
			/// <param name="pubnubDisconnectCallback">Callback executed on an error when closing the presence channel</param>
			public void PresenceUnsubscribe(string channelName, Action<string> unsubscribeCallback, Action<string> pubnubConnectCallback, Action<string> pubnubDisconnectCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: PRESENCE UNSUBSCRIBE called for {0}", channelName))); }

				try
				{
					_pubnub.PresenceUnsubscribe<string>(channelName, unsubscribeCallback, pubnubConnectCallback, pubnubDisconnectCallback, OnError);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in PresenceUnsubscribe call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Fetch a list of all the channels a user is subscribed to
			/// </summary>
			/// <param name="uuid">An id of the subscriber which you'd like to information for</param>
			/// <param name="responseCallback">Callback executed on receiving a list of subscribed channels from the pubs/subs network</param>
			public void FetchWhereNow(string uuid, Action<string> responseCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: WHERENOW called for user {0}", uuid))); }

				try
				{
					_pubnub.WhereNow<string>(uuid, responseCallback, OnError);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in WhereNow call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Fetches list of currently subscribed uuids on each channel
			/// </summary>
			/// <param name="responseCallback">Callback executed on receiving the list of currently subscribed uuids for each channel</param>
			public void FetchGlobalHereNow(Action<Dictionary<string, List<string>>> responseCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, "MessagingService: GLOBAL HERENOW called")); }

				try
				{
					// The raw JSON reply is wrapped so that the caller receives an already parsed
					// channel-to-UUID dictionary instead of a string.
					_pubnub.GlobalHereNow<string>((string response) => { OnGlobalHereNowResponse(response, responseCallback); }, OnError);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in GlobalHereNow call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Fetches the list of currently subscribed uuids for a given channel
			/// </summary>
			/// <param name="channelName">The name of the channel to fetch the active subs for</param>
			/// <param name="responseCallback">Callback executed on receiving the list of currently subscribed uuids for a channel</param>
			/// <param name="errorCallback">Callback executed on an error</param>
			public void FetchHereNow(string channelName, Action<string> responseCallback, Action<PubnubClientError> errorCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: HERENOW called for {0}", channelName))); }

				try
				{
					// The caller's error callback is used here, so failures are not logged by
					// OnError.
					_pubnub.HereNow<string>(channelName, responseCallback, errorCallback);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in HereNow call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Fetches the last X messages for a given channel
			/// </summary>
			/// <param name="channelName">The name of the channel to fetch history for</param>
			/// <param name="count">The maximum number of archived messages</param>
			/// <param name="historyCallback">Callback executed on receiving all the historical messages for a channel</param>
			/// <param name="errorCallback">Callback executed on an error</param>
			public void FetchHistory(string channelName, int count, Action<string> historyCallback, Action<PubnubClientError> errorCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: HISTORY called for {0}", channelName))); }

				try
				{
					// The caller's error callback is used here, so failures are not logged by
					// OnError.
					_pubnub.DetailedHistory<string>(channelName, count, historyCallback, errorCallback);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in History call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Fetches the last X messages for a given channel up to a given timestamp
			/// </summary>
			/// <param name="channelName">The name of teh channel to fetch history for</param>
			/// <param name="startTime">The timestamp (in tens of nanoseconds) of the point at which to stop fetching history</param>
			/// <param name="historyCallback">Callback executed on receiving all the historical messages for a channel</param>
			/// <param name="errorCallback">Callback executed on an error</param>
			public void FetchHistory(string channelName, long startTime, Action<string> historyCallback, Action<PubnubClientError> errorCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: History called for {0}", channelName))); }

				try
				{
					_pubnub.DetailedHistory<string>(channelName, startTime, historyCallback, errorCallback, false);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in History call, {0}", exc.Message));
				}
			}

			/// <summary>
			/// Fetches the last X messages between the given startTime and endTime for a given channel
			/// </summary>
			/// <param name="channelName">The name of teh channel to fetch history for</param>
			/// <param name="startTime">The timestamp (in tens of nanoseconds) of the point at which to begin fetching history</param>
			/// <param name="endTime">The timestamp (in tens of nanoseconds) of the point at which to stop fetching history</param>
			/// <param name="count">The maximum number of archived messages</param>
			/// <param name="historyCallback">Callback executed on receiving all the historical messages for a channel</param>
			public void FetchHistory(string channelName, long startTime, long endTime, int count, Action<string> historyCallback)
			{
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: HISTORY called for {0}", channelName))); }

				try
				{
					// This overload has no error parameter, so failures are only logged by
					// OnError.
					_pubnub.DetailedHistory<string>(channelName, startTime, endTime, count, false, historyCallback, OnError);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in History call, {0}", exc.Message));
				}
			}

			// Message publishing event
			public void PublishMessage<MessageType>(string channelName, MessageType message, Action<string> publishCallback)
			{
				// The message is logged with string.Format, which shows only its ToString() text.
				if (GameConfig.DebugAllFlag) { Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("MessagingService: PUBLISH called for {0}, message: {1}", channelName, message))); }

				try
				{
					// The message goes to the library as an object, and the library serializes it.
					_pubnub.Publish<string>(channelName, message, publishCallback, OnError);
				}
				catch (System.Exception exc)
				{
					Debug.LogError(string.Format("MessagingService: something broke in Publish call, {0}", exc.Message));
				}
			}


			/// <summary>
			/// Deserialize JSON string using the Pubnub library's underlying functions rather than the free standing functions
			/// </summary>
			/// <param name="input">JSON string </param>
			/// <returns>List of objects contained in the JSON string (typically JSON arrays)</returns>
			public List<object> DeserializePubnubResponse(string input)
			{
				// The library's own JSON layer is used, so parsing matches the format Pubnub
				// itself produces.
				List<object> response = _pubnub.JsonPluggableLibrary.DeserializeToListOfObject(input);
				// An empty list is turned into null, so callers need only one check for "nothing
				// usable".
				return response != null && response.Count > 0 ? response : null;
			}

			/// <summary>
			/// Serialize an object into a JSON string using the Pubnub library's underlying functions rather than the free standing functions
			/// </summary>
			/// <param name="input">Object to serialize to JSON string</param>
			/// <returns>JSON String</returns>
			public string SerializePubnubPayload(object input)
			{
				return _pubnub.JsonPluggableLibrary.SerializeToJsonString(input);
			}

			#region Handlers

			/// <summary>
			/// Main Handler for GlobalHereNow requests
			/// </summary>
			/// <param name="response">Response from GlobalHereNow request in JSON String format</param>
			/// <param name="callback">(optional) Callback to capture the extracted dictionary of channel names to lists of UUIDs</param>
			private void OnGlobalHereNowResponse(string response, Action<Dictionary<string, List<string>>> callback)
			{
				if (GameConfig.DebugAllFlag)
				{
					Debug.Log(DebugUtils.GetColorCodedMessage(DebugIdentifier.MESSAGING_SYSTEM, string.Format("GLOBAL HERENOW REQUEST CALLBACK")));
					Debug.Log(response);
				}

				// Whitespace-only responses are treated the same as empty ones and produce no
				// callback.
				if (!string.IsNullOrEmpty(response) && !string.IsNullOrEmpty(response.Trim()))
				{
					//Deserialize the GlobalHereNow response to a List of objects
					List<object> objList = DeserializePubnubResponse(response);

					//If the conversion is successful, the status response will be the first element
					if (objList != null && objList.Count > 0)
					{
						
						// The list is read as [status, message or channel, payload], and only the
						// payload is used further.
						string status = objList[0].ToString();
						string messageOrChannel = objList[1].ToString();

						//The payload is the third element of the list
						object payload = objList[2];

						if (payload != null)
						{
							//Serialize the payload into a string to just make sure it's nice and hunky dory to convert to a Dictionary<> object
                            string channelJsonString = SerializePubnubPayload(payload);
							Dictionary<string, List<string>> subscriptionUUIDs;
							try {
								subscriptionUUIDs = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(channelJsonString);
							} catch (Exception) {
								Debug.LogError("Yeah that json deserialization attempt failed spectacularly.");
								return;
							}

							//Execute the callback for whoever is listening
							if (callback != null) { callback(subscriptionUUIDs); }
						}
					}
				}
			}

			/// <summary>
			/// Handler for Pubnub Communication errors
			/// </summary>
			/// <param name="pubnubError">Encapsulates various error codes and descriptions from Pubnub Communication</param>
			private void OnError(PubnubClientError pubnubError)
			{
				// This is the shared error sink for most calls. Errors are logged and go nowhere
				// else.
				Debug.LogError(string.Format("Pubnub error code {0}: {1} - {2}", pubnubError.StatusCode, pubnubError.Message, pubnubError.Description));
			}
			#endregion
			#endregion

			#region IMessageinService implementation

			/// <summary>
			/// No queue is kept here; the channel joins immediately.
			/// </summary>
			public void EnqueueChannelForInitialConnection(IChannel channel)
			{
				channel.ProcessJoin();
			}

			/// <summary>
			/// This behaves the same as the initial connection path: the channel joins immediately.
			/// </summary>
			public void AddChannelToResumeHandling(IChannel channel)
			{
				channel.ProcessJoin();
			}

			public void EnqueueChannelForHistoryAndHereNow(IChannel channel)
			{
				// Runs at once instead of being queued, so the channel must be ready for history
				// and here-now requests when this is called.
				channel.ProcessHistoryAndHereNow();
			}

			#endregion
		}
    }
}

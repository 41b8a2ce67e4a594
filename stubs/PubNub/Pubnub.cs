// Stand-in for the PubNub Unity SDK's client (PubNubMessaging.Core.Pubnub, 3.x callback API): a small working replacement inside
// this process. Every Pubnub with the same subscribe key meets on one in-process network: what is published on a channel reaches each
// client subscribed to it, subscribing and leaving send join/leave presence events to the channel's presence subscribers, HereNow,
// GlobalHereNow and WhereNow report who is subscribed, and DetailedHistory returns what was published, with timetokens.
// Callbacks run on the main thread at the next frame, as JSON arrays in the shapes of PubnubResponseFormats:
// connect [1, "Connected", channel], message [payload, timetoken, channel], publish [1, "Sent", timetoken, channel],
// history [[payloads], start, end, channel], here-now [{"uuids", "occupancy"...}, channel], global here-now [200, "OK", {channel: [uuids]}],
// presence [{"action", "timestamp", "uuid", "occupancy"}, timetoken, channel], unsubscribe [0, "Unsubscribed from x", channel].
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PubNubMessaging.Core
{
    public class Pubnub
    {
        private const int AlreadySubscribed = 112;
        private const int NotSubscribed = 118;
        private const int DefaultHistoryCount = 100;

        private readonly Keyset _keyset;
        private readonly Dictionary<string, Action<string>> _subscriptions = new Dictionary<string, Action<string>>();
        private readonly HashSet<string> _presenceSubscriptions = new HashSet<string>();
        private string _sessionUUID = Guid.NewGuid().ToString();

        /// <summary>
        /// Only the subscribe key is used in this stub: the publish key, secret key, cipher key and
        /// sslOn are ignored, so nothing is encrypted and no key is checked, whereas the real
        /// client needs the publish key to publish and encrypts messages with the cipher key.
        /// </summary>
        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
        {
            _keyset = Keyset.Get(subscribeKey ?? string.Empty);
            JsonPluggableLibrary = new NewtonsoftJsonLibrary();
        }

        public string Version => "PubNub-CSharp-Unity/3.7 (in-process stand-in)";

        public IJsonPluggableLibrary JsonPluggableLibrary { get; set; }

        // Changing the UUID while subscribed leaves the channels under the old one and joins them under the new one.
        public string SessionUUID
        {
            get => _sessionUUID;
            set
            {
                if (string.IsNullOrEmpty(value) || value == _sessionUUID)
                {
                    return;
                }
                lock (_keyset)
                {
                    string oldUUID = _sessionUUID;
                    foreach (string channel in _subscriptions.Keys)
                    {
                        _sessionUUID = oldUUID;
                        _keyset.Subscribers[channel].Remove(this);
                        AnnouncePresence(channel, "leave");
                        _sessionUUID = value;
                        _keyset.Subscribers[channel].Add(this);
                        AnnouncePresence(channel, "join");
                    }
                    _sessionUUID = value;
                }
            }
        }

        #region Subscribe and presence

        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (_keyset)
            {
                if (_subscriptions.ContainsKey(channel))
                {
                    ReportError(errorCallback, AlreadySubscribed, "Channel Already Subscribed", "Already subscribed to " + channel, channel);
                    return;
                }
                _subscriptions[channel] = Wrap(userCallback);
                _keyset.SubscribersOf(channel).Add(this);
                Deliver(connectCallback, new JArray(1, "Connected", channel));
                AnnouncePresence(channel, "join");
            }
        }

        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback,
            Action<PubnubClientError> errorCallback)
        {
            lock (_keyset)
            {
                if (!_subscriptions.Remove(channel))
                {
                    ReportError(errorCallback, NotSubscribed, "Channel Not Subscribed", "Not subscribed to " + channel, channel);
                    return;
                }
                _keyset.SubscribersOf(channel).Remove(this);
                AnnouncePresence(channel, "leave");
                Deliver(userCallback, new JArray(LeaveAck(), channel));
                Deliver(disconnectCallback, new JArray(0, "Unsubscribed from " + channel, channel));
            }
        }

        public void Presence<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (_keyset)
            {
                if (!_presenceSubscriptions.Add(channel))
                {
                    ReportError(errorCallback, AlreadySubscribed, "Presence Already Subscribed", "Already subscribed to the presence of " + channel, channel);
                    return;
                }
                _keyset.PresenceSubscribersOf(channel)[this] = Wrap(userCallback);
                Deliver(connectCallback, new JArray(1, "Presence Connected", channel));
            }
        }

        public void PresenceUnsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback,
            Action<PubnubClientError> errorCallback)
        {
            lock (_keyset)
            {
                if (!_presenceSubscriptions.Remove(channel))
                {
                    ReportError(errorCallback, NotSubscribed, "Presence Not Subscribed", "Not subscribed to the presence of " + channel, channel);
                    return;
                }
                _keyset.PresenceSubscribersOf(channel).Remove(this);
                Deliver(userCallback, new JArray(LeaveAck(), channel));
                Deliver(disconnectCallback, new JArray(0, "Presence Unsubscribed from " + channel, channel));
            }
        }

        #endregion

        #region Publish and history

        /// <summary>
        /// This stub checks no size limit, while PubNub rejects a message over 32 KiB.
        /// </summary>
        public void Publish<T>(string channel, object message, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            JToken payload;
            try
            {
                payload = JToken.Parse(JsonPluggableLibrary.SerializeToJsonString(message));
            }
            catch (JsonException e)
            {
                ReportError(errorCallback, 400, "Invalid Message", e.Message, channel);
                return;
            }
            lock (_keyset)
            {
                long timetoken = _keyset.NextTimetoken();
                _keyset.HistoryOf(channel).Add(new Published(timetoken, payload));
                foreach (Pubnub subscriber in _keyset.SubscribersOf(channel))
                {
                    Action<string> callback = subscriber._subscriptions[channel];
                    string json = new JArray(payload.DeepClone(), timetoken.ToString(), channel).ToString(Formatting.None);
                    if (callback != null)
                    {
                        UnityEngine.PlayerLoop.Post(() => callback(json));
                    }
                }
                Deliver(userCallback, new JArray(1, "Sent", timetoken.ToString(), channel));
            }
        }

        /// <summary>
        /// In this stub the errorCallback of the history, here-now and where-now calls is never
        /// called, since nothing here can fail, whereas the real client reports network and access
        /// errors through it.
        /// </summary>
        public void DetailedHistory<T>(string channel, int count, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            History(channel, 0, 0, count, false, userCallback);
        }

        public void DetailedHistory<T>(string channel, long start, Action<T> userCallback, Action<PubnubClientError> errorCallback, bool reverse)
        {
            History(channel, start, 0, DefaultHistoryCount, reverse, userCallback);
        }

        public void DetailedHistory<T>(string channel, long start, long end, int count, bool reverse, Action<T> userCallback,
            Action<PubnubClientError> errorCallback)
        {
            History(channel, start, end, count, reverse, userCallback);
        }

        // As PubNub: messages older than start (exclusive) and not older than end (inclusive), either 0 for no bound; the newest
        // `count` of them, or with reverse the oldest, listed oldest first.
        private void History<T>(string channel, long start, long end, int count, bool reverse, Action<T> userCallback)
        {
            lock (_keyset)
            {
                if (start > 0 && end > 0 && start < end)
                {
                    (start, end) = (end, start);
                }
                List<Published> matching = _keyset.HistoryOf(channel)
                    .Where(m => (start <= 0 || m.Timetoken < start) && (end <= 0 || m.Timetoken >= end))
                    .ToList();
                count = count <= 0 || count > DefaultHistoryCount ? DefaultHistoryCount : count;
                List<Published> page = reverse ? matching.Take(count).ToList() : matching.Skip(Math.Max(0, matching.Count - count)).ToList();
                var payloads = new JArray(page.Select(m => m.Payload.DeepClone()));
                long first = page.Count > 0 ? page[0].Timetoken : 0;
                long last = page.Count > 0 ? page[page.Count - 1].Timetoken : 0;
                Deliver(userCallback, new JArray(payloads, first, last, channel));
            }
        }

        #endregion

        #region Here now

        public void HereNow<T>(string channel, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            lock (_keyset)
            {
                List<string> uuids = _keyset.UUIDsOf(channel);
                var payload = new JObject
                {
                    ["status"] = 200,
                    ["message"] = "OK",
                    ["service"] = "Presence",
                    ["uuids"] = new JArray(uuids),
                    ["occupancy"] = uuids.Count
                };
                Deliver(userCallback, new JArray(payload, channel));
            }
        }

        public void GlobalHereNow<T>(Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            lock (_keyset)
            {
                var channels = new JObject();
                foreach (string channel in _keyset.Subscribers.Keys.OrderBy(c => c, StringComparer.Ordinal))
                {
                    List<string> uuids = _keyset.UUIDsOf(channel);
                    if (uuids.Count > 0)
                    {
                        channels[channel] = new JArray(uuids);
                    }
                }
                Deliver(userCallback, new JArray(200, "OK", channels));
            }
        }

        public void WhereNow<T>(string uuid, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            uuid = string.IsNullOrEmpty(uuid) ? _sessionUUID : uuid;
            lock (_keyset)
            {
                var channels = new JArray(_keyset.Subscribers.Where(pair => pair.Value.Any(p => p._sessionUUID == uuid))
                    .Select(pair => pair.Key).OrderBy(c => c, StringComparer.Ordinal));
                var payload = new JObject
                {
                    ["status"] = 200,
                    ["message"] = "OK",
                    ["service"] = "Presence",
                    ["channels"] = channels
                };
                Deliver(userCallback, new JArray(payload, uuid));
            }
        }

        #endregion

        #region Delivery

        private static JObject LeaveAck()
        {
            return new JObject { ["status"] = 200, ["action"] = "leave", ["message"] = "OK", ["service"] = "Presence" };
        }

        // Called under the keyset lock: tells the channel's presence subscribers that this client's UUID joined or left.
        private void AnnouncePresence(string channel, string action)
        {
            if (!_keyset.PresenceSubscribers.TryGetValue(channel, out Dictionary<Pubnub, Action<string>> listeners) || listeners.Count == 0)
            {
                return;
            }
            var presenceEvent = new JObject
            {
                ["action"] = action,
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["uuid"] = _sessionUUID,
                ["occupancy"] = _keyset.UUIDsOf(channel).Count
            };
            string json = new JArray(presenceEvent, _keyset.NextTimetoken().ToString(), channel).ToString(Formatting.None);
            foreach (Action<string> listener in listeners.Values)
            {
                if (listener != null)
                {
                    UnityEngine.PlayerLoop.Post(() => listener(json));
                }
            }
        }

        private void Deliver<T>(Action<T> callback, JArray response)
        {
            Action<string> wrapped = Wrap(callback);
            if (wrapped != null)
            {
                string json = response.ToString(Formatting.None);
                UnityEngine.PlayerLoop.Post(() => wrapped(json));
            }
        }

        // The SDK's callbacks take the response as JSON text (T = string) or as the deserialized list (T = object).
        private Action<string> Wrap<T>(Action<T> callback)
        {
            if (callback == null)
            {
                return null;
            }
            if (typeof(T) == typeof(string))
            {
                return json => callback((T)(object)json);
            }
            return json => callback((T)(object)JsonPluggableLibrary.DeserializeToListOfObject(json));
        }

        private static void ReportError(Action<PubnubClientError> errorCallback, int statusCode, string message, string description, string channel)
        {
            if (errorCallback != null)
            {
                var error = new PubnubClientError(statusCode, message, description, channel);
                UnityEngine.PlayerLoop.Post(() => errorCallback(error));
            }
        }

        #endregion

        private sealed class Published
        {
            public Published(long timetoken, JToken payload)
            {
                Timetoken = timetoken;
                Payload = payload;
            }

            public long Timetoken { get; }

            public JToken Payload { get; }
        }

        // One subscribe key's share of the in-process network: subscribers, presence subscribers and history of each channel.
        private sealed class Keyset
        {
            private static readonly Dictionary<string, Keyset> s_keysets = new Dictionary<string, Keyset>();
            private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            private static long s_lastTimetoken;

            /// <summary>
            /// A client stays listed here until it unsubscribes, with no presence timeout, while
            /// PubNub sends a timeout event for a client it stops hearing from.
            /// </summary>
            public readonly Dictionary<string, List<Pubnub>> Subscribers = new Dictionary<string, List<Pubnub>>();
            public readonly Dictionary<string, Dictionary<Pubnub, Action<string>>> PresenceSubscribers = new Dictionary<string, Dictionary<Pubnub, Action<string>>>();
            /// <summary>
            /// History lives only in this process's memory and is lost when it ends, unlike PubNub,
            /// which keeps history on its servers.
            /// </summary>
            private readonly Dictionary<string, List<Published>> _history = new Dictionary<string, List<Published>>();

            public static Keyset Get(string subscribeKey)
            {
                lock (s_keysets)
                {
                    if (!s_keysets.TryGetValue(subscribeKey, out Keyset keyset))
                    {
                        keyset = new Keyset();
                        s_keysets[subscribeKey] = keyset;
                    }
                    return keyset;
                }
            }

            // PubNub timetokens: 100-nanosecond units since 1970, strictly increasing here.
            public long NextTimetoken()
            {
                lock (s_keysets)
                {
                    s_lastTimetoken = Math.Max(s_lastTimetoken + 1, (DateTime.UtcNow - s_epoch).Ticks);
                    return s_lastTimetoken;
                }
            }

            public List<Pubnub> SubscribersOf(string channel)
            {
                if (!Subscribers.TryGetValue(channel, out List<Pubnub> list))
                {
                    list = new List<Pubnub>();
                    Subscribers[channel] = list;
                }
                return list;
            }

            public Dictionary<Pubnub, Action<string>> PresenceSubscribersOf(string channel)
            {
                if (!PresenceSubscribers.TryGetValue(channel, out Dictionary<Pubnub, Action<string>> listeners))
                {
                    listeners = new Dictionary<Pubnub, Action<string>>();
                    PresenceSubscribers[channel] = listeners;
                }
                return listeners;
            }

            public List<Published> HistoryOf(string channel)
            {
                if (!_history.TryGetValue(channel, out List<Published> list))
                {
                    list = new List<Published>();
                    _history[channel] = list;
                }
                return list;
            }

            public List<string> UUIDsOf(string channel)
            {
                return Subscribers.TryGetValue(channel, out List<Pubnub> list)
                    ? list.Select(p => p._sessionUUID).Distinct().ToList()
                    : new List<string>();
            }
        }
    }
}

/*
 * Collects analytics events into one JSON batch and periodically posts it to the DeltaDNA collect
 * endpoint. RecordEvent types each string parameter, adds user, session, UUID and UTC timestamp
 * fields, and appends the serialized event plus a trailing comma to a shared StringBuilder under a
 * lock. GoOnline starts the Send coroutine on the main thread; every 120 seconds, if anything was
 * recorded, Send closes the JSON array, hands the text to SendToDDNA and resets the buffer.
 * GoOffline clears the flag, so the loop exits after its current wait. Events recorded before
 * SetSessionIdForUser registers the user's session carry "unknown" as their session.
 */
namespace DraroZo.Services.Server.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;

    using UnityEngine;
    using UnityEngine.Networking;

    using DraroZo.Services.Utils;

    using DeltaDNA;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Network (REST) analytics service.
    /// </summary>
    public class RestAnalyticsService : BaseService, IInternalService
    {
        private static LanroraLogger _logger = new LanroraLogger(typeof(RestAnalyticsService));
        /// <summary>
        /// Built once per instance from the collect URL and environment key, ending in a slash.
        /// </summary>
        private string _ddnaURL = GameConfig.DeltaDNACollUrl + "/" + GameConfig.DeltaDNAEnvKey + "/";
        private object _lock = new object();
        private StringBuilder _unsentEvents;
        private bool _active;
        /// <summary>
        /// True whenever the buffer holds at least one event followed by a trailing comma; Send
        /// depends on this to strip that comma.
        /// </summary>
        private bool _content = false;
        private Dictionary<string, string> _sessionIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="DraroZo.Services.Server.Internal.RestAnalyticsService"/> class.
        /// </summary>
        public RestAnalyticsService()
        {
            _sessionIds = new Dictionary<string, string>();
            _unsentEvents = new StringBuilder();
            // The buffer always starts with the opening of the eventList array, and Send restores
            // this prefix after each batch.
            _unsentEvents.Append("{\"eventList\":[");
        }

        /// <summary>
        /// Records an event with given parameters.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="parameters">Event parameters in string key value dictionary.</param>
        public void RecordEvent(string userId, string eventName, Dictionary<string, string> parameters)
        {
            lock (_lock)
            {
                string sessionId;

                // Users with no session registered through SetSessionIdForUser are sent with the
                // session "unknown".
                if (!_sessionIds.TryGetValue(userId, out sessionId))
                {
                    sessionId = "unknown";
                }

                var newEvent = new GameEvent(eventName);

                // Order of the checks decides the type: "5" becomes an int, "5.5" a float, "true"
                // a bool, a date-like text a DateTime, and anything else stays a string.
                foreach (var pair in parameters)
                {
                    int intValue;
                    if (int.TryParse(pair.Value, out intValue))
                    {
                        newEvent.AddParam(pair.Key, intValue);
                    }
                    else
                    {
                        bool boolValue;
                        if (bool.TryParse(pair.Value, out boolValue))
                        {
                            newEvent.AddParam(pair.Key, boolValue);
                        }
                        else
                        {
                            float floatValue;
                            if (float.TryParse(pair.Value, out floatValue))
                            {
                                newEvent.AddParam(pair.Key, floatValue);
                            }
                            else
                            {
                                DateTime dateValue;
                                if (DateTime.TryParse(pair.Value, out dateValue))
                                {
                                    newEvent.AddParam(pair.Key, dateValue);
                                }
                                else
                                {
                                    newEvent.AddParam(pair.Key, pair.Value);
                                }
                            }
                        }
                    }
                }

                // The fixed fields are set after the parameters, so they overwrite any parameter
                // with the same key.
                var dict = newEvent.AsDictionary();
                dict["userID"] = userId;
                dict["sessionID"] = sessionId;
                dict["eventUUID"] = Guid.NewGuid().ToString();
                dict["eventTimestamp"] = (DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                _unsentEvents.Append(JsonConvert.SerializeObject(dict));
                // The comma separates this event from the next; the last one is removed by Send
                // before the array is closed.
                _unsentEvents.Append(",");
                _content = true;
            }
        }

        /// <summary>
        /// Loop to send current batch of events to DDNA.
        /// </summary>
        /// <returns>Enumerator.</returns>
        IEnumerator Send()
        {
            while(_active)
            {
                if (_content)
                {
                    lock (_lock)
                    {
                        // Drops the trailing comma, so `{"eventList":[{...},` becomes
                        // `{"eventList":[{...}]}` after the next append; this relies on _content
                        // guaranteeing at least one event.
                        _unsentEvents.Length--;

                        string final = _unsentEvents.Append("]}").ToString();
                        // The batch text is taken as a string before the reset, so the buffer can
                        // be reused while the request runs in its own coroutine.
                        ThreadDispatcher.ExecuteCoroutineOnMainThread(this.SendToDDNA(final));
                        _unsentEvents.Length = 0;
                        _unsentEvents.Append("{\"eventList\":[");
                        _content = false;
                    }
                }
                // The first check runs right after start, later ones every 120 seconds.
                yield return new WaitForSeconds(120f);
            }
        }

        /// <summary>
        /// Sends event to DDNA.
        /// </summary>
        /// <returns>Enumerator.</returns>
        /// <param name="data">Batch of events as JSON.</param>
        IEnumerator SendToDDNA(string data)
        {
            var request = UnityWebRequest.Post(_ddnaURL, "POST");
            byte[] bodyRaw = Encoding.UTF8.GetBytes(data);
            request.chunkedTransfer = false;
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            // Suspends the coroutine until the request completes.
            yield return request.Send();

            // Only 204 counts as delivered; any other code logs the whole batch, and that batch is
            // not sent again.
            if (request.responseCode != 204)
            {
                _logger.WarnFormat("Unable to deliver event {0} - Response Code {1} - Error {2}", data, request.responseCode, request.error);
            }
            else
            {
                _logger.Info("Delivered events to DDNA");
            }
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Goes the online.
        /// </summary>
        public override void GoOnline()
        {
            // The guard keeps repeated GoOnline calls from starting a second send loop while one
            // is active.
            if (!_active)
            {
                _active = true;
                ThreadDispatcher.ExecuteCoroutineOnMainThread(this.Send());
            }
        }

        /// <summary>
        /// Goes the offline.
        /// </summary>
        public override void GoOffline()
        {
            _active = false;
        }

        public override System.Type GetIType()
        {
            return typeof(RestAnalyticsService);
        }

        public void SetSessionIdForUser(string sessionId, string cognitoId)
        {
            // Keyed by the same id that RecordEvent receives as userId; a later call replaces the
            // earlier session.
            _sessionIds[cognitoId] = sessionId;
        }
    }
}

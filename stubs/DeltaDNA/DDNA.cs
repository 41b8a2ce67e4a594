// Stand-in for the DeltaDNA Unity SDK's entry point (DeltaDNA.DDNA.Instance, Logger, the push-notification helpers): analytics that
// take the events and log them (Debug.Log, as JSON) instead of sending them to DeltaDNA's collect service. Push registration is
// not available on this machine: it reports a failure.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace DeltaDNA
{
    public static class Logger
    {
        public enum Level
        {
            DEBUG = 0,
            INFO = 1,
            WARNING = 2,
            ERROR = 3
        }
    }

    public class DDNA
    {
        private static readonly DDNA s_instance = new DDNA();

        private readonly List<Dictionary<string, object>> _unsent = new List<Dictionary<string, object>>();
        private Logger.Level _logLevel = Logger.Level.WARNING;
        private string _userId;
        private bool _started;

        private DDNA()
        {
            AndroidNotifications = new AndroidNotifications();
            IosNotifications = new IosNotifications();
        }

        public static DDNA Instance => s_instance;

        public string ClientVersion { get; set; }

        /// <summary>
        /// This stub never reads it, where the real SDK uses it to hash the events it uploads.
        /// </summary>
        public string HashSecret { get; set; }

        public string SessionID { get; private set; }

        public AndroidNotifications AndroidNotifications { get; }

        public IosNotifications IosNotifications { get; }

        public void SetLoggingLevel(Logger.Level level)
        {
            _logLevel = level;
        }

        /// <summary>
        /// envKey and engageURL are ignored in this stub, where the real SDK uses them to address
        /// its collect and engage requests.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            _userId = string.IsNullOrEmpty(userID) ? Guid.NewGuid().ToString() : userID;
            SessionID = Guid.NewGuid().ToString();
            _started = true;
            Log(Logger.Level.INFO, string.Format("started for {0} (user {1}, session {2})", collectURL, _userId, SessionID));
        }

        public void RecordEvent<T>(GameEvent<T> gameEvent) where T : GameEvent<T>
        {
            if (!_started)
            {
                Log(Logger.Level.WARNING, "event " + gameEvent.Name + " recorded before StartSDK");
            }
            Dictionary<string, object> record = gameEvent.AsDictionary();
            record["userID"] = _userId;
            record["sessionID"] = SessionID;
            record["eventTimestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
            _unsent.Add(record);
            Debug.Log("DDNA -- event " + JsonConvert.SerializeObject(record));
        }

        // There is no collect service here: the batch is logged as uploaded and dropped.
        public void Upload()
        {
            if (_unsent.Count > 0)
            {
                Log(Logger.Level.INFO, string.Format("upload of {0} events (not sent: no collect service here)", _unsent.Count));
                _unsent.Clear();
            }
        }

        internal void Log(Logger.Level level, string message)
        {
            if (level >= _logLevel)
            {
                Debug.Log("DDNA -- " + message);
            }
        }
    }

    public class AndroidNotifications
    {
        public event Action<string> OnDidRegisterForPushNotifications;

        public event Action<string> OnDidFailToRegisterForPushNotifications;

        public void RegisterForPushNotifications(bool secondary = false)
        {
            OnDidFailToRegisterForPushNotifications?.Invoke("Push notifications are not available on this machine");
        }
    }

    public class IosNotifications
    {
        public event Action<string> OnDidRegisterForPushNotifications;

        public event Action<string> OnDidReceivePushNotification;

        public event Action<string> OnDidFailToRegisterForPushNotifications;

        public void RegisterForPushNotifications()
        {
            OnDidFailToRegisterForPushNotifications?.Invoke("Push notifications are not available on this machine");
        }
    }
}

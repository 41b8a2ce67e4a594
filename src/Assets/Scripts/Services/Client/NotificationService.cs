/*
 * Holds the player's received notifications in a dictionary keyed by UniqueId. The dictionary is
 * loaded from the cache service at Initialize and written back on pause, quit and reset. Internal
 * notifications travel as a JSON-serialized NotificationDataTuple inside InternalNotificationData
 * messages on the INTERNAL_NOTIFICATIONS channel; a notification sent to oneself skips the
 * channel. Push notifications come from a provider that is polled every few seconds while online.
 * Local notifications are gathered from RegisterLocalNotifications subscribers when the app pauses
 * or quits, and are cleared on resume. The LinkService calls must come before Initialize, and
 * Initialize before GoOnline, since each reads what the earlier step set.
 */
using DraroZo.Avatar;
using DraroZo.Linking;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Shared.Core;
using DraroZo.Services.Utils;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Services.Client
{
    public class NotificationService : BaseService, INotificationService,
        IRequireService<PlayerDataService>,
        IRequireService<MessagingService>,
        IRequireService<CognitoIDService>,
        IRequireService<ICacheService>,
        IRequireAppStateUpdate,
        IRequireReset,
        IGameService
    {
        /// <summary>
        /// Seconds between passes of both the push polling loop and the history retry loop.
        /// </summary>
        private const float NOTIFICATION_CHECK_INTERVAL = 5.0f;

        private PlayerDataService _playerDataService;
        private MessagingService _messagingService;
        private CognitoIDService _cognito;
        private ICacheService _cacheService;

        /// <summary>
        /// Stays null until LoadCachedNotifications runs in Initialize, so OnResetData or any
        /// lookup made before Initialize would throw.
        /// </summary>
        private Dictionary<long, NotificationDataTuple> _receivedNotifications;

        /// <summary>
        /// Created in GoOnline and set back to null in GoOffline.
        /// </summary>
        private MessageChannel<InternalNotificationData> _internalNotificationChannel = null;

        private ILocalNotificationProvider _localNotifications = null;
        private IPushNotificationProvider _pushNotifications = null;

        /// <summary>
        /// Makes RegisterForNotifications attempt device registration at most once per Initialize.
        /// </summary>
        private bool _registeredForNotifications = false;
        /// <summary>
        /// Ends FetchNotificationHistoryRoutine once OnMessageHistoryReceived sets it.
        /// </summary>
        private bool _notificationHistoryReceived = false;

        public NotificationService() { }

        #region INotificationService Interface implementation

        public event NotificationEventHandler NotificationReceived;
        public event NotificationEventHandler NotificationRemoved;
        public event RegisterNotificationsHandler RegisterLocalNotifications;

        public override Type GetIType()
        {
            return typeof(INotificationService);
        }

        public override void GoOffline()
        {
            // The channel is only detached when the service was online. Setting OFFLINE afterwards
            // also ends both coroutines at their next loop check.
            if (_status == ServiceStatus.ONLINE)
            {
                _internalNotificationChannel.MessageReceived -= OnMessageReceived;
                _internalNotificationChannel = null;
            }

            ChangeStatus(ServiceStatus.OFFLINE);
        }

        public override void GoOnline()
        {
            if (_status == ServiceStatus.ONLINE)
            {
                return;
            }

            // Status is set before the polling routine starts, because that routine only keeps
            // looping while the service is ONLINE.
            ChangeStatus(ServiceStatus.ONLINE);

            if (_internalNotificationChannel == null)
            {
                // The channel is addressed by the player's own LanroraTag, so _playerDataService
                // must already be linked.
                _internalNotificationChannel = MessageChannel<InternalNotificationData>.GetChannel(ChannelIdentifier.INTERNAL_NOTIFICATIONS, _messagingService, _playerDataService, new string[] { _playerDataService.LanroraTag });
                _internalNotificationChannel.MessageHistoryReceived += OnMessageHistoryReceived;
                _internalNotificationChannel.MessageReceived += OnMessageReceived;
                _internalNotificationChannel.ChannelStatusChanged += OnChannelStatusChanged;
            }

            if (_pushNotifications == null)
            {
                Debug.LogError("NotificationService -- No access to Push Notifications");
            }
            else
            {
                // Without a push provider, which happens when Cognito was missing at Initialize,
                // there is no polling at all.
                ThreadDispatcher.ExecuteCoroutineOnMainThread(CheckForNotificationsRoutine());
            }
        }

        public override void Initialize()
        {
            // Runs first so that _receivedNotifications exists even when the cache service is
            // missing.
            LoadCachedNotifications();

            _localNotifications = new AndroidLocalNotificationProvider();

            // Clearing the flags lets a repeated Initialize register again and fetch history
            // again.
            _registeredForNotifications = false;
            _notificationHistoryReceived = false;

            if (_cognito == null)
            {
                Debug.LogError("NotificationService -- Fatal Error, unable to access Cognito");
            }
            else
            {
                _pushNotifications = new AmazonPushNotificationProvider(_cognito);
                _pushNotifications.PushNotificationReceived += OnPushNotificationReceived;
            }

        }

        /// <summary>
        /// These overloads only store dependencies. Initialize reads _cognito and _cacheService, so
        /// those links must be set before it runs.
        /// </summary>
        public void LinkService(PlayerDataService playerDataService)
        {
            _playerDataService = playerDataService;
        }

        public void LinkService(MessagingService messagingService)
        {
            _messagingService = messagingService;
        }

        public void LinkService(CognitoIDService cognito)
        {
            _cognito = cognito;
        }

        public void LinkService(ICacheService cacheService)
        {
            _cacheService = cacheService;
        }

        public void OnApplicationPaused(bool isPaused)
        {
            // Pausing schedules local notifications and then saves the dictionary. Resuming clears
            // whatever the local provider had scheduled.
            if (isPaused)
            {
                // Save the current state of Received Notifications
                ScheduleLocalNotifications();
                CacheNotifications();
            }
            else
            {
                // Clear out stored notifications
                if (_localNotifications != null)
                {
                    _localNotifications.ClearNotifications();
                }
            }
        }

        public void OnApplicationQuit()
        {
            // Save the current state of Received Notifications
            ScheduleLocalNotifications();
            CacheNotifications();
        }

        public void OnResetData()
        {
            // Values are copied first, because RemoveNotification changes the dictionary and
            // enumerating it directly would throw. Each removal raises NotificationRemoved, and
            // the now empty set is then cached.
            List<NotificationDataTuple> currentNotifications = new List<NotificationDataTuple>(_receivedNotifications.Values);

            foreach(NotificationDataTuple notification in currentNotifications)
            {
                RemoveNotification(notification.UniqueId);
            }

            CacheNotifications();
        }

        public void RegisterForNotifications()
        {
            if (_registeredForNotifications)
            {
                return;
            }
            // The flag is set before the provider check, so a failed attempt is never retried.
            _registeredForNotifications = true;

            Debug.Log("Registering for notifications");

            if (_pushNotifications != null)
            {
                _pushNotifications.RegisterDevice();
            }
            else
            {
                Debug.LogError("NotificationService -- Unable to Register Device for Push Notifications, no access to Push Notification Provider");
            }
        }

        public void SendInternalNotification(string targetLanroraTag, NotificationContentIdentifier contentId, string content = null)
        {
            // Sends made while not ONLINE are dropped with only a log entry.
            if (_status != ServiceStatus.ONLINE)
            {
                Debug.LogError("NotificationService -- Tried to send a notification when Service is not online");
                return;
            }

            // Create the Notification Data
            NotificationDataTuple notification = new NotificationDataTuple(_playerDataService.LanroraTag, DateTime.UtcNow, NotificationCategory.INTERNAL, contentId, content);

            // Convert the Notification Data into a serialized notification package
            InternalNotificationData notificationMessage = new InternalNotificationData();
            notificationMessage.SerializedNotification = JsonConvert.SerializeObject(notification);


            // For a self-send, Dictionary.Add throws if the UniqueId is already present, unlike
            // the indexer assignment used for received messages.
            if (targetLanroraTag == _playerDataService.LanroraTag)
            {
                // We are sending the notification to ourselves, so short circuit the messaging system and just trigger the event
                _receivedNotifications.Add(notification.UniqueId, notification);
                if(NotificationReceived != null)
                {
                    NotificationReceived.Invoke(notification);
                }
            }
            else
            {
                // Send the Message INTERNAL CHANNEL
                MessageChannel<InternalNotificationData> channel = MessageChannel<InternalNotificationData>.GetChannel(ChannelIdentifier.INTERNAL_NOTIFICATIONS, _messagingService, _playerDataService, new String[] { targetLanroraTag});
                channel.SendMessage(notificationMessage);
            }
        }

        /// <summary>
        /// Linear scan that returns a new list, so callers may change it freely. The list is empty
        /// when nothing matches.
        /// </summary>
        public List<NotificationDataTuple> GetReceivedNotifications(NotificationCategory categoryId)
        {
            List<NotificationDataTuple> results = new List<NotificationDataTuple>();
            foreach(NotificationDataTuple notification in _receivedNotifications.Values)
            {
                if(notification.Category == categoryId)
                {
                    results.Add(notification);
                }
            }

            return results;
        }

        public void RemoveNotification(long uniqueId)
        {
            // Unknown ids are ignored and raise no event.
            if (_receivedNotifications.ContainsKey(uniqueId))
            {
                NotificationDataTuple removedNotification = _receivedNotifications[uniqueId];
                _receivedNotifications.Remove(uniqueId);

                if (NotificationRemoved != null)
                {
                    NotificationRemoved.Invoke(removedNotification);
                }
            }
        }

        public void RemoveNotifications(NotificationCategory category, NotificationContentIdentifier contentId)
        {
            // Iterates a filtered copy, so removing entries inside the loop is allowed.
            List<NotificationDataTuple> notifications = GetReceivedNotifications(category);
            foreach(NotificationDataTuple notification in notifications)
            {
                if(notification.ContentId == contentId)
                {
                    RemoveNotification(notification.UniqueId);
                }
            }
        }

        #endregion

        private void OnChannelStatusChanged(string channelName, bool isInitialized, bool hasChannelConnection, bool hasPresence)
        {
            // Each status change that reports all three flags true starts a new history fetch.
            // Resetting the flag keeps that fetch retrying until history arrives.
            if (isInitialized && hasChannelConnection && hasPresence)
            {
                // Get Notification History
                _notificationHistoryReceived = false;
                ThreadDispatcher.ExecuteCoroutineOnMainThread(FetchNotificationHistoryRoutine());
            }
        }

        private void OnMessageReceived(InternalNotificationData notificationMessage)
        {
            // Messages already deleted or already read are skipped, so history replays do not
            // re-raise them.
            if (notificationMessage.Deleted || !notificationMessage.Unread)
            {
                return;
            }

            // Mark the message as deleted, so that it is marked as READ
            _internalNotificationChannel.DeleteMessage(notificationMessage, true);

            // Ignore this message if it came from oneself
            if (notificationMessage.PlayerProfile.Equals(_playerDataService.Profile))
            {
                return;
            }

            try
            {
                // A failed deserialization is only logged, and the message has already been
                // deleted above. The indexer overwrites a repeated UniqueId instead of throwing.
                NotificationDataTuple notification = JsonConvert.DeserializeObject<NotificationDataTuple>(notificationMessage.SerializedNotification);
                _receivedNotifications[notification.UniqueId] = notification;

                if (NotificationReceived != null)
                {
                    NotificationReceived.Invoke(notification);
                }
            }
            catch(Exception e)
            {
                Debug.LogError(String.Format("NotificationService -- Error in receiving an internal notification, exception: {0}", e.Message));
            }
        }

        private void OnMessageHistoryReceived(List<InternalNotificationData> notificationHistory)
        {
            // The flag is set even for an empty or null history, so the fetch loop stops.
            _notificationHistoryReceived = true;
            if(notificationHistory == null || notificationHistory.Count == 0)
            {
                return;
            }

            foreach(InternalNotificationData messageData in notificationHistory)
            {
                OnMessageReceived(messageData);
            }
        }

        private void OnPushNotificationReceived(RemoteNotificationTuple remoteNotification)
        {
            // Push notifications get sender "APNP", category PUSH and the JSON of the remote tuple
            // as content. They are raised but never stored in _receivedNotifications, so they are
            // neither cached nor returned by GetReceivedNotifications.
            NotificationDataTuple notification = new NotificationDataTuple("APNP", DateTime.UtcNow, NotificationCategory.PUSH, NotificationContentIdentifier.UNKNOWN, JsonConvert.SerializeObject(remoteNotification));
            if (NotificationReceived != null)
            {
                NotificationReceived.Invoke(notification);
            }
        }

        private void LoadCachedNotifications()
        {
            _receivedNotifications = new Dictionary<long, NotificationDataTuple>();

            if (_cacheService == null)
            {
                Debug.LogError("NotificationService -- Unable to access Cache Service");
                return;
            }

            // Uses the same "Notifications" key as CacheNotifications. Duplicate UniqueIds in the
            // cached list would make Add throw.
            List<NotificationDataTuple> cachedNotifications = _cacheService.ReadFromCache<List<NotificationDataTuple>>("Notifications");
            if(cachedNotifications != null)
            {
                foreach(NotificationDataTuple notification in cachedNotifications)
                {
                    _receivedNotifications.Add(notification.UniqueId, notification);
                }
            }
        }

        private void CacheNotifications()
        {
            if (_cacheService == null)
            {
                Debug.LogError("NotificationService -- Unable to access Cache Service");
                return;
            }
            // Writes a snapshot list of the current values.
            _cacheService.WriteToCache("Notifications", new List<NotificationDataTuple>(_receivedNotifications.Values));
        }

        private void ScheduleLocalNotifications()
        {
            // Nothing is scheduled unless a provider exists and at least one subscriber is
            // attached.
            if(_localNotifications == null || RegisterLocalNotifications == null)
            {
                return;
            }

            List<LocalNotificationTuple> notifications = new List<LocalNotificationTuple>();
            // Every subscriber gets the same list by reference and can add its entries. The
            // collected list then goes to the provider in one call.
            RegisterLocalNotifications.Invoke(ref notifications);
            _localNotifications.ScheduleNotifications(notifications);
        }

        private IEnumerator CheckForNotificationsRoutine()
        {
            // One WaitForSeconds instance is reused for every pass.
            WaitForSeconds interval = new WaitForSeconds(NOTIFICATION_CHECK_INTERVAL);
            while (_status == ServiceStatus.ONLINE)
            {
                _pushNotifications.CheckForNotifications();
                yield return interval;
            }
        }

        private IEnumerator FetchNotificationHistoryRoutine()
        {
            WaitForSeconds wfs = new WaitForSeconds(NOTIFICATION_CHECK_INTERVAL);
            // Calls ProcessHistoryAndHereNow again every 5 seconds until the history handler sets
            // the flag or the service leaves ONLINE.
            while (!_notificationHistoryReceived && _status == ServiceStatus.ONLINE)
            {
                _internalNotificationChannel.ProcessHistoryAndHereNow();
                yield return wfs;
            }
        }
    }
}

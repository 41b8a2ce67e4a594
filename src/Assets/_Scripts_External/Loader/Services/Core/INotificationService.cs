/*
 * Defines the notification service contract and its handoff types. RegisterLocalNotifications
 * handlers receive the list by reference, so each can add entries or swap in a different list.
 * NotificationReceived and NotificationRemoved carry single notifications. Queries and bulk
 * removal filter by NotificationCategory, and bulk removal also filters by content identifier.
 */
using System.Collections.Generic;

namespace DraroZo.Services
{
    //--- Events ---
    public delegate void RegisterNotificationsHandler(ref List<LocalNotificationTuple> notificationList);
    public delegate void NotificationEventHandler(NotificationDataTuple notification);

    /// <summary>
    /// Handoff structure for local notifications.
    /// </summary>
    public struct LocalNotificationTuple
    {
        public string NotificationMessage;
        /// <summary>
        /// Delay in seconds until this local notification fires.
        /// </summary>
        public int SecondsToFiring;
        public bool IgnoreInterval;
    }
    
    /// <summary>
    /// Identifies the notification category/type.
    /// </summary>
    public enum NotificationCategory
    {
        INTERNAL = 0,
        LOCAL = 1,
        PUSH = 2
    }

    public enum NotificationContentIdentifier
    {
        /// <summary>
        /// Fallback value and the only negative member.
        /// </summary>
        UNKNOWN = -1,
        WHISPER_RECEIVED = 0,
        FRIEND_REQUEST_RECEIVED = 1,
        FRIEND_REQUEST_ACCEPTED = 2,

        ACTIVITY_FEED_ITEM_ADDED = 10,

        BUILDING_UNLOCKED = 20
    }
    

    public interface INotificationService : IGameService
    {
        //--- Events ---
        event RegisterNotificationsHandler RegisterLocalNotifications;
        event NotificationEventHandler NotificationReceived;
        event NotificationEventHandler NotificationRemoved;

        //--- CONTROL ---
        void RegisterForNotifications();
        /// <summary>
        /// Omitting content passes null.
        /// </summary>
        void SendInternalNotification(string targetLanroraTag, NotificationContentIdentifier contentId, string content = null);

        //--- Query ---
        List<NotificationDataTuple> GetReceivedNotifications(NotificationCategory categoryId);

        //--- DESTROY ---
        void RemoveNotification(long uniqueId);
        void RemoveNotifications(NotificationCategory category, NotificationContentIdentifier contentId);
    }
}

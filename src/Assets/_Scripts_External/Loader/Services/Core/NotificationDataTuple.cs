using System;
using System.Threading;

namespace DraroZo.Services
{
    /// <summary>
    /// A received or sent notification. It travels as JSON (inside InternalNotificationData) and is cached
    /// between sessions, keyed by its UniqueId.
    /// </summary>
    public class NotificationDataTuple
    {
        private static long _lastUniqueId;

        public long UniqueId;
        public string SenderId;
        public DateTime Timestamp;
        public NotificationCategory Category;
        public NotificationContentIdentifier ContentId;
        public string Content;

        public NotificationDataTuple(string senderId, DateTime timestamp, NotificationCategory category, NotificationContentIdentifier contentId, string content)
        {
            UniqueId = CreateUniqueId(timestamp);
            SenderId = senderId;
            Timestamp = timestamp;
            Category = category;
            ContentId = contentId;
            Content = content;
        }

        /// <summary>
        /// The timestamp's ticks, raised past the last id handed out so that two notifications made in the same tick differ.
        /// </summary>
        private static long CreateUniqueId(DateTime timestamp)
        {
            long lastId;
            long newId;
            do
            {
                lastId = Interlocked.Read(ref _lastUniqueId);
                newId = Math.Max(timestamp.Ticks, lastId + 1);
            }
            while (Interlocked.CompareExchange(ref _lastUniqueId, newId, lastId) != lastId);

            return newId;
        }
    }
}

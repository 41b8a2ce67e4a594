/*
 * Provides the Unity client's local-notification provider, exposing clear and schedule operations
 * over lists of LocalNotificationTuple together with fixed timing limits and the text of a
 * come-back reminder.
 */
using System.Collections.Generic;

using UnityEngine;

namespace DraroZo.Services.Client.Internal
{
    public class UnityLocalNotificationProvider : ILocalNotificationProvider
    {
        private const int MIN_NOTIFICATION_THRESHOLD_SECONDS = 60;
        private const int MIN_NOTIFICATION_INTERVAL_HOURS = 1;

        /// <summary>
        /// The come-back reminder's delay is counted in hours, so 24 means one day later.
        /// </summary>
        private const int COME_BACK_MESSAGE_FIRE_TIME_HOURS = 24;
        private const string COME_BACK_MESSAGE_CONTENT = "Your town needs you!";

        public UnityLocalNotificationProvider()
        {
        }

        public void ClearNotifications()
        {
        }

        public void ScheduleNotifications(List<LocalNotificationTuple> notifications)
        {
        }


    }
}

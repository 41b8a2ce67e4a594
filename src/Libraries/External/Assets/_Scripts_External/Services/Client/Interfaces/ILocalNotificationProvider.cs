/*
 * Notification provider that also schedules a batch of local notifications.
 */
using System.Collections.Generic;

namespace DraroZo.Services.Client.Internal
{
    public interface ILocalNotificationProvider : INotificationProvider
    {
        void ScheduleNotifications(List<LocalNotificationTuple> notifications);
    }
}

/*
 * Notification provider that registers the device, checks for notifications and raises received
 * push notifications.
 */
namespace DraroZo.Services.Client.Internal
{
    public interface IPushNotificationProvider : INotificationProvider
    {
        event PushNotificationEventHandler PushNotificationReceived;
        
        void RegisterDevice();
        void CheckForNotifications();

    }   
}

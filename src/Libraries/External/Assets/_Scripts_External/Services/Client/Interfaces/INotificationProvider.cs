/*
 * Base notification provider contract whose single member clears notifications.
 */
namespace DraroZo.Services.Client.Internal
{
    public interface INotificationProvider
    {
        void ClearNotifications();
    }
}

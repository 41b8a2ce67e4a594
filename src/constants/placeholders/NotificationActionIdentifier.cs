/*
 * Notification action codes with explicit values: the whisper is 1, and the item and gift actions
 * are 10 to 13.
 */
namespace DraroZo.Avatar
{
    public enum NotificationActionIdentifier : int
    {
        WHISPER_RECEIVED = 1, // 00000000001 = 1

        ITEM_RECEIVED = 10,
        ITEM_PICKED_UP = 11,
        GIFT_RECEIVED = 12,
        GIFT_PICKED_UP = 13,
    }
}

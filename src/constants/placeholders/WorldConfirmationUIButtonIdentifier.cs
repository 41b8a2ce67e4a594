/*
 * Buttons of the world confirmation UI; CANCEL is zero and the default.
 */
namespace DraroZo.Avatar
{
    public enum WorldConfirmationUIButtonIdentifier
    {
        CANCEL,
        CONFIRM,
        ROTATE,
        GIFT,
        UNDO
    }
}

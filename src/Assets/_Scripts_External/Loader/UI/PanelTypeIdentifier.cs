/*
 * Panel layout kinds stored as int: half screen, overlay, full screen.
 */
namespace DraroZo.Avatar.UI
{
    public enum PanelTypeIdentifier : int
    {
        HALF_SCREEN = 0,
        OVERLAY = 1,
        FULL_SCREEN = 2
    }
}

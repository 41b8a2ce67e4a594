/*
 * Build types as single-bit flags, so one value can combine several, e.g. DEV | STAGE = 6.
 */
namespace DraroZo {
    [System.Flags]
    public enum BuildTypeIdentifier {
        BRANCH = 1 << 0,
        DEV = 1 << 1,
        STAGE = 1 << 2,
        LIVE = 1 << 3,
        GAMEMASTER = 1 << 4
    }
}

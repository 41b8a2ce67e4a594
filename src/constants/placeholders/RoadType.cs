/*
 * Road surface types, with NONE at zero as the default value.
 */
namespace DraroZo.Avatar
{
    public enum RoadType : int
    {
        NONE,
        SAND,
        STONE,
        LIGHTROAD,
        ICESTONES,
        STONEBLOCKS,
        DIRTROAD,
    }
}

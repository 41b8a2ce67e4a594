/*
 * Road neighbour combinations whose values work as bits, with north 1, east 2, south 4 and west 8;
 * for example, NORTH_SOUTH is 5 and all four give 15.
 */
namespace DraroZo.Avatar
{
    public enum RoadConnection : int
    {
        NONE,
        NORTH,
        EAST,
        NORTH_EAST,
        SOUTH,
        NORTH_SOUTH,
        SOUTH_EAST,
        NORTH_SOUTH_EAST,
        WEST,
        NORTH_WEST,
        WEST_EAST,
        NORTH_WEST_EAST,
        SOUTH_WEST,
        NORTH_SOUTH_WEST,
        SOUTH_WEST_EAST,
        NORTH_SOUTH_WEST_EAST  
    }
}

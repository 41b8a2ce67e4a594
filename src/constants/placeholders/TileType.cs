namespace DraroZo.Avatar
{
    public enum TileType : int
    {
        INVALID = -1,

        // the first tile types have 5 values, a normal tile, two prime 
        // variants and two plain ones. prime and plain tiles are supposed
        // to be painted regularily. they are every 5th tile in the palette
        GRASS_YELLOW_TILE = 0,
        GRASS_PLAIN_TILE = 1,
        GRASS_RED_TILE = 2,
        WATER = 3,
        // special case! there are 3 variants of the road tile
        ROAD_TILE = 4,

        // the next are 4 tiles that are only 1 tile wide,
        // therefore do not follow the 5-number-rule.
        // they are not supposed to be painted 1-on-1 but rather 
        // in a certain sequence, and the point is that they
        // can break (at least on of them) from the sequence
        STONE_SLAB_TILE = 5,
        SMALL_STONES = 6,
        WOOD_FANCY_TILE = 7,
        METAL_TILE = 8,

        // new tiles from 2020.3  

        GRASS_BLUE_TILE = 9,
        CHESSBOARD_TILE = 10,
        WOOD_TILE = 11,
        STONE_FANCY_TILE = 12,
        TILE_14 = 13,
        STONE_CARVED_TILE = 14,
        STONE_FLOOR_PLAIN_TILE = 15,

        // new tiles from 2021.1

        GRASS_TILE_1 = 16,
        GRASS_TILE_2 = 17,
        GRASS_TILE_3 = 18,
        GRASS_TILE_4 = 19,
        DARK_GRASS_TILE_1 = 20,
        DARK_GRASS_TILE_2 = 21,
        DARK_GRASS_TILE_3 = 22,
        DARK_GRASS_TILE_4 = 23,

        POLLUTED_TILE_1 = 24,
        POLLUTED_TILE_2 = 25,
        POLLUTED_TILE_3 = 26,
        POLLUTED_TILE_4 = 27,
        POLLUTED_TILE_5 = 28,
        POLLUTED_TILE_6 = 29,
        POLLUTED_TILE_7 = 30,
        POLLUTED_TILE_8 = 31,
        POLLUTED_TILE_9 = 32,

        WOOD_FANCY_LIGHT_TILE = 33,
        WOOD_LIGHT_TILE = 34,
        SNOW_TILE = 35,
        GRASS_SNOW_TILE = 36,

        // Black Currant
        BC_BLUE_TILE = 37, 
        BC_RIMGLOW_TILE = 38,



        // everything with bridge will not have any variants
        // so tiles with bridge on them don't have to be multiplied
        // by 5.

        BRIDGE_TILE = 256
    }
}

/*
 * Flat copy of one tile's coordinates, type and road settings, built empty, from a TileData or
 * from a TileGenerator. Initialized tells whether any data has been set: it stays false for the
 * empty constructor or a null source, and setting X or Y makes it true.
 */
namespace DraroZo.Avatar
{
    public class TileItemTuple
    {
        private int _x;
        private int _y;
        public bool Initialized;
        public TileType TileType;
        public int RoadConnection;
        public int RoadType;

        public TileItemTuple()
        {
            Initialized = false;
        }

        public TileItemTuple(TileData tileData)
        {
            if (tileData == null)
            {
                Initialized = false;
                return;
            }
            // Going through the X and Y setters already sets Initialized, so the explicit
            // assignment at the end only confirms it.
            X = tileData.XCoordinate;
            Y = tileData.YCoordinate;
            TileType = tileData.TileType;
            // Road settings are stored as the int values of their enums.
            RoadConnection = (int) tileData.RoadConnection;
            RoadType = (int) tileData.RoadType;
            Initialized = true;
        }

        public TileItemTuple(TileGenerator tileGenerator)
        {
            if (tileGenerator == null)
            {
                Initialized = false;
                return;
            }

            X = tileGenerator.Data.XCoordinate;
            Y = tileGenerator.Data.YCoordinate;
            TileType = tileGenerator.TileType;
            RoadConnection = (int) tileGenerator.RoadConnection;
            RoadType = (int) tileGenerator.RoadType;
            Initialized = true;
        }

        public int X
        {
            get { return _x; }
            set
            {
                _x = value;
                Initialized = true;
            }
        }

        public int Y
        {
            get { return _y; }
            set
            {
                _y = value;
                Initialized = true;
            }
        }
    }
}

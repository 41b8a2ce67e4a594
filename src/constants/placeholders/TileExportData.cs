/*
 * Serializable record of one tile: name, position, rotation and scale as serializable vectors,
 * plus skirt height, tile and road types, road connection and three state flags.
 */
using System;

namespace DraroZo.Avatar
{
    [Serializable]
    public struct TileExportData
    {
        public string TileName;
        public SerializableVector3 Position;
        public SerializableVector3 Rotation;
        public SerializableVector3 Scale;
        public float SkirtHeight;
        public TileType TileType;
        public RoadType RoadType;
        public RoadConnection RoadConnection;
        public bool TileLocked;
        public bool TileOccupied;
        public bool TileObstructed;
    }
}

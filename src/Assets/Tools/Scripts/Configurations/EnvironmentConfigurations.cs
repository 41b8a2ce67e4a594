/*
 * Serializable configuration records that link a source item either to a painted road type or to a
 * set of painted tile types.
 */
using System;
using DraroZo.ItemManagement;

namespace DraroZo.Avatar
{
    [Serializable]
    public class PaintedRoadTuple
    {
        public ItemIdentifier SourceItem;
        public RoadType RoadType;
        /// <summary>
        /// Field initializer, so every new PaintedRoadTuple starts with this prefab path.
        /// </summary>
        public string BridgePrefabPath = "NetworkedPrefabs/Decorations/Item_WoodBridge";
    }

    [Serializable]
    public class PaintedTileTuple
    {
        public ItemIdentifier SourceItem;
        public TileType[] TileTypes;
        public TileType CoveredTileType;

        /// <summary>
        /// All three blocking flags start false, so a painted tile blocks nothing unless configured
        /// otherwise.
        /// </summary>
        public PaintedTileTuple()
        {
            BlocksRoads = false;
            BlocksConstruction = false;
            BlocksMovement = false;
        }

        #region ItemTuple Data

        public bool BlocksRoads;
        public bool BlocksConstruction;
        public bool BlocksMovement;

        #endregion

    }
}

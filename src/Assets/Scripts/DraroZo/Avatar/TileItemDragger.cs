/*
 * Tracks which map tile lies under this object's position and raises PositionUpdated when that
 * tile changes.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Serialization = UnityEngine.Serialization;

namespace DraroZo.Avatar
{
    public class TileItemDragger : AvatarMonoBehaviour
    {
        #region *** Public ***

        public delegate void TileDraggerPositionUpdatedEventHandler(TileGenerator oldTile, TileGenerator newTile);
        public event TileDraggerPositionUpdatedEventHandler PositionUpdated;

        /// <summary>
        /// Converts the position to tile coordinates and then to that tile's generator. It does
        /// nothing without a controller or when the position is off the map. The event passes the
        /// previous tile (null on the first call) and the new one; with sendEvent false the tracked
        /// tile changes silently.
        /// </summary>
        public void UpdateDragPosition(bool sendEvent = true)
        {
            if (_tileMapController == null)
            {
                return;
            }
            TileData currentTileData = _tileMapController.GetTileAt(this.transform.position);
            if (currentTileData == null)
            {
                return;
            }
            TileGenerator newTile = _tileMapController.GetTileGeneratorAt(currentTileData.XCoordinate, currentTileData.YCoordinate);
            if (_currentTile != newTile)
            {
                if (sendEvent && PositionUpdated != null)
                {
                    PositionUpdated.Invoke(_currentTile, newTile);
                }
                _currentTile = newTile;
            }
        }
        #endregion

        #region *** Hidden ***
        private TileGenerator _currentTile;
        #endregion
    }
}

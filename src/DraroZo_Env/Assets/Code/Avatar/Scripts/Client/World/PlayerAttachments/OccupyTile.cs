/*
 * Lists the tile coordinates an object covers: its own position first, then each non-null extra
 * transform, each converted through the given tile map controller. Duplicate tiles are not
 * removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Tells tilemap controller which tiles to mark as occupied when a placeholder or GameObject is created
    /// </summary>
    public class OccupyTile : MonoBehaviour
    {
        [SerializeField] private Transform[] _additionalPositionsToOccupy = null;

        /// <summary>
        /// The controller is used unconditionally for the first entry, so it must not be null.
        /// </summary>
        public List<SerializableVector2i> GetOccupiedPositions(TileMapController tileMapController)
        {
            List<SerializableVector2i> occupiedPositions = new List<SerializableVector2i>();

            occupiedPositions.Add(tileMapController.ConvertWorldPosToTileCoordinates(this.transform.position));

            if(_additionalPositionsToOccupy != null && _additionalPositionsToOccupy.Length > 0)
            {
                foreach(Transform position in _additionalPositionsToOccupy)
                {
                    // Empty inspector slots are skipped rather than added.
                    if(position == null) { continue; }
                    occupiedPositions.Add(tileMapController.ConvertWorldPosToTileCoordinates(position.position));
                }
            }

            return occupiedPositions;
        }
    }
}

/*
 * Turns a building placeholder into BuildingStateData for the unique id it is given. It maps its
 * world position to a tile and asks the TileMapController for the footprint tiles at that tile,
 * using the placeholder's size and rotation. If the footprint can't be found, it logs an error and
 * returns null. Otherwise it builds the state, sets the serialized initial state, then applies
 * each configured state info pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Bridges the gap between preview GameObjects and loacal instances of BuildingManager
    /// </summary>
    public class BuildingPlaceholder : BasePlaceholder
    {
        [Serializable]
        private class StateInfoData
        {
            public StateInfoIdentifier Id = StateInfoIdentifier.NONE;
            public long Value = 0;
        }

        [SerializeField] private int _buildingId = 0;
        [SerializeField] private int _areaId = -1;
        [SerializeField] private BuildingStateIdentifier _initialState = BuildingStateIdentifier.IDLE;
        [SerializeField] private StateInfoData[] _stateInfo = new StateInfoData[] { };

        public override PlaceholderTypeIdentifier Type { get { return PlaceholderTypeIdentifier.BUILDING; } }

        public override BaseStateData GenerateStateData(long uniqueId, TileMapController tileMapController)
        {
            SerializableVector2i constructionPos = tileMapController.ConvertWorldPosToTileCoordinates(this.transform.position);
            List<SerializableVector2i> occupiedTiles = tileMapController.GetConstructionGridAt(constructionPos, (int)_size.x, (int)_size.y, (int)_desiredRotation);
            // Size is cut to whole tiles, and the grid must cover the full area: a 2 by 3
            // placeholder needs at least 6 tiles, else the caller gets null.
            if (occupiedTiles == null || occupiedTiles.Count < (int)(_size.x * _size.y))
            {
                Debug.LogError("BuildingPlaceholder -- Unable to Determine Occupied Tiles", this.gameObject);
                return null;
            }

            BuildingStateData stateData = new BuildingStateData(_buildingId, _areaId, uniqueId, occupiedTiles, constructionPos, _desiredRotation);

            stateData.SetBuildingState(_initialState, true, true);

            // Entries are applied in array order, after the initial state has been set.
            foreach (StateInfoData data in _stateInfo)
            {
                stateData.UpdateStateInfo(data.Id, data.Value);
            }

            return stateData;
        }
    }
}

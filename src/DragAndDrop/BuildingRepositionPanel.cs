using DraroZo.Avatar.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Panel for repositioning a building object.
    /// Responsible for fetching and setting the dragged item object to be re-positioned.
    /// Also takes care of the tile-map clean-up of the item, to ensure proper awareness of the freed up tiles.
    /// Also handles the re-positioning of the ghost structure on screen and tile-click handling.
    /// </summary>
    public class BuildingRepositionPanel : BaseObjectRepositionPanel
    {
        #region Fields
        [SerializeField]
        private Material _ghostMaterial = null;

        private BaseBuilding _draggedBuilding = null;
        private GameObject _ghostBuildingObject = null;
        private List<TileData> _initialBuildingGrid;
        #endregion

        #region Abstract + Virtual + Override Methods
        /// <summary>
        /// ANivasive override -- Setup this panel for the provided dragged building, and turn on the lock on the affected tiles.
        /// </summary>
        public override void SetupObject(IDragAndDroppable draggedObject)
        {
            GameObjectUtils.SetGameObjectActive(_draggedBuilding, true);
            _draggedBuilding = draggedObject as BaseBuilding;

            if (_draggedBuilding == null || _draggedBuilding.ConfigData == null || _draggedBuilding.StateData == null
                || _draggedBuilding.ConfigData.GetLevel((int)_draggedBuilding.StateData.Level) == null)
            {
                Debug.Log("Attempting to reposition a building whose data is invalid.");

                if (_panelManager != null)
                    _panelManager.ShowPreviousPanel();
                return;
            }

            GameObjectUtils.SetGameObjectActive(_draggedBuilding, false);

            if (_buildingUIManager != null)
            {
                _buildingUIManager.CloseCurrentUI(null, true);
                _buildingUIManager.CloseCurrentPopup();
            }

            SpawnGhostBuilding();
            _ghostRotation = (int)_draggedBuilding.StateData.Rotation;
            UpdateGhostRotation();

            _dragAndDropIndicator.Setup(_draggedBuilding.ConfigData.IconPath);

            _ghostTileSize = new Vector2(_draggedBuilding.ConfigData.BuildingSize.x, _draggedBuilding.ConfigData.BuildingSize.y);
            _ghostObject.SetSize(Mathf.RoundToInt(_ghostTileSize.x), Mathf.RoundToInt(_ghostTileSize.y));
            var currentTile = _tileMapController.GetTileAt(_draggedBuilding.transform.position);
            _initialBuildingGrid = _tileMapController.GetConstructionGridAt(currentTile, Mathf.RoundToInt(_ghostTileSize.x), Mathf.RoundToInt(_ghostTileSize.y), _ghostRotation);

            //base.SetupObject should be at the end, so that it can enable/disable certain UI based on the state set.
            base.SetupObject(draggedObject);
        }

        /// <summary>
        /// ANivasive override -- Allow placement, if the center point tile is a valid construction tile. (Also consider the original construction site)
        /// </summary>
        protected override bool CheckTileValidity(TileData tileData)
        {
            return (!tileData.TileOccupied || _initialBuildingGrid.Contains(tileData)) && !tileData.TilePolluted && !tileData.TileObstructed;
        }

        /// <summary>
        /// ANivasive override -- Show dragged item building object when not in a valid dragging/ghost state, hide it when repositioning.
        /// </summary>
        protected override void HandleGhostStateChange(DragAndDropGhostStateIdentifier oldState, DragAndDropGhostStateIdentifier newState)
        {
            GameObjectUtils.SetGameObjectActive(_draggedBuilding, newState == DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
        }

        /// <summary>
        /// ANivasive override -- Re-position the draggable item to the last dragged configuration.
        /// </summary>
        protected override void RepositionObject()
        {
            if (_draggedBuilding != null)
            {
                _draggedBuilding.transform.position = _ghostTilePosition;
                _draggedBuilding.transform.rotation = _ghostObject.transform.rotation;
                _levelInstanceService.UpdateBuilding(_draggedBuilding.StateData.UniqueId, _ghostPlacementGrid, (CardinalRotationIdentifier)_ghostRotation);
            }
        }

        /// <summary>
        /// ANivasive override -- Unlock any locked tile data, and re-enable the dragged building object.
        /// </summary>
        public override void Close()
        {
            base.Close();

            GameObjectUtils.SetGameObjectActive(_draggedBuilding, true);
        }

        #endregion

        #region Private Methods
        private void SpawnGhostBuilding()
        {
            if (_ghostObject == null)
                return;

            if (_ghostBuildingObject != null)
                Destroy(_ghostBuildingObject);

            GameObject prefab = GameObjectUtils.GetCachedResource<GameObject>(_draggedBuilding.ConfigData.GetLevel((int)_draggedBuilding.StateData.Level).PrefabPath);

            GameObject ghost = Instantiate(prefab, _ghostObject.transform.position, _ghostObject.transform.rotation);

            if (ghost == null)
                return;

            BaseBuilding buildingRef = ghost.GetComponent<BaseBuilding>();
            if (buildingRef == null)
            {
                Destroy(ghost);
                return;
            }

            _ghostBuildingObject = buildingRef.BuildingObject;
            if (_ghostBuildingObject == null)
            {
                Destroy(ghost);
                return;
            }

            GameObjectUtils.SetGameObjectActive(_ghostBuildingObject, true);
            GameObjectUtils.SetParent(_ghostBuildingObject, null);
            Destroy(ghost);

            TintHandler tintHandler = _ghostBuildingObject.GetComponent<TintHandler>();
            if (tintHandler == null)
            {
                tintHandler = _ghostBuildingObject.AddComponent<TintHandler>();
            }
            _ghostItemTintHandler = tintHandler;

            if (_ghostMaterial != null)
            {
                _ghostItemTintHandler.SetRenderers(_ghostBuildingObject.GetComponentsInChildren<Renderer>());
                _ghostItemTintHandler.SetMaterial(_ghostMaterial);
            }

            Collider[] colliders = _ghostBuildingObject.GetComponentsInChildren<Collider>();
            foreach (var c in colliders)
            {
                c.enabled = false;
            }

            UnityEngine.AI.NavMeshObstacle[] obstacles = _ghostBuildingObject.GetComponentsInChildren<UnityEngine.AI.NavMeshObstacle>();
            foreach (var nmoc in obstacles)
            {
                nmoc.enabled = false;
            }

            GameObjectUtils.SetParent(_ghostBuildingObject.transform, _ghostObject.transform);
            _ghostObject.GhostVisuals = _ghostBuildingObject.transform;
        }
        #endregion
    }
}

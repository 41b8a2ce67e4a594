/*
 * Lets the player drag a selected tile or road item across the map, previewing each change on tile
 * generators, counting the items it would use, and then either committing or reverting the whole
 * stroke. SetupPainting hooks the dragger's PositionUpdated event, and each update walks a grid
 * path and hands every position to PaintSelectedTileAt or PaintSelectedRoadAt. Those methods
 * record each position's committed state in _originalTiles and append the preview to _tilePath.
 * ApplyPainting refunds replaced items, sends the changed TileData to the level instance service
 * and removes the used items, then yields until TilesUpdated and InventoryChanged clear its sync
 * flags. CancelPainting instead writes the recorded originals back to the generators, and both
 * paths finish in EndPainting, which clears all per-stroke state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DraroZo.Services.Client;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Painting state is kept per instance, but the three notification events are static and so
    /// shared by every instance.
    /// </summary>
    public class TilePaintingController : AvatarMonoBehaviour
    {
        public delegate void TilePaintingEvent();
        /// <summary>
        /// Raised by SetupPainting only when the item is found in the tile or road lookup.
        /// </summary>
        public static TilePaintingEvent TilePaintingBegun;
        /// <summary>
        /// Raised from EndPainting, so it fires after both a cancel and a confirmed apply.
        /// </summary>
        public static TilePaintingEvent TilePaintingEnded;
        /// <summary>
        /// Raised by ApplyPainting only after both sync flags have cleared, and just before
        /// EndPainting.
        /// </summary>
        public static TilePaintingEvent TilePaintingConfirmed;

        /// <summary>
        /// Items in this list are never counted, never removed from the inventory on apply and
        /// never refunded when painted over.
        /// </summary>
        [SerializeField] private List<ItemIdentifier> _ignoreResourceItems = new List<ItemIdentifier> { ItemIdentifier.ROAD_ERASER };
        /// <summary>
        /// Compared against an int loop counter, so 4 gives four removals (i = 0..3) and 4.5 would
        /// give five.
        /// </summary>
        [SerializeField] private float _undoAmount = 4f;

        [SerializeField] private List<PaintedTileTuple> _tiles;
        [SerializeField] private List<PaintedRoadTuple> _roads;
        [SerializeField] private Material _placementValidMaterial;
        [SerializeField] private Material _placementInvalidMaterial; 

        private Dictionary<ItemIdentifier, PaintedTileTuple> _tileLookup;
        private Dictionary<ItemIdentifier, PaintedRoadTuple> _roadLookup;
        private Dictionary<RoadType, string> _bridgeLookup;
        /// <summary>
        /// Maps every variant tile type and the covered type back to its source item; a type shared
        /// by two tuples resolves to the later one.
        /// </summary>
        private Dictionary<TileType, ItemIdentifier> _tileToItem;
        private Dictionary<RoadType, ItemIdentifier> _roadToItem;

        /// <summary>
        /// Committed state of each position the first time it was touched in this stroke, used for
        /// undo, cancel and refund checks.
        /// </summary>
        private Dictionary<SerializableVector2i, TileItemTuple> _originalTiles;
        private Dictionary<SerializableVector2i, TileItemTuple> _indirectlyAffectedTiles;
        /// <summary>
        /// Painted tiles in visiting order; _tilePathPositions keeps each position in it at most
        /// once.
        /// </summary>
        private List<TileItemTuple> _tilePath;
        private HashSet<SerializableVector2i> _tilePathPositions;
        /// <summary>
        /// Most recent road tile on the path, used to link road connections between consecutive
        /// tiles.
        /// </summary>
        private TileItemTuple _lastPathTile;

        private ItemIdentifier _selectedItem;
        private PaintedTileTuple _selectedTile;
        private PaintedRoadTuple _selectedRoad;
        /// <summary>
        /// Number of items the stroke would consume; it stays zero for ignored items.
        /// </summary>
        private int _placedItemAmount = 0;
        /// <summary>
        /// Inventory count read at setup and again at apply; dragging stops adding tiles once
        /// _placedItemAmount reaches it.
        /// </summary>
        private int _playerItemAmount = 0;

        private TileItemDragger _tileDragger;

        private bool _inventoryDataSyncPending = false;
        private bool _tileDataSyncPending = false;
        /// <summary>
        /// Count of sent tiles still unconfirmed, reduced by the size of each TilesUpdated batch.
        /// </summary>
        private int _tilesWaitingForConfirmation = 0;
        
        public bool StateSyncPending { get { return _inventoryDataSyncPending || _tileDataSyncPending; } }

        /// <summary>
        /// Builds the lookups before any painting method runs, since they all read these
        /// dictionaries.
        /// </summary>
        private void Awake()
        {
            _tileLookup = new Dictionary<ItemIdentifier, PaintedTileTuple>();
            _tileToItem = new Dictionary<TileType, ItemIdentifier>();
            foreach (var pt in _tiles)
            {
                _tileLookup[pt.SourceItem] = pt;

                foreach (var type in pt.TileTypes)
                {
                    _tileToItem[type] = pt.SourceItem;
                }

                _tileToItem[pt.CoveredTileType] = pt.SourceItem;
            }

            _roadLookup = new Dictionary<ItemIdentifier, PaintedRoadTuple>();
            _roadToItem = new Dictionary<RoadType, ItemIdentifier>();
            _bridgeLookup = new Dictionary<RoadType, string>();
            foreach (var pr in _roads) 
            {
                _roadLookup[pr.SourceItem] = pr;
                // Each road tuple needs a distinct RoadType, because Add throws on a duplicate key
                // where the tile indexer above overwrites.
                _roadToItem.Add(pr.RoadType, pr.SourceItem);
                _bridgeLookup.Add(pr.RoadType, pr.BridgePrefabPath);
            }

            _originalTiles = new Dictionary<SerializableVector2i, TileItemTuple>();
            _indirectlyAffectedTiles = new Dictionary<SerializableVector2i, TileItemTuple>();
            _tilePath = new List<TileItemTuple>();
            _tilePathPositions = new HashSet<SerializableVector2i>();

            RegisterEvents();
        }

        private void OnDestroy()
        {
            // Restores previewed tiles and unhooks the dragger before the global event handlers
            // are removed.
            CancelPainting();

            UnregisterEvents();
        }

        /// <summary>
        /// Resolves a tile's TileType to its source item and then to that item's paint tuple,
        /// returning null if either lookup misses.
        /// </summary>
        private PaintedTileTuple GetPaintTileFromData(TileItemTuple item)
        {
            ItemIdentifier sourceItemIdentifier;
            PaintedTileTuple paintTuple;

            if (_tileToItem.TryGetValue(item.TileType, out sourceItemIdentifier) && _tileLookup.TryGetValue(sourceItemIdentifier, out paintTuple))
            {
                return paintTuple;
            }

            return null;
        }

        /// <summary>
        /// Same two-step lookup as for tiles, keyed on the tile's RoadType.
        /// </summary>
        private PaintedRoadTuple GetPaintRoadFromData(TileItemTuple item)
        {
            ItemIdentifier sourceItemIdentifier;
            PaintedRoadTuple paintTuple;

            if (_roadToItem.TryGetValue((RoadType)item.RoadType, out sourceItemIdentifier) && _roadLookup.TryGetValue(sourceItemIdentifier, out paintTuple))
            {
                return paintTuple;
            }

            return null;
        }

        /// <summary>
        /// With no paint tile the result stays GRASS_YELLOW_TILE. A tile that carries a road, or
        /// has no variants, gets CoveredTileType. Otherwise one variant is picked at random; the
        /// int Random.Range excludes its upper bound, so three variants give index 0, 1 or 2.
        /// </summary>
        private TileType GetTileTypeFor(PaintedTileTuple paintTile, RoadType roadType = RoadType.NONE)
        {
            TileType result = TileType.GRASS_YELLOW_TILE;

            if (paintTile == null)
            {
                return result;
            }

            if (roadType != RoadType.NONE || paintTile.TileTypes.Length == 0)
            {
                result = paintTile.CoveredTileType;
            }
            else
            {
                if (paintTile.TileTypes.Length > 0)
                {
                    result = paintTile.TileTypes[Random.Range(0, paintTile.TileTypes.Length)];
                }
            }

            return result;
        }

        public string GetBridgePathFor(RoadType roadType)
        {
            string result = string.Empty;
            // TryGetValue sets result to null on a miss, so the empty string is returned
            // explicitly below.
            if (_bridgeLookup.TryGetValue(roadType, out result))
            {
                return result;
            }
            return string.Empty;
        }

        public void SetupPainting(ItemIdentifier item, TileItemDragger itemDragger)
        {
            // Ends any running stroke first, restoring its tiles and clearing path state before
            // the new selection is set.
            CancelPainting();

            if (itemDragger == null)
            {
                return;
            }

            if (_tileDragger != null)
            {
                _tileDragger.PositionUpdated -= OnTileDraggerPositionUpdated;
            }

            _tileDragger = itemDragger;
            _tileDragger.PositionUpdated += OnTileDraggerPositionUpdated;

            _selectedItem = item;

            // The road lookup runs only when the tile lookup misses, and each TryGetValue leaves
            // its field null on a miss. If neither finds the item, nothing is selected, both
            // counts stay zero, and every drag update returns early.
            if (_tileLookup.TryGetValue(item, out _selectedTile) || _roadLookup.TryGetValue(item, out _selectedRoad))
            {
                if (_playerDataService != null)
                {
                    _playerItemAmount = _playerDataService.GetItemCount(item);
                }
                else
                {
                    Debug.LogError("PDS is null when initializing tile painting. What?");
                    _playerItemAmount = 0;
                }

                if (TilePaintingBegun != null)
                {
                    TilePaintingBegun();
                }
            }
        }

        /// <summary>
        /// Coroutine that commits the stroke. If the re-read inventory cannot cover the placed
        /// count for a non-ignored item, it exits without ending the stroke, so the preview stays
        /// in place.
        /// </summary>
        public IEnumerator ApplyPainting()
        {
            _playerItemAmount = _playerDataService.GetItemCount(_selectedItem);

            if (_playerItemAmount < _placedItemAmount && !_ignoreResourceItems.Contains(_selectedItem))
            {
                yield break;
            }

            Dictionary<ItemIdentifier, int> refundAmounts = new Dictionary<ItemIdentifier, int>();
            List<TileData> tilesToBeUpdated = new List<TileData>();
            foreach (var tileItem in _tilePath)
            {
                SerializableVector2i tileItemPosition = new SerializableVector2i(tileItem.X, tileItem.Y);
                TileItemTuple originalTile;
                if (_originalTiles.TryGetValue(tileItemPosition, out originalTile))
                {
                    ItemIdentifier originalTileItem, currentTileItem;
                    // A refund is due only when the tile changed to a different source item. For
                    // example, two dirt tiles painted with a grass item refund two dirt items.
                    if (originalTile.TileType != tileItem.TileType &&
                        _tileToItem.TryGetValue(originalTile.TileType, out originalTileItem) &&
                        _tileToItem.TryGetValue(tileItem.TileType, out currentTileItem) &&
                        originalTileItem != currentTileItem &&
                        !_ignoreResourceItems.Contains(originalTileItem))
                    {
                        // player is painting one type of tile over another (e.g. grass_white over dirt), we should refund the prior item
                        if (refundAmounts.ContainsKey(originalTileItem))
                        {
                            refundAmounts[originalTileItem] += 1;
                        }
                        else
                        {
                            refundAmounts[originalTileItem] = 1;
                        }
                    }

                    ItemIdentifier originalRoadItem, currentRoadItem;
                    // Same rule for roads, with both road types needing an entry in _roadToItem.
                    if (originalTile.RoadType != tileItem.RoadType && 
                        _roadToItem.TryGetValue((RoadType)originalTile.RoadType, out originalRoadItem) &&
                        _roadToItem.TryGetValue((RoadType)tileItem.RoadType, out currentRoadItem) &&
                        originalRoadItem != currentRoadItem &&
                        !_ignoreResourceItems.Contains(originalRoadItem))
                    {
                        // player is painting one type of road over another (e.g. dirt_road over yellow_brick_road), we should refund the prior item
                        if (refundAmounts.ContainsKey(originalRoadItem))
                        {
                            refundAmounts[originalRoadItem] += 1;
                        }
                        else
                        {
                            refundAmounts[originalRoadItem] = 1;
                        }
                    }
                }

                var updatedData = UpdateTileData(tileItem);
                if (updatedData != null)
                {
                    tilesToBeUpdated.Add(updatedData);
                }
            }

            foreach(var kvp in refundAmounts)
            {
                _playerDataService.AddItem(kvp.Key, kvp.Value, true);
                // Each refunded item is recorded with its count under the "decoration" label.
                _events.RecordItemCollect((int)(kvp.Key), kvp.Value, "decoration");
            }

            foreach (var kvp in _indirectlyAffectedTiles)
            {
                var generator = _tileMapController.GetTileGeneratorAt(kvp.Key.x, kvp.Key.y);
                if (generator != null)
                {
                    // Re-reads the generator's current state, so what is sent is whatever that
                    // tile currently shows.
                    var updatedData = UpdateTileData(new TileItemTuple(generator));
                    if (updatedData != null)
                    {
                        tilesToBeUpdated.Add(updatedData);
                    }
                }
            }

            if (_levelInstanceService != null && tilesToBeUpdated.Count > 0)
            {
                // The count and flag are set before UpdateTiles, so a TilesUpdated raised during
                // the call is not ignored by OnTilesUpdated.
                _tilesWaitingForConfirmation = tilesToBeUpdated.Count;
                _tileDataSyncPending = true;

                _levelInstanceService.UpdateTiles(tilesToBeUpdated);
            }

            if (!_ignoreResourceItems.Contains(_selectedItem))
            {
                // The flag is raised before RemoveItem for the same reason, since
                // OnInventoryChanged only clears a flag that is already set.
                _inventoryDataSyncPending = true;
                _playerDataService.RemoveItem(_selectedItem, _placedItemAmount);
            }

            if (_placedItemAmount <= 0 && refundAmounts.Count <= 0)
            {
                // With nothing placed and nothing refunded, the wait below does not depend on an
                // InventoryChanged for the selected item.
                _inventoryDataSyncPending = false;
            }

            // Yields one frame at a time with no timeout, until both confirmation handlers have
            // cleared their flags.
            while (StateSyncPending)
            {
                yield return null;
            }

            if (TilePaintingConfirmed != null)
            {
                TilePaintingConfirmed();
            }

            // Recorded before EndPainting, which resets _placedItemAmount to zero.
            _events.RecordItemDecorate((int)_selectedItem, _placedItemAmount);
            EndPainting();
        }

        /// <summary>
        /// Steps back up to _undoAmount tiles but always keeps the first one. It returns the
        /// generator at the new path end, or null if the path was already empty.
        /// </summary>
        public TileGenerator UndoPainting()
        {
            for (int i = 0; i < _undoAmount; i++)
            {
                if (_tilePath.Count <= 1)
                {
                    break;
                }

                RemoveLastPathTile();
            }

            if (_tilePath.Count == 0)
            {
                return null;
            }

            return _tileMapController.GetTileGeneratorAt(_tilePath[_tilePath.Count - 1].X, _tilePath[_tilePath.Count - 1].Y);
        }

        public void CancelPainting()
        {
            // Originals must be written back before EndPainting, which clears _originalTiles.
            ReturnOriginalTiles();
            EndPainting();
        }

        private void EndPainting()
        {
            if (_tileMapController != null)
            {
                // Runs before ResetPaintingValues empties _tilePath, so every previewed tile gets
                // its material reset.
                _tileMapController.ResetTileGeneratorMaterials(_tilePath);
            }

            ResetPaintingValues();

            if (_tileDragger != null)
            {
                _tileDragger.PositionUpdated -= OnTileDraggerPositionUpdated;
            }

            if (TilePaintingEnded != null)
            {
                TilePaintingEnded();
            }
        }

        /// <summary>
        /// Clears per-stroke data only; _selectedItem, the sync flags and the dragger subscription
        /// are left as they are.
        /// </summary>
        public void ResetPaintingValues()
        {
            _selectedRoad = null;
            _selectedTile = null;

            _lastPathTile = null;

            _placedItemAmount = 0;
            _playerItemAmount = 0;

            _originalTiles.Clear();
            _indirectlyAffectedTiles.Clear();
            _tilePath.Clear();
            _tilePathPositions.Clear();
        }

        /// <summary>
        /// Writes the stored states back to the generators only, since previews change generators
        /// and never TileData. Originals are applied last, so they win wherever a position appears
        /// in both dictionaries.
        /// </summary>
        private void ReturnOriginalTiles()
        {
            TileGenerator tileGenerator;

            if (_indirectlyAffectedTiles != null)
            {
                foreach (var tuple in _indirectlyAffectedTiles.Values)
                {
                    tileGenerator = UpdateTileGenerator(tuple);
                    if (tileGenerator != null && _tileMapController != null)
                    {
                        _tileMapController.ResetTileGeneratorMaterial(tileGenerator);
                    }
                }
            }

            if (_originalTiles != null)
            {
                foreach (var tuple in _originalTiles.Values)
                {
                    tileGenerator = UpdateTileGenerator(tuple);
                    if (tileGenerator != null && _tileMapController != null)
                    {
                        _tileMapController.ResetTileGeneratorMaterial(tileGenerator);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the gap when the drag skips tiles. For example, previous (2,3) and current (4,2)
        /// visit (3,3), (4,3) and (4,2); the start is left out because it was handled on the
        /// previous update.
        /// </summary>
        private void OnTileDraggerPositionUpdated(TileGenerator previousTile, TileGenerator currentTile)
        {
            if (currentTile == null || currentTile.Data == null)
            {
                return;
            }

            if (_placedItemAmount >= _playerItemAmount)
            {
                return;
            }

            SerializableVector2i currentPosition = new SerializableVector2i(currentTile.Data.XCoordinate, currentTile.Data.YCoordinate);

            List<SerializableVector2i> pathToFollow;
            // The first tile of a stroke, or an update without a previous tile, paints only the
            // current position.
            if (_tilePath.Count == 0 || previousTile == null)
            {
                pathToFollow = new List<SerializableVector2i> { currentPosition };
            }
            else
            {
                SerializableVector2i pathStartingPoint = new SerializableVector2i(previousTile.Data.XCoordinate, previousTile.Data.YCoordinate);
                pathToFollow = GetTilePath(pathStartingPoint, currentPosition);
            }

            foreach (var tilePosition in pathToFollow)
            {
                // Stops partway along the path once the inventory count is used up.
                if (_placedItemAmount >= _playerItemAmount)
                {
                    break;
                }

                if (_selectedTile != null)
                {
                    PaintSelectedTileAt(_tileMapController.GetTileGeneratorAt(tilePosition.x, tilePosition.y));
                }
                else if (_selectedRoad != null)
                {
                    PaintSelectedRoadAt(_tileMapController.GetTileGeneratorAt(tilePosition.x, tilePosition.y));
                }
            }
        }

        /// <summary>
        /// Skips tiles whose type has no paint tuple and tiles whose type blocks roads.
        /// </summary>
        private void PaintSelectedRoadAt(TileGenerator tileGenerator)
        {
            if (tileGenerator == null || tileGenerator.Data == null)
            {
                return;
            }

            TileItemTuple material = new TileItemTuple(tileGenerator);
            PaintedTileTuple originalPaintTile = GetPaintTileFromData(material);

            if (originalPaintTile == null)
            {
                return;
            }

            if (originalPaintTile.BlocksRoads)
            {
                return;
            }

            SerializableVector2i tilePosition = new SerializableVector2i(material.X, material.Y);

            bool isNewItem = false;
            // An item is counted only for a new position whose road differs from the selected one.
            // Revisits and same-road tiles are still linked but cost nothing.
            if (tileGenerator.RoadType != _selectedRoad.RoadType && !_tilePathPositions.Contains(tilePosition))
            {
                if (!_ignoreResourceItems.Contains(_selectedItem))
                {
                    _placedItemAmount++;
                }

                isNewItem = true;
            }

            // Erasing a road also clears all of that tile's connections.
            if (_selectedRoad.RoadType == RoadType.NONE)
            {
                material.RoadConnection = 0;
            }
            else
            {
                // A tile with no road gets just the link toward the previous path tile, while an
                // existing road keeps its connections and gains that link. For example, last tile
                // (5,5) and this one (5,6) give this tile SOUTH, and the last tile NORTH below.
                material.RoadConnection = material.RoadType == 0 ?
                    (_lastPathTile == null ? 0 : GetRoadPairConnection(material, _lastPathTile)) :
                    (material.RoadConnection |= (_lastPathTile == null ? 0 : GetRoadPairConnection(material, _lastPathTile)));
            }

            if (_lastPathTile != null)
            {
                _lastPathTile.RoadConnection |= GetRoadPairConnection(_lastPathTile, material);
                // Refreshes the previous tile's generator so its new connection shows at once.
                UpdateTileGenerator(_lastPathTile);
            }
            
            material.RoadType = (int)_selectedRoad.RoadType;
            material.TileType = GetTileTypeFor(originalPaintTile, _selectedRoad.RoadType);

            if (!_originalTiles.ContainsKey(tilePosition))
            {
                // Captured from the committed Data, which still holds pre-stroke values even if
                // the generator shows an earlier preview.
                _originalTiles.Add(tilePosition, new TileItemTuple(tileGenerator.Data));
            }

            // HashSet.Add returns false on a revisit. In that case the existing path entry takes
            // the new connections and becomes the link point for the next road tile.
            if (_tilePathPositions.Add(tilePosition))
            {
                _tilePath.Add(material);
                _lastPathTile = material;
            }
            else
            {
                TileItemTuple pathItem = _tilePath.Find((tileRef) => { return tileRef.X == tilePosition.x && tileRef.Y == tilePosition.y; });
                if (pathItem != null)
                {
                    pathItem.RoadConnection = material.RoadConnection;
                }

                _lastPathTile = pathItem;
            }

            TileGenerator generator = UpdateTileGenerator(material);
            if (isNewItem && generator != null)
            {
                // Uses the invalid material when the placed count exceeds the player's inventory.
                generator.SetMaterial(_placedItemAmount > _playerItemAmount ? _placementInvalidMaterial : _placementValidMaterial, true);
            }
        }

        /// <summary>
        /// Paints each position at most once per stroke. Tiles whose current type already belongs
        /// to the selected item are skipped without being counted.
        /// </summary>
        private void PaintSelectedTileAt(TileGenerator tileGenerator)
        {
            if (!CheckIfTileIsValid(tileGenerator))
            {
                return;
            }

            TileItemTuple material = new TileItemTuple(tileGenerator);
            SerializableVector2i tilePosition = new SerializableVector2i(material.X, material.Y);
            
            if (!_tilePathPositions.Contains(tilePosition))
            {
                ItemIdentifier materialSourceItem;
                if (_tileToItem.TryGetValue(material.TileType, out materialSourceItem) && materialSourceItem == _selectedItem)
                {
                    return;
                }

                if (!_ignoreResourceItems.Contains(_selectedItem))
                {
                    _placedItemAmount++;
                }

                if (_selectedTile.BlocksRoads)
                {
                    // A tile type that blocks roads removes any road that was on the tile.
                    material.RoadType = 0;
                }

                // A tile that keeps its road gets the covered type instead of a random variant.
                material.TileType = GetTileTypeFor(_selectedTile, (RoadType)material.RoadType);

                _originalTiles.Add(tilePosition, new TileItemTuple(tileGenerator.Data));
                _tilePath.Add(material);
                _tilePathPositions.Add(tilePosition);

                TileGenerator generator = UpdateTileGenerator(material);
                if (generator != null)
                {
                    generator.SetMaterial(_placedItemAmount > _playerItemAmount ? _placementInvalidMaterial : _placementValidMaterial, true);
                }
            }
        }

        /// <summary>
        /// Copies the tuple into the map's committed TileData and returns it for sending, or null
        /// when no tile exists there.
        /// </summary>
        private TileData UpdateTileData(TileItemTuple tile)
        {
            if (tile == null || _tileMapController == null)
            {
                return null;
            }

            TileData tileData = _tileMapController.GetTileAt(tile.X, tile.Y);
            if (tileData != null)
            {
                tileData.TileType = tile.TileType;
                tileData.RoadType = (RoadType)tile.RoadType;
                tileData.RoadConnection = (RoadConnection)tile.RoadConnection;
            }

            return tileData;
        }

        /// <summary>
        /// Copies the tuple into the visible generator only; committed TileData is not touched.
        /// </summary>
        private TileGenerator UpdateTileGenerator(TileItemTuple tile)
        {
            if (tile == null || _tileMapController == null)
            {
                return null;
            }

            TileGenerator generator = _tileMapController.GetTileGeneratorAt(tile.X, tile.Y);
            if (generator == null)
            {
                return null;
            }

            generator.TileType = tile.TileType;
            generator.RoadType = (RoadType)tile.RoadType;
            generator.RoadConnection = (RoadConnection)tile.RoadConnection;

            return generator;
        }

        /// <summary>
        /// Construction-blocking tiles need an unoccupied target; for types without WATER, a tile
        /// occupied by a harvestable (id &gt;= 0) is also accepted. All other tiles are always
        /// valid.
        /// </summary>
        private bool CheckIfTileIsValid(TileGenerator tileGenerator)
        {
            if (_selectedTile == null || tileGenerator == null || _tileMapController == null)
            {
                return false;
            }

            if (_selectedTile.BlocksConstruction && _selectedTile.TileTypes != null)
            {
                TileData tileData = _tileMapController.GetTileAt(tileGenerator.transform.position);
                if (_selectedTile.TileTypes.Contains(TileType.WATER))
                {
                    return !tileData.TileOccupied;
                }
                
                return !tileData.TileOccupied || tileData.HarvestableId >= 0;
            }

            return true;
        }

        /// <summary>
        /// Restores the last tile's generator and drops it from all three collections. It
        /// decrements the count under the same road check that counted it, then clears the new path
        /// end's link toward the removed tile; for example, end (5,5) and removed (5,6) clear
        /// NORTH.
        /// </summary>
        private void RemoveLastPathTile()
        {
            if (_tilePath.Count == 0)
            {
                return;
            }

            TileItemTuple originalTile;
            SerializableVector2i lastPathTilePosition = new SerializableVector2i(_tilePath[_tilePath.Count - 1].X, _tilePath[_tilePath.Count - 1].Y);
            if (!_originalTiles.TryGetValue(lastPathTilePosition, out originalTile))
            {
                return;
            }

            TileGenerator tileGenerator = UpdateTileGenerator(originalTile);
            if (_tileMapController != null)
            {
                _tileMapController.ResetTileGeneratorMaterial(tileGenerator);
            }

            _tilePath.RemoveAt(_tilePath.Count - 1);
            _tilePathPositions.Remove(lastPathTilePosition);
            _originalTiles.Remove(lastPathTilePosition);
            if (!_ignoreResourceItems.Contains(_selectedItem) &&
                (_selectedRoad == null || (RoadType)originalTile.RoadType != _selectedRoad.RoadType))
            {
                _placedItemAmount--;
            }

            if (_tilePath.Count > 0)
            {
                TileItemTuple pathEnd = _tilePath[_tilePath.Count - 1];
                pathEnd.RoadConnection &= ~GetRoadPairConnection(pathEnd, originalTile);
                UpdateTileGenerator(pathEnd);
            }
        }

        /// <summary>
        /// Steps along x first and then y, one cell at a time, including `to` but not `from`. For
        /// example, (0,0) to (2,1) gives (1,0), (2,0), (2,1).
        /// </summary>
        private List<SerializableVector2i> GetTilePath(SerializableVector2i from, SerializableVector2i to)
        {
            if (from == to)
            {
                return new List<SerializableVector2i>();
            }

            List<SerializableVector2i> result = new List<SerializableVector2i>(Mathf.Abs(to.x - from.x) + Mathf.Abs(to.y - from.y));
            while (from != to)
            {
                if (from.x != to.x)
                {
                    from.x += (int)Mathf.Sign(to.x - from.x);
                }
                else if (from.y != to.y)
                {
                    from.y += (int)Mathf.Sign(to.y - from.y);
                }

                result.Add(new SerializableVector2i(from.x, from.y));
            }

            return result;
        }

        /// <summary>
        /// Returns the direction bit from previousTile toward currentTile, with positive y as
        /// NORTH. Same or diagonal tiles, or tiles farther than one step, give 0.
        /// </summary>
        private int GetRoadPairConnection(TileItemTuple previousTile, TileItemTuple currentTile)
        {
            SerializableVector2i offset = new SerializableVector2i(
                currentTile.X - previousTile.X,
                currentTile.Y - previousTile.Y);

            int manhattanDistance = Mathf.Abs(offset.x) + Mathf.Abs(offset.y);
            if (manhattanDistance != 1)
            {
                return 0;
            }

            if (offset.x < 0)
            {
                return (int)RoadConnection.WEST;
            }
            else if (offset.x > 0)
            {
                return (int)RoadConnection.EAST;
            }
            else if (offset.y < 0)
            {
                return (int)RoadConnection.SOUTH;
            }
            else if (offset.y > 0)
            {
                return (int)RoadConnection.NORTH;
            }

            return 0;
        }

        /// <summary>
        /// Paints a single tile outside any stroke, writing both TileData and the generator with no
        /// inventory change. It returns false for an unknown tile or for an item that is not a
        /// paint tile, such as a road item.
        /// </summary>
        public bool PaintItemAtTile(ItemIdentifier item, int x, int y)
        {
            var tile = _tileMapController.GetTileAt(x, y);
            var tileGenerator = _tileMapController.GetTileGeneratorAt(x, y);
            PaintedTileTuple paintTile;
            if (tile != null && _tileLookup.TryGetValue(item, out paintTile))
            {
                TileType type = GetTileTypeFor(paintTile, tile.RoadType);
                if (tileGenerator != null)
                {
                    tileGenerator.TileType = type;
                }
                tile.TileType = type;
                return true;
            }
            return false;
        }

        private void RegisterEvents()
        {
            PanelManager.PanelChanged += OnPanelChanged;
            PlayerDataService.InventoryChanged += OnInventoryChanged;

            // Subscribed only if the service is already set when Awake runs.
            if (_levelInstanceService != null)
            {
                _levelInstanceService.TilesUpdated += OnTilesUpdated;
            }
        }

        private void UnregisterEvents()
        {
            PanelManager.PanelChanged -= OnPanelChanged;
            PlayerDataService.InventoryChanged -= OnInventoryChanged;

            if (_levelInstanceService != null)
            {
                _levelInstanceService.TilesUpdated -= OnTilesUpdated;
            }
        }

        private void OnInventoryChanged(int itemId, int itemAmount)
        {
            // Any inventory change to the selected item clears the flag, whatever the amount.
            if (_inventoryDataSyncPending && itemId == (int)_selectedItem)
            {
                _inventoryDataSyncPending = false;
            }
        }

        private void OnTilesUpdated(List<TileData> tiles)
        {
            // Batches are subtracted until the total reaches zero; for example, five sent tiles
            // can be confirmed by batches of 3 and 2.
            if (_tileDataSyncPending && tiles != null)
            {
                _tilesWaitingForConfirmation -= tiles.Count;
                _tileDataSyncPending = (_tilesWaitingForConfirmation > 0);
            }
        }

        private void OnPanelChanged(PanelViewIdentifier panelId)
        {
            // Switching to any panel other than these two cancels the stroke and restores its
            // tiles.
            if (panelId != PanelViewIdentifier.NOT_ENOUGH_RESOURCES && panelId != PanelViewIdentifier.INVENTORY)
            {
                CancelPainting();
            }
        }
    }
}

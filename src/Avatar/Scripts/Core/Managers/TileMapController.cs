/*
 * Keeps a registry of tile generators placed in the scene, keyed by grid cell, and maps between
 * world positions and tile coordinates. Generators register with their world position.
 * Registration widens the known tile bounds and queues the generator as dirty, and tile updates
 * from the level instance service queue the matching generators again. Each LateUpdate hands
 * queued generators to a coroutine that rebuilds them in batches and resets their material from
 * pollution and snow state. When enabled, it also writes their state into a padded per-tile data
 * texture that shaders read as a global. Area handlers are tracked with a lookup of unlocked
 * status, and further queries find construction grids, nearest matching tiles, random unlocked
 * tiles and NPC entry points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DraroZo.AvatarProject.Services;
using DraroZo.Services.Client;
using Pathfinding;
using UnityEngine;
using DraroZo.Services.Shared;

namespace DraroZo.Avatar
{
    public class TileMapController : AvatarMonoBehaviour
    {
        /// <summary>
        /// Number of dirty generators rebuilt per frame before RebuildTileMap yields. The check
        /// runs after a rebuild and skips index 0, so the first frame handles indices 0 through
        /// 500, which is 501 generators.
        /// </summary>
        private const int REBUILD_PATCH_SIZE = 500;

        /// <summary>
        /// World-space width of one tile cell. ConvertWorldPosToTileCoordinates divides by it, and
        /// the shader receives it together with its reciprocal.
        /// </summary>
        [SerializeField]
        private float _tileSize;

        [SerializeField]
        private Material _tileMaterial;

        /// <summary>
        /// Copy of _tileMaterial with the TILE_POLLUTED keyword, made in Awake. It stays null when
        /// no base material is set.
        /// </summary>
        private Material _pollutedTileMaterial;

        /// <summary>
        /// Copy of _tileMaterial with the TILE_SNOW keyword, created alongside the polluted copy.
        /// </summary>
        private Material _snowTileMaterial;

        [SerializeField]
        private Transform[] _npcEntryPoints;

        /// <summary>
        /// When false, RebuildTileTexture returns at once, so no data texture or shader globals are
        /// produced.
        /// </summary>
        [SerializeField]
        private bool _useTileDataTexture = false;

        /// <summary>
        /// Empty border cells added on each side of the tile bounds in the data texture. With 2, a
        /// 5x5 map gets a 9x9 texture.
        /// </summary>
        [SerializeField]
        private int _tileDataTexturePadding = 2;

        /// <summary>
        /// Tile types that encode as blue 1. They are left out as sources when red and green are
        /// blended from neighbouring tiles.
        /// </summary>
        [SerializeField]
        private List<TileType> _neutralPollutionTiles;

        /// <summary>
        /// Tile types that get the snow material and a green value of 1 in the data texture.
        /// </summary>
        [SerializeField]
        private List<TileType> _snowTiles;

        /// <summary>
        /// Reciprocal of TileSize on x and z. In GetWorldPos it is multiplied by _tileSize, so the
        /// two cancel: with TileSize 2 and x = 3 the offset is 1/2 * 3.5 * 2 = 3.5.
        /// </summary>
        private Vector3 _tileMapVector
        {
            get { return new Vector3(1f / TileSize, 0f, 1f / TileSize); }
        }

        public Vector3 TileMapVector
        {
            get { return _tileMapVector; }
        }

        public float TileSize
        {
            get { return _tileSize; }
        }

        /// <summary>
        /// Generators keyed by tile coordinate. The dictionary is created on the first RegisterTile
        /// that has a level instance service, and only the first generator per cell is kept.
        /// </summary>
        private Dictionary<SerializableVector2i, TileGenerator> _tileGenerators;

        /// <summary>
        /// Generators waiting for Rebuild. SetTileDirty adds each one only once, and RebuildTileMap
        /// nulls each entry it has handled before clearing the list.
        /// </summary>
        private List<TileGenerator> _dirtyTiles;

        private IPlayer _player;

        /// <summary>
        /// _areas and _areaStatusLookup share keys: RegisterArea and UnregisterArea add and remove
        /// in both, and GetUnlockedAreas indexes the lookup by each area key.
        /// </summary>
        private Dictionary<int, AreaHandler> _areas = new Dictionary<int, AreaHandler>();

        /// <summary>
        /// Unlocked flag per area id. It is set on registration and later only ever changed to
        /// true, in OnAreaStatusChanged.
        /// </summary>
        private Dictionary<int, bool> _areaStatusLookup = new Dictionary<int, bool>();

        /// <summary>
        /// The bounds start inverted so that the Min and Max calls in RegisterTile pull them onto
        /// the registered cells. As start values they also cap the minimum at 1000 and floor the
        /// maximum at 0 on each axis.
        /// </summary>
        private SerializableVector2i _minTileCorner = new SerializableVector2i(1000, 1000);

        private SerializableVector2i _maxTileCorner = SerializableVector2i.Zero;

        /// <summary>
        /// World position of the lower corner of tile (0,0). GetWorldPos adds half a cell to reach
        /// cell centres.
        /// </summary>
        private Vector3 _tileMapOrigin = new Vector3(1f, 0f, -300f);

        public Vector3 TileMapOrigin
        {
            get { return _tileMapOrigin; }
        }

        /// <summary>
        /// Inclusive cell count on each axis: bounds (10,20) to (14,24) give 5x5.
        /// </summary>
        private SerializableVector2i _tileMapDimensions
        {
            get
            {
                return new SerializableVector2i(_maxTileCorner.x - _minTileCorner.x + 1,
                    _maxTileCorner.y - _minTileCorner.y + 1);
            }
        }

        /// <summary>
        /// Tile bounds plus padding on both sides, which is the size of the data texture.
        /// </summary>
        private SerializableVector2i _tileTextureDimensions
        {
            get
            {
                return _tileMapDimensions +
                       new SerializableVector2i(_tileDataTexturePadding * 2, _tileDataTexturePadding * 2);
            }
        }

        /// <summary>
        /// Spans from the centre of the min cell to the centre of the max cell in the x/z plane, so
        /// it stops half a cell short of the outer edges on each side.
        /// </summary>
        public Rect TileMapWorldPositionRect
        {
            get
            {
                var minCorner = GetWorldPos(_minTileCorner.x, _minTileCorner.y);
                var maxCorner = GetWorldPos(_maxTileCorner.x, _maxTileCorner.y);
                return new Rect(minCorner.x, minCorner.z, maxCorner.x - minCorner.x, maxCorner.z - minCorner.z);
            }
        }

        /// <summary>
        /// CPU copy of the data texture, stored row by row with width _tileTextureDimensions.x. It
        /// is kept between rebuilds so partial updates only rewrite changed cells.
        /// </summary>
        Color[] _tileDataPixels;

        Texture2D _tileDataTexture;

        /// <summary>
        /// Set by RegisterTile and cleared by RebuildTileTexture. It makes LateUpdate rebuild the
        /// texture when no dirty-tile coroutine is started.
        /// </summary>
        private bool _isTileMapDirty = false;

        private void Awake()
        {
            _dirtyTiles = new List<TileGenerator>();

            // Takes the player already spawned, if any. Later player changes arrive through the
            // static PlayerChanged event.
            if (_playerSpawner != null)
                _player = _playerSpawner.Player;

            PlayerSpawner.PlayerChanged += OnPlayerChanged;
            if (_levelInstanceService != null)
                _levelInstanceService.TilesUpdated += OnTilesUpdated;

            // The variant copies share the base material's settings and differ only in their
            // shader keyword. ResetTileGeneratorMaterial falls back to the base material when they
            // were not created.
            if (_tileMaterial != null)
            {
                _pollutedTileMaterial = new Material(_tileMaterial);
                _pollutedTileMaterial.EnableKeyword("TILE_POLLUTED");

                _snowTileMaterial = new Material(_tileMaterial);
                _snowTileMaterial.EnableKeyword("TILE_SNOW");
            }
        }

        /// <summary>
        /// Non-null while RebuildTileMap runs. LateUpdate starts no second run until the routine
        /// clears it at its end.
        /// </summary>
        Coroutine _rebuildTileMapRoutine;

        private void LateUpdate()
        {
            var dirtyLength = _dirtyTiles.Count;
            // Dirty generators take priority, because the coroutine encodes them into the texture
            // when it finishes. Otherwise a pending map change rebuilds the texture right away
            // with _dirtyTiles as the set to encode; entries already nulled by a running routine
            // are skipped.
            if (dirtyLength > 0 && _rebuildTileMapRoutine == null)
            {
                _rebuildTileMapRoutine = StartCoroutine(RebuildTileMap());
            }
            else if (_isTileMapDirty)
            {
		        RebuildTileTexture();        
            }
        }

        private void OnDestroy()
        {
            // PlayerChanged is static, so without this the event would keep referencing this
            // destroyed component.
            PlayerSpawner.PlayerChanged -= OnPlayerChanged;
            if (_levelInstanceService != null)
                _levelInstanceService.TilesUpdated -= OnTilesUpdated;

            // Only areas that were still locked were subscribed, but removing a handler that was
            // never added to an event does nothing.
            if (_areas != null)
            {
                foreach (AreaHandler area in _areas.Values)
                {
                    if (area == null)
                        continue;

                    area.AreaStatusChanged -= OnAreaStatusChanged;
                }
            }
        }

        private IEnumerator RebuildTileMap()
        {
            // StartCoroutine runs the routine up to its first yield: yield once, so that it ends after LateUpdate keeps it.
            yield return null;
            // A set so that each generator is encoded only once. Nulling the list entry below also
            // lets RebuildTileTexture skip it when LateUpdate calls it while this routine is
            // paused.
            var tilesToEncode = new HashSet<TileGenerator>();
            // The loop bound is read on each pass, so generators queued by SetTileDirty while the
            // routine is paused are handled in this same run before the list is cleared.
            for (var i = 0; i < _dirtyTiles.Count; i++)
            {
                var tg = _dirtyTiles[i];
                tg.Rebuild();

                ResetTileGeneratorMaterial(tg);
                tilesToEncode.Add(tg);

                _dirtyTiles[i] = null;
                if (i > 0 && i % REBUILD_PATCH_SIZE == 0)
                    yield return null;
            }

            // One texture update covers every generator rebuilt across all frames of this run.
            RebuildTileTexture(tilesToEncode);        
            
            _dirtyTiles.Clear();
            _rebuildTileMapRoutine = null;
        }

		private void SetShaderUniforms()
		{
            // _TileMapOrigin is the centre of the padded corner cell, which is texture pixel
            // (0,0). _TileSize and _TileMapSize carry reciprocals so shaders can multiply instead
            // of divide.
            Shader.SetGlobalVector("_TileMapOrigin", GetWorldPos(_minTileCorner.x - _tileDataTexturePadding, _minTileCorner.y - _tileDataTexturePadding));
            Shader.SetGlobalVector("_TileSize", new Vector2(_tileSize, 1 / _tileSize));
            Shader.SetGlobalVector("_TileMapSize", new Vector4(_tileTextureDimensions.x, _tileTextureDimensions.y, 1f / _tileTextureDimensions.x, 1f / _tileTextureDimensions.y));			
		}

        /// <summary>
        /// Red is 1 for an unpolluted tile, green is 1 for snow, blue is 1 for a neutral-pollution
        /// type, and alpha is always 1.
        /// </summary>
        private Color EncodeTileGeneratorToColor(TileGenerator tileGenerator)
        {
            return new Color(
                tileGenerator.TilePolluted ? 0 : 1, 
                _snowTiles.Contains(tileGenerator.TileType) ? 1 : 0, 
                _neutralPollutionTiles.Contains(tileGenerator.TileType) ? 1 : 0, 
                1f);
        }

        /// <summary>
        /// Writes tile state into the data texture and publishes it as _TileMapTexture. If the
        /// bounds have changed size since the last build, the texture and pixel array are recreated
        /// and every registered generator is encoded. Otherwise only tilesToEncode is written,
        /// skipping nulls and out-of-range indices. A null argument means _dirtyTiles.
        /// </summary>
        public void RebuildTileTexture(IEnumerable<TileGenerator> tilesToEncode = null)
        {
            if (!_useTileDataTexture) return;

            if (tilesToEncode == null)
                tilesToEncode = _dirtyTiles;

            SetShaderUniforms();

            // Assumption: texture always fits all tiles, nothing removed once created
            if (_tileDataTexture == null || new SerializableVector2i(_tileDataTexture.width, _tileDataTexture.height) != _tileTextureDimensions)
            {
                // Pixels with no generator start as zero colour; PostProcessTileDataTexture then
                // fills in their red and green from neighbouring tiles.
                _tileDataTexture = new Texture2D(_tileTextureDimensions.x, _tileTextureDimensions.y, TextureFormat.ARGB32, false, false);                
                _tileDataTexture.filterMode = FilterMode.Bilinear;
                _tileDataTexture.wrapMode = TextureWrapMode.Clamp;
                _tileDataPixels = new Color[_tileTextureDimensions.x * _tileTextureDimensions.y];

                foreach(var pair in _tileGenerators.Values)
                {
                    // Worked case: with min (10,20), padding 2 and tile (10,20), the cell becomes
                    // (2,2). In a 9-wide texture that is index 2 + 2*9 = 20.
                    var normalizedCoords = new SerializableVector2i(pair.Data.XCoordinate + _tileDataTexturePadding, pair.Data.YCoordinate + _tileDataTexturePadding) - _minTileCorner;
                    _tileDataPixels[normalizedCoords.x + normalizedCoords.y * _tileTextureDimensions.x] = EncodeTileGeneratorToColor(pair);
                }
            }
            else if (tilesToEncode != null)
            {
                foreach(var pair in tilesToEncode)                
                {
                    if (pair == null) continue;

                    var normalizedCoords = new SerializableVector2i(pair.Data.XCoordinate + _tileDataTexturePadding, pair.Data.YCoordinate + _tileDataTexturePadding) - _minTileCorner;
                    var pixelIndex = normalizedCoords.x + normalizedCoords.y * _tileTextureDimensions.x;
                    // Skips cells whose index falls outside the current pixel array.
                    if (pixelIndex < 0 || pixelIndex >= _tileDataPixels.Length)
                        continue;

                    _tileDataPixels[normalizedCoords.x + normalizedCoords.y * _tileTextureDimensions.x] = EncodeTileGeneratorToColor(pair);
                }
            }
            // Runs over every pixel after either branch, so red and green are recomputed for the
            // whole texture while blue and alpha keep their encoded values.
            PostProcessTileDataTexture();
            _tileDataTexture.SetPixels(_tileDataPixels);
            _tileDataTexture.Apply();

            Shader.SetGlobalTexture("_TileMapTexture", _tileDataTexture);
            
            _isTileMapDirty = false;
        }

        /// <summary>
        /// Maps each pixel index back to tile coordinates by undoing the padding and min offset. It
        /// then sets red and green from the tile found there or, for empty cells such as the
        /// padding border, from nearby tiles.
        /// </summary>
        private void PostProcessTileDataTexture()
        {        
            for (var i = 0; i < _tileDataPixels.Length; ++i)
            {
                // With width 9, index 20 is pixel (2,2). Adding min (10,20) and subtracting
                // padding (2,2) gives tile (10,20).
                var pos = new SerializableVector2i(i % _tileTextureDimensions.x, i / _tileTextureDimensions.x);
                pos += _minTileCorner - new SerializableVector2i(_tileDataTexturePadding, _tileDataTexturePadding);
                var tg = GetTileGeneratorAt(pos.x, pos.y);
                if (tg == null)
                {        
                    // Edge tiles
                    HandleNullEdgeTile(pos, ref _tileDataPixels[i]);
                }
                else
                {
                    HandleTilePollution(tg, ref _tileDataPixels[i]);
                }
            }
        }

        private void HandleNullEdgeTile(SerializableVector2i tilePos, ref Color tileColor)
        {
            // Averages over the nearest ring of unlocked, non-neutral generators: if 4 are found
            // and 3 are unpolluted, red is 0.75. If none are found, 1f/0 gives infinity but the
            // loop never runs, so red and green stay 0.
            var closestTiles = GetClosestTiles(tilePos, tile => !tile.TileLocked && !_neutralPollutionTiles.Contains(tile.TileType));
            tileColor.r = 0f;
            tileColor.g = 0f;
            var chance = 1f / closestTiles.Count;
            for (var j = 0; j < closestTiles.Count; ++j)
            {
                if (!closestTiles[j].TilePolluted)
                    tileColor.r += chance;
                if (_snowTiles.Contains(closestTiles[j].TileType))
                    tileColor.g += chance;
            }
        }

        private void HandleTilePollution(TileGenerator tg, ref Color tileColor)
        {
            // Locked and neutral-pollution tiles take the blended value of their surroundings
            // instead of their own. The search condition rejects the tile itself and looks
            // outward.
            if (!tg.TileLocked && !_neutralPollutionTiles.Contains(tg.TileType))
            {
                tileColor.r = tg.TilePolluted ? 0 : 1;
                tileColor.g = _snowTiles.Contains(tg.TileType) ? 1 : 0;
            }
            else
            {
                HandleNullEdgeTile(new SerializableVector2i(tg.Data.XCoordinate, tg.Data.YCoordinate), ref tileColor);
            }            
        }

        /// <summary>
        /// Prefers the first NPCRoamingArea in the scene that affects the character. It returns
        /// that area's position when it has no spawning parent, otherwise a random child of that
        /// parent. Without such an area it picks a random serialized entry point, and returns
        /// Vector3.zero when there are none or the chosen slot is empty.
        /// </summary>
        public Vector3 GetRandomNPCEntryPoint(int characterIdentifier) 
        {
            // FindObjectsOfType searches the whole scene on every call.
            var roamingAreas = (NPCRoamingArea[]) FindObjectsOfType(typeof(NPCRoamingArea));
            if (roamingAreas != null && roamingAreas.Length > 0)
            {
                foreach (var area in roamingAreas)
                {
                    if (area.AffectsCharacter(characterIdentifier))
                    {
                        if (area.SpawningPointsParent == null)
                            return area.transform.position;

                        var index = UnityEngine.Random.Range(0, area.SpawningPointsParent.childCount);
                        return area.SpawningPointsParent.GetChild(index) != null ? area.SpawningPointsParent.GetChild(index).position : Vector3.zero;
                    }
                }
            }

		    if (this._npcEntryPoints != null && this._npcEntryPoints.Length > 0)
		    {
			    var index = UnityEngine.Random.Range(0, this._npcEntryPoints.Length);
				return this._npcEntryPoints[index] != null ? this._npcEntryPoints[index].position : Vector3.zero;
		    }

			return Vector3.zero;
        }
			
	    public Vector3 GetNPCEntryPoint(int index)
	    {
		    // Indices past the end of the array return Vector3.zero, as do empty slots.
		    if (this._npcEntryPoints != null && this._npcEntryPoints.Length > index)
		    {
				return this._npcEntryPoints[index] != null ? this._npcEntryPoints[index].position : Vector3.zero;
		    }

			return Vector3.zero;
	    }

        /// <summary>
        /// Centre of cell (x,y). The tile-map vector and tile size cancel, so the offset from the
        /// origin is (x + 0.5, 0, y + 0.5) whatever TileSize is. Cell (3,4) with the default origin
        /// lies at (4.5, 0, -295.5).
        /// </summary>
        public Vector3 GetWorldPos(int x, int y)
        {
            return _tileMapOrigin +
                   new Vector3(_tileMapVector.x * (x + 0.5f) * _tileSize, 0,
                       _tileMapVector.z * (y + 0.5f) * _tileSize);
        }

        /// <summary>
        /// Same centre calculation as the integer overload, using the tile's own coordinates.
        /// </summary>
        public Vector3 GetWorldPos(TileData tileData)
        {
            return _tileMapOrigin +
                   new Vector3(_tileMapVector.x * (tileData.XCoordinate + 0.5f) * _tileSize, 0,
                       _tileMapVector.z * (tileData.YCoordinate + 0.5f) * _tileSize);
        }

        /// <summary>
        /// Divides the offset from the origin by TileSize and truncates toward zero, so offsets
        /// between -1 and 1 cell both map to 0. With TileSize 1, world x 4.9 gives cell 3.
        /// </summary>
        public SerializableVector2i ConvertWorldPosToTileCoordinates(Vector3 position)
        {
            return new SerializableVector2i((int) ((position.x - _tileMapOrigin.x) / _tileSize),
                (int) ((position.z - _tileMapOrigin.z) / _tileSize));
        }

        /// <summary>
        /// Adds the generator only once; the duplicate check is a linear scan of the queue.
        /// </summary>
        public void SetTileDirty(TileGenerator tileGenerator)
        {
            if (_dirtyTiles.Contains(tileGenerator))
            {
                return;
            }

            _dirtyTiles.Add(tileGenerator);
        }

        /// <summary>
        /// Lists the cells of a gridSizeX by gridSizeY block starting at origin. It steps by the
        /// tile-map vector along a direction turned by rotation quarter turns about Y. Coordinates
        /// are truncated to ints and may name cells that have no tile.
        /// </summary>
        public List<SerializableVector2i> GetConstructionGridAt(SerializableVector2i origin, int gridSizeX, int gridSizeY, int rotation = 0)
        {
            // Rotating (1,0,1) by 90 degrees about Y gives about (1,0,-1), so rotation 1 grows the
            // block toward lower y.
            var relativePlacementDirection = Quaternion.Euler(0, rotation * 90, 0) * new Vector3(1, 0, 1);
            List<SerializableVector2i> constructionGridPositions = new List<SerializableVector2i>();
            for (var i = 0; i < gridSizeX; i++)
            {
                for (var j = 0; j < gridSizeY; j++)
                {
                    constructionGridPositions.Add(new SerializableVector2i(
                        (int)(origin.x + _tileMapVector.x * i * relativePlacementDirection.x),
                        (int)(origin.y + _tileMapVector.z * j * relativePlacementDirection.z)));
                }
            }

            return constructionGridPositions;
        }

        public List<TileData> GetConstructionGridAt(TileData tile, int gridSizeX, int gridSizeY, int rotation = 0)
        {
            if (tile == null)
            {
                return null;
            }

            // The whole footprint is rotated: a 2x3 grid with rotation 1 becomes about (3,0,-2).
            // With TileSize 1, that gives 3 columns stepping +x and 2 rows stepping -y. Mathf.Sign
            // returns 1 for zero, so neither axis gets a zero direction from the sign alone.
            var relativePlacementDirection = Quaternion.Euler(0, rotation * 90, 0) * new Vector3(gridSizeX, 0, gridSizeY);
            int dimensionsX = Mathf.RoundToInt(Mathf.Abs(relativePlacementDirection.x));
            int dimensionsY = Mathf.RoundToInt(Mathf.Abs(relativePlacementDirection.z));

            int stepX = (int) (_tileMapVector.x * Mathf.Sign(relativePlacementDirection.x));
            int stepY = (int) (_tileMapVector.z * Mathf.Sign(relativePlacementDirection.z));

            List<TileData> constructionGridPositions = new List<TileData>();
            for (var i = 0; i < dimensionsX; i++)
            {
                for (var j = 0; j < dimensionsY; j++)
                {
                    // GetTileAt returns null for missing cells, and those nulls stay in the list.
                    constructionGridPositions.Add(GetTileAt(tile.XCoordinate + i * stepX, tile.YCoordinate + j * stepY));
                }
            }

            return constructionGridPositions;
        }

        /// <summary>
        /// The block starts at the player's tile and grows toward positive x and y. It returns null
        /// when there is no player or no tile under them; the out values come from GetPlayerTile.
        /// </summary>
        public List<TileData> GetConstructionGrid(int gridSizeX, int gridSizeY, out TileData playerTile, out Vector3 playerTilePosition)
        {
            playerTile = this.GetPlayerTile(out playerTilePosition);
            if (playerTile == null)
            {
                return null;
            }

            List<TileData> constructionGridPositions = new List<TileData>();
            for (var i = 0; i < gridSizeX; i++)
            {
                for (var j = 0; j < gridSizeY; j++)
                {
                    constructionGridPositions.Add(GetTileAt(
                        (int) (playerTile.XCoordinate + _tileMapVector.x * i),
                        (int) (playerTile.YCoordinate + _tileMapVector.z * j)) );
                }
            }

            return constructionGridPositions;
        }

        public List<AreaHandler> GetUnlockedAreas()
        {
            List<AreaHandler> unlockedAreas = new List<AreaHandler>();
            foreach (KeyValuePair<int, AreaHandler> pair in _areas)
            {
                // Indexes the lookup directly, relying on RegisterArea having filled it for every
                // area key.
                if (_areaStatusLookup[pair.Key])
                {
                    unlockedAreas.Add(pair.Value);
                }
            }

            return unlockedAreas;
        }

        /// <summary>
        /// A duplicate AreaId logs a warning and leaves the first registration in place. Only
        /// locked areas are subscribed, because the status handler reacts only to unlocking.
        /// </summary>
        public void RegisterArea(AreaHandler area)
        {
            if (_areas == null)
            {
                _areas = new Dictionary<int, AreaHandler>();
            }
            else if (_areas.ContainsKey(area.AreaId))
            {
                Debug.LogWarning("TileMapController -- Attempted to register same area twice");
                return;
            }

            _areas.Add(area.AreaId, area);

            if (_areaStatusLookup == null)
            {
                _areaStatusLookup = new Dictionary<int, bool>();
            }

            _areaStatusLookup[area.AreaId] = area.AreaUnlocked;
            if (!area.AreaUnlocked)
            {
                area.AreaStatusChanged += OnAreaStatusChanged;
            }
        }

        public void UnregisterArea(AreaHandler area)
        {
            if (_areas != null)
            {
                _areas.Remove(area.AreaId);
            }

            if (_areaStatusLookup != null)
            {
                _areaStatusLookup.Remove(area.AreaId);
            }
        }

        /// <summary>
        /// Converts the generator's world position to a cell, widens the tile bounds, and binds
        /// that cell's level data to the generator if the cell has no generator yet. Returns true
        /// only when level data exists for the cell. The generator is queued and the map flagged
        /// dirty in every case, so the texture is rebuilt after registrations.
        /// </summary>
        public bool RegisterTile(Vector3 tilePosition, TileGenerator tileGenerator, int areaId)
        {
            bool retVal = false;

            if (_levelInstanceService != null)
            {
                var key = ConvertWorldPosToTileCoordinates(tilePosition);

                if (_tileGenerators == null)
                {
                    _tileGenerators = new Dictionary<SerializableVector2i, TileGenerator>();
                }

                var tile = _levelInstanceService.GetTile(key.x, key.y);

                // The bounds grow even when the cell has no level data, so such cells still get
                // texture pixels.
                _maxTileCorner.x = Mathf.Max(_maxTileCorner.x, key.x);
                _minTileCorner.x = Mathf.Min(_minTileCorner.x, key.x);
                _maxTileCorner.y = Mathf.Max(_maxTileCorner.y, key.y);
                _minTileCorner.y = Mathf.Min(_minTileCorner.y, key.y);

                if (tile == null)
                {                    
                    Debug.LogErrorFormat("TileMapController -- No Tile Data found for coordinates ({0}, {1})", key.x, key.y);
                    retVal = false;
                }
                else
                {
                    // A second generator on the same cell keeps its old Data and is not stored,
                    // but it is still queued below.
                    if (!_tileGenerators.ContainsKey(key))
                    {
                        tileGenerator.Data = tile;
                        _tileGenerators.Add(key, tileGenerator);
                    }

                    retVal = true;
                }
            }
            else
            {
                retVal = (_levelInstanceService != null &&
                          _levelInstanceService.CurrentInstanceType == InstanceType.NPC);
            }

            SetTileDirty(tileGenerator);
            _isTileMapDirty = true;

            return retVal;
        }

        public TileData GetTileAt(int x, int y)
        {
            if (_levelInstanceService == null)
                return null;

            return _levelInstanceService.GetTile(x, y);
        }

        /// <summary>
        /// Cells without data are dropped, so the result can be shorter than positions and its
        /// indices need not line up with them.
        /// </summary>
        public List<TileData> GetTilesAt(List<SerializableVector2i> positions)
        {
            List<TileData> tiles = new List<TileData>();

            for (var i = 0; i < positions.Count; i++)
            {
                var tile = GetTileAt(positions[i].x, positions[i].y);
                if (tile != null)
                {
                    tiles.Add(tile);
                }
            }

            return tiles;
        }

        /// <summary>
        ///     Returns TileGenerator at specified position
        /// </summary>
        public TileGenerator GetTileGeneratorAt(int x, int y)
        {
            var key = new SerializableVector2i(x, y);
            if (_tileGenerators != null && _tileGenerators.ContainsKey(key))
            {
                return _tileGenerators[key];
            }

            return null;
        }

        /// <summary>
        /// Returns the tile under the player and snaps playerTilePosition to that cell's centre.
        /// With no player, it returns null and a zero position.
        /// </summary>
        public TileData GetPlayerTile(out Vector3 playerTilePosition)
        {
            if (_player == null)
            {
                playerTilePosition = Vector3.zero;
                return null;
            }

            playerTilePosition = _player.transform.position;
            return GetTileAt(ref playerTilePosition);
        }

        public TileData GetTileAt(Vector3 worldPosition)
        {
            // Works on a copy so the caller's position is not snapped.
            var pos = worldPosition;
            return GetTileAt(ref pos);
        }

        /// <summary>
        /// Overwrites worldPosition with the centre of the containing cell from GetWorldPos, even
        /// when no tile exists there; y becomes the origin's y.
        /// </summary>
        public TileData GetTileAt(ref Vector3 worldPosition)
        {
            if (_levelInstanceService == null)
                return null;

            SerializableVector2i tilePosition = ConvertWorldPosToTileCoordinates(worldPosition);
            worldPosition = GetWorldPos(tilePosition.x, tilePosition.y);
            return _levelInstanceService.GetTile(tilePosition.x, tilePosition.y);
        }

        /// <summary>
        /// Tries every tile as the lower-left corner of a block of the given dimensions and returns
        /// true at the first block whose cells all exist and pass predicate. Zero or negative
        /// dimensions make every anchor valid, so it then returns true whenever any tile exists.
        /// The cost grows with tile count times block area.
        /// </summary>
        public bool HasValidTileGrid(SerializableVector2i dimensions, Func<TileData, bool> predicate)
        {
            if (_levelInstanceService == null)
                return false;

            var tiles = _levelInstanceService.GetAllTiles();
            foreach (var tile in tiles)
            {
                bool valid = true;
                for (var x = 0; x < dimensions.x; x++)
                {
                    for (var y = 0; y < dimensions.y; y++)
                    {
                        var checkTile = GetTileAt(tile.XCoordinate + x, tile.YCoordinate + y);
                        if (checkTile == null || !predicate(checkTile))
                        {
                            valid = false;
                            break;
                        }
                    }

                    if (!valid)
                        break;
                }

                if (valid)
                    return true;
            }

            return false;
        }

        public TileGenerator GetTileGeneratorAt(Vector3 worldPosition)
        {
            var tilePosition = ConvertWorldPosToTileCoordinates(worldPosition);
            return _tileGenerators.ContainsKey(tilePosition) ? _tileGenerators[tilePosition] : null;
        }

        public void SetTilePolluted(int x, int y)
        {
            var tile = GetTileGeneratorAt(x, y);
            if (tile != null)
            {
                // Random.Range with ints excludes its maximum, so the +1 lets any enum value from
                // POLLUTED_TILE_1 through POLLUTED_TILE_9 be chosen.
                var randomTile = (TileType)UnityEngine.Random.Range((int)TileType.POLLUTED_TILE_1, (int)TileType.POLLUTED_TILE_9 + 1);
                tile.Data.TileType = randomTile;
                SetTileDirty(tile);
            }
            else
            {
                if(GameConfig.DebugAllFlag)
                    Debug.LogWarning("Trying to set tile polluted but no TileGenerator found from the location!");
            }
        }

        /// <summary>
        /// Picks at random among the nearest ring of generators that are not occupied, obstructed
        /// or locked, and moves position to the chosen generator's transform.
        /// </summary>
        public TileData GetClosestFreeTile(ref Vector3 position)
        {
            var tilePos = ConvertWorldPosToTileCoordinates(position);
            var freeTiles = GetClosestTiles(tilePos, data => !data.TileOccupied && !data.TileObstructed && !data.TileLocked);
            if (freeTiles == null || freeTiles.Count == 0)
            {
                return null;
            }

            TileGenerator tile = freeTiles[UnityEngine.Random.Range(0, freeTiles.Count)];
            if (tile != null)
                position = tile.transform.position;
            return tile.Data;
        }

        /// <summary>
        /// Searches outward from tilePosition in square rings. It returns only the start tile if
        /// that tile matches, otherwise every matching generator in the first ring that has a
        /// match. It returns an empty list if nothing matches within maxDistance, and null with no
        /// level instance service.
        /// </summary>
        public List<TileGenerator> GetClosestTiles(SerializableVector2i tilePosition,
            Func<TileGenerator, bool> condition = null,
            int maxDistance = 25)
        {
            if (_levelInstanceService == null)
                return null;

            // The tile coordinates go into x and y, so the rotations below turn about Z within
            // that plane.
            var position = new Vector3(tilePosition.x, tilePosition.y, 0);

            var tile = GetTileGeneratorAt(tilePosition.x, tilePosition.y);
            if (tile != null)
            {
                if (condition == null || condition(tile))
                {
                    return new List<TileGenerator>() {tile};
                }
            }

            List<TileGenerator> validTiles = new List<TileGenerator>();
            Quaternion[] rotations = new Quaternion[]
            {
                Quaternion.Euler(0, 0, 90 * 0),
                Quaternion.Euler(0, 0, 90 * 1),
                Quaternion.Euler(0, 0, 90 * 2),
                Quaternion.Euler(0, 0, 90 * 3),
            };

            // For ring d, k runs from -d to d-1 along the top edge (k,d), and the quarter turns
            // carry it onto the other three edges. Together they cover each of the ring's 8d cells
            // once; for d = 1 that is (-1,1), (0,1) and their rotations. RoundToInt removes float
            // error left by the rotation.
            for (int d = 1; d <= maxDistance; ++d)
            {
                for (int k = -d; k < d; ++k)
                {
                    for (int rIndex = 0; rIndex < 4; rIndex++)
                    {
                        var pos = rotations[rIndex] * new Vector3(k, d);
                        pos += position;
                        tile = GetTileGeneratorAt(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
                        if (tile != null)
                        {
                            if (condition == null || condition(tile))
                            {
                                validTiles.Add(tile);
                            }
                        }
                    }
                }

                if (validTiles.Count > 0)
                    break;
            }

            return validTiles;
        }

        /// <summary>
        /// Gathers the generators of all unlocked areas and draws one at random. Occupied ones are
        /// dropped and another is drawn until a free one is found or none remain. The position is
        /// then snapped to the cell centre by GetTileAt.
        /// </summary>
        public TileData GetRandomUnlockedTile(out Vector3 tilePosition, bool mustBeFree = true)
        {
            tilePosition = Vector3.zero;

            var unlockedAreas = GetUnlockedAreas();
            if (unlockedAreas.Count == 0)
            {
                return null;
            }

            List<TileGenerator> unlockedTiles = new List<TileGenerator>();

            for (var i = 0; i < unlockedAreas.Count; i++)
            {
                unlockedTiles.AddRange(unlockedAreas[i].Tiles);
            }

            if (unlockedTiles.Count == 0)
            {
                return null;
            }

            TileGenerator tile;
            int index = UnityEngine.Random.Range(0, unlockedTiles.Count);
            // When the last candidate is removed, Random.Range(0, 0) returns 0, and the loop
            // condition ends the loop before that index is read.
            do
            {
                tile = unlockedTiles[index];
                if (tile.TileOccupied)
                {
                    tile = null;
                    unlockedTiles.RemoveAt(index);
                    index = UnityEngine.Random.Range(0, unlockedTiles.Count);
                }
            } while (tile == null && unlockedTiles.Count > 0);

            if (tile == null)
            {
                return null;
            }

            tilePosition = tile.transform.position;
            return GetTileAt(ref tilePosition);
        }

        /// <summary>
        /// Casts a ray down from y = 100 for up to 150 units on the Ground layer and copies the hit
        /// height into tilePosition. Without a hit, y is left unchanged.
        /// </summary>
        private void SetTileHeight(ref Vector3 tilePosition)
        {
            Ray ray = new Ray(new Vector3(tilePosition.x, 100, tilePosition.z), Vector3.down);
            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo, 150, 1 << LayerMask.NameToLayer("Ground")))
            {
                tilePosition.y = hitInfo.point.y;
            }
        }

        public void ResetTileGeneratorMaterials()
        {
            foreach (var pair in _tileGenerators)
            {
                ResetTileGeneratorMaterial(pair.Value);
            }
        }

        public void ResetTileGeneratorMaterials(List<TileItemTuple> tiles)
        {
            if (tiles == null)
                return;

            for (var i = 0; i < tiles.Count; i++)
            {
                var tg = GetTileGeneratorAt(tiles[i].X, tiles[i].Y);
                ResetTileGeneratorMaterial(tg);
            }
        }

        /// <summary>
        /// Material priority is polluted, then snow, then base. Without the variant materials,
        /// every tile gets the base material.
        /// </summary>
        public void ResetTileGeneratorMaterial(TileGenerator tileGenerator)
        {
            if (tileGenerator == null)
            {
                return;
            }

            if(_pollutedTileMaterial == null || _snowTileMaterial == null)
            {
                tileGenerator.SetMaterial(_tileMaterial, true);
                return;
            }

            if (tileGenerator.TilePolluted)
            {
                tileGenerator.SetMaterial(_pollutedTileMaterial, true);
            }
            else if (_snowTiles.Contains(tileGenerator.TileType))
            {
                tileGenerator.SetMaterial(_snowTileMaterial, true);
            }
            else
            {
                tileGenerator.SetMaterial(_tileMaterial, true);
            }
        }

        private void OnPlayerChanged(IPlayer player)
        {
            _player = player;
        }


        /// <summary>
        /// Once an area reports unlocked, its flag is set and the handler removed, so later status
        /// changes for that area are ignored.
        /// </summary>
        private void OnAreaStatusChanged(AreaHandler area)
        {
            if (area.AreaUnlocked)
            {
                area.AreaStatusChanged -= OnAreaStatusChanged;
                _areaStatusLookup[area.AreaId] = true;
            }
        }

        /// <summary>
        /// Fresh data replaces the generator's Data and queues it for rebuild; cells with no
        /// registered generator are ignored.
        /// </summary>
        private void OnTilesUpdated(List<TileData> tiles)
        {
            foreach (var entry in tiles)
            {
                var tg = GetTileGeneratorAt(entry.XCoordinate, entry.YCoordinate);
                if (tg != null)
                {
                    tg.Data = entry;
                    this.SetTileDirty(tg);
                }
            }
        }

        /// <summary>
        /// In play mode, outlines every tile the level instance service holds as a flat red square
        /// at its cell centre.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (_levelInstanceService != null)
            {
                List<TileData> tiles = _levelInstanceService.GetAllTiles();
                if (tiles.Count == 0)
                    return;

                Gizmos.color = Color.red;
                Vector3 cubeSize = new Vector3(_tileSize, 0, _tileSize);
                foreach (TileData entry in tiles)
                {
                    Gizmos.DrawWireCube(GetWorldPos(entry.XCoordinate, entry.YCoordinate), cubeSize);
                }
            }
        }
    }

}

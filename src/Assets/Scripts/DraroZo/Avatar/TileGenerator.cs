/*
 * Builds the procedural mesh for one square map tile from its TileData: a textured top quad plus
 * vertical skirt quads on all four sides, with road masks chosen from a 16-entry connection table.
 * Rebuild is the entry point. It turns the road type and connection bits into a mask atlas cell
 * and a quarter-turn count, regenerates the mesh, and switches a NavMeshObstacle for obstructed
 * tiles. Water tiles get an empty mesh and show a bridge object instead, which is loaded once per
 * resource path and cached. Changing the tile type, road type or road connection through the
 * properties asks the tile map controller to mark the tile dirty.
 */
using System.Collections.Generic;
using UnityEngine;
using Bitmask = System.Int32;
using UnityEngine.AI;
using DraroZo.Avatar.Utils;
using Serialization = UnityEngine.Serialization;

namespace DraroZo.Avatar
{
    public class TileGenerator : AvatarMonoBehaviour
    {
        /// <summary>
        /// Height multiplier for the last skirt quad when padding is on. That quad drops
        /// TILE_HALF_SIZE * 50 = 75 units per unit of quad ratio, instead of the usual 3.
        /// </summary>
        private const float PADDING_VERTICAL_SIZE = 50.0f;

        #region *** Fields ***

        /// <summary>
        /// When set, the tile rebuilds itself in Start instead of waiting for an outside call to
        /// Rebuild.
        /// </summary>
        [SerializeField]
        private bool _rebuildOnStart = false;
        [Serialization.FormerlySerializedAs("TileData"), SerializeField]
        private TileData _tileData;
        #endregion

        #region *** Properties ***

        public TileData Data
        {
            get { return _tileData; }
            set { _tileData = value; }
        }

        public float SkirtHeight
        {
            get { return _skirtHeight; }
        }

        /// <summary>
        /// The setters for tile type, road type and road connection mark the tile dirty only when
        /// the value actually changes. The lock and occupancy setters below write straight through
        /// without marking anything.
        /// </summary>
        public TileType TileType
        {
            get { return _tileData.TileType; }
            set
            {
                if (_tileData.TileType != value)
                {
                    _tileData.TileType = value;
                    SetDirty();
                }
            }
        }

        public RoadType RoadType
        {
            get { return _tileData.RoadType; }
            set
            {
                if (_tileData.RoadType != value)
                {
                    _tileData.RoadType = value;
                    SetDirty();
                }
            }
        }

        public RoadConnection RoadConnection
        {
            get { return _tileData.RoadConnection; }
            set
            {
                if (_tileData.RoadConnection != value)
                {
                    _tileData.RoadConnection = value;
                    SetDirty();
                }
            }
        }

        public bool TileLocked
        {
            get { return _tileData.TileLocked; }
            set { _tileData.TileLocked = value; }
        }

        public bool TileOccupied
        {
            get { return _tileData.TileOccupied; }
            set { _tileData.TileOccupied = value; }
        }

        public bool TileObstructed
        {
            get { return _tileData.TileObstructed; }
        }

        public bool TilePolluted
        {
            get { return _tileData.TilePolluted; }
        }
        #endregion

        #region *** Private Properties ***

        /// <summary>
        /// Looks the MeshRenderer up once and caches it; while none is found, each access looks it
        /// up again and returns null.
        /// </summary>
        private MeshRenderer _renderer
        {
            get
            {
                if (_rendererReference == null)
                {
                    _rendererReference = GetComponent<MeshRenderer>();
                }
                return _rendererReference;
            }
        }
        /// <summary>
        /// Finds the NavMeshObstacle, or adds one the first time it is needed. The added obstacle
        /// is a carving 3×3×3 box raised 1 unit, matching the 3-unit tile width, and it carves only
        /// while stationary.
        /// </summary>
        private NavMeshObstacle _navMeshObstacle
        {
            get
            {
                if (_navMeshObstacleReference == null)
                {
                    _navMeshObstacleReference = GetComponent<NavMeshObstacle>();
                    if (_navMeshObstacleReference == null)
                    {
                        _navMeshObstacleReference = gameObject.AddComponent(typeof(NavMeshObstacle)) as NavMeshObstacle;
                        _navMeshObstacleReference.carving = true;
                        _navMeshObstacleReference.carveOnlyStationary = true;
                        _navMeshObstacleReference.center = new Vector3(0.0f, 1.0f, 0.0f);
                        _navMeshObstacleReference.size = new Vector3(3.0f, 3.0f, 3.0f);
                    }
                }
                return _navMeshObstacleReference;
            }
        }
        #endregion

        #region *** Public Methods ***
        private void Start()
        {
            if (_rebuildOnStart)
            {
                Rebuild();
            }
        }

        /// <summary>
        /// Must run after any change to _tileData before the mesh, mask and obstacle reflect it,
        /// because the property setters themselves do not rebuild.
        /// </summary>
        public void Rebuild()
        {
            // Keeps only the low four connection bits, so the value indexes one of the 16 rows of
            // BITMASK_CONVERSION.
            _tileData.RoadConnection = (RoadConnection)((int)_tileData.RoadConnection % 16);

            if (_tileData.RoadType == RoadType.NONE)
            {
                _maskIndex = 0;
                _maskOrientation = 0;
            }
            else
            {
                // Each road type after NONE owns a row of 8 mask cells. For example, a road type
                // with value 2 and connection 15 reads {4,0}, which gives mask index 4 + 8 = 12
                // with no rotation.
                int roadRowOffset = ((int)_tileData.RoadType - 1) * 8;
                _maskIndex = BITMASK_CONVERSION[(int)_tileData.RoadConnection, 0] + roadRowOffset;
                _maskOrientation = BITMASK_CONVERSION[(int)_tileData.RoadConnection, 1];
            }

            GenerateMesh();
            // An obstructed road tile with an active bridge gets its obstacle switched off, which
            // leaves the nav mesh open there. Every other tile carves only when it is obstructed.
            if (_tileData.RoadType != RoadType.NONE && HasActiveBridge() && _tileData.TileObstructed)
            {
                _navMeshObstacle.SetBehaviourEnabled(false);
            }
            else
            {
                _navMeshObstacle.SetBehaviourEnabled(_tileData.TileObstructed);
            }
        }

        /// <summary>
        /// True only when ToggleBridgeObject resolved a bridge path earlier and the object for that
        /// path is already cached.
        /// </summary>
        private bool HasActiveBridge()
        {
            return string.IsNullOrEmpty(_bridgePath) == false && _bridgeObjectLookup.ContainsKey(_bridgePath);
        }

        /// <summary>
        /// Deactivates every cached bridge but keeps each one in the lookup for reuse.
        /// </summary>
        private void DisableAllBridges()
        {
            foreach (KeyValuePair<string, GameObject> kvp in _bridgeObjectLookup)
            {
                kvp.Value.SetGameObjectActive(false);
            }
        }

        /// <summary>
        /// Resolves the bridge resource for the road type and instantiates it at the tile position
        /// the first time a path is seen, reusing the cached instance after that. It then hides the
        /// previously shown bridge and shows this one. The whole method is skipped in edit mode.
        /// </summary>
        private void ToggleBridgeObject()
        {
            if (Application.isPlaying == false)
            {
                return;
            }

            _bridgePath = _tilePaintingController.GetBridgePathFor(_tileData.RoadType);


            GameObject bridge = null;
            // instantiate bridge/road asset
            if (string.IsNullOrEmpty(_bridgePath) == false && _bridgeObjectLookup.TryGetValue(_bridgePath, out bridge) == false)
            {
                bridge = _bridgePath.InstantiateResource(transform.position, Quaternion.identity);

                _bridgeObjectLookup.Add(_bridgePath, bridge);
            }
            // disable old, enable new
            _currentBridgeObject.SetGameObjectActive(false);
            bridge.SetGameObjectActive(true);
            _currentBridgeObject = bridge;
        }
        #endregion

        #region *** Private Methods ***

        /// <summary>
        /// Fills the mesh arrays in one pass. The top quad uses vertices 0-3 and indices 0-5, and
        /// each skirt quad then appends 4 vertices and 6 indices, going round the four sides and
        /// growing downward. Per vertex, uv holds the tile atlas coordinate, uv2 the road mask
        /// coordinate, and uv3 a 0..1 square turned together with the mask.
        /// </summary>
        private void GenerateMesh()
        {
            // The mesh is created once and cleared on later rebuilds, so one Mesh object is reused
            // for the life of the tile.
            if (_mesh == null)
            {
                _mesh = new Mesh();
            }
            else
            {
                _mesh.Clear();
            }
            GetComponent<MeshFilter>().sharedMesh = _mesh;

            switch (_tileData.TileType)
            {
                // Water has no mesh of its own: the mesh stays empty after Clear and the bridge
                // object provides the visual.
                case TileType.WATER:
                    ToggleBridgeObject();
                    return;
            }
            // Every other tile type hides all bridges.
            DisableAllBridges();

            // Number of quads per side. With the defaults (skirt 1.0 plus padding) that is 2, so
            // the arrays hold 4 + 2*16 = 36 vertices and 6 + 2*24 = 54 indices.
            int verticalSize = Mathf.CeilToInt(_skirtHeight) + (_generateVerticalPadding ? 1 : 0);
            Vector3[] verts = new Vector3[4 + verticalSize * 16];
            Vector2[] uvs = new Vector2[4 + verticalSize * 16];
            Vector2[] uvs2 = new Vector2[4 + verticalSize * 16];
            Vector2[] uvs3 = new Vector2[4 + verticalSize * 16];
            int[] facesIndices = new int[6 + verticalSize * 24];
            Vector3[] normals = new Vector3[4 + verticalSize * 16];

            // generate vertices
            Vector3 v0 = new Vector3(-TILE_HALF_SIZE, 0, -TILE_HALF_SIZE);
            Vector3 v1 = new Vector3(TILE_HALF_SIZE, 0, -TILE_HALF_SIZE);
            Vector3 v2 = new Vector3(TILE_HALF_SIZE, 0, TILE_HALF_SIZE);
            Vector3 v3 = new Vector3(-TILE_HALF_SIZE, 0, TILE_HALF_SIZE);

            // The corners run counter-clockwise seen from above, starting at the -x,-z corner of a
            // 3×3 square centred on the origin at height 0. The skirt loop below reuses them in
            // this order.
            verts[0] = v0;
            verts[1] = v1;
            verts[2] = v2;
            verts[3] = v3;

            // grab row and column for tile uvs
            int column = ((int)_tileData.TileType) % TEXTURE_ATLAS_COLUMNS_PER_ROW;
            // The atlas is treated as 8 by 8. Its rows are counted from the top while UV v grows
            // upward, hence the flip; for example, tile type value 10 gives column 2, row 6.
            int row = (TEXTURE_ATLAS_COLUMNS_PER_ROW - 1) - ((int)_tileData.TileType) / TEXTURE_ATLAS_COLUMNS_PER_ROW;

            float percentagePerUv = 1.0f / TEXTURE_ATLAS_COLUMNS_PER_ROW;
            // The margin insets each UV by 0.125 * 0.04 = 0.005 of the atlas, so type value 10
            // spans u from 0.255 to 0.37.
            float uvMargin = percentagePerUv * TILE_UV_MARGIN_PERCENTAGE;
            uvs[0] = new Vector2(percentagePerUv * column + uvMargin, percentagePerUv * row + uvMargin);
            uvs[1] = new Vector2(percentagePerUv * (column + 1) - uvMargin, percentagePerUv * row + uvMargin);
            uvs[2] = new Vector2(percentagePerUv * (column + 1) - uvMargin, percentagePerUv * (row + 1) - uvMargin);
            uvs[3] = new Vector2(percentagePerUv * column + uvMargin, percentagePerUv * (row + 1) - uvMargin);

            // grab row and column for mask uvs
            int maskColumn = _maskIndex % TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW;
            // The row flip uses the tile atlas width constant, and both atlases are 8 cells wide.
            // Mask index 12 gives column 4, row 6.
            int maskRow = (TEXTURE_ATLAS_COLUMNS_PER_ROW - 1) - _maskIndex / TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW;

            float percentagePerMaskUv = 1.0f / TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW;
            float maskUvMargin = percentagePerMaskUv * TILE_UV_MARGIN_PERCENTAGE;

            // assign texture atlas uvs
            int idx_0 = _maskOrientation % 4;               // top left
            int idx_1 = (_maskOrientation + 1) % 4;         // top right
            int idx_2 = (_maskOrientation + 2) % 4;         // bottom right
            int idx_3 = (_maskOrientation + 3) % 4;         // bottom left
            // Shifting the corner indices by _maskOrientation turns the mask a quarter turn per
            // step. With orientation 1, vertex 1 rather than vertex 0 receives the lower-left
            // corner of the mask cell.
            uvs2[idx_0] = new Vector2(percentagePerMaskUv * (maskColumn + 0) + maskUvMargin, percentagePerMaskUv * (maskRow + 0) + maskUvMargin);
            uvs2[idx_1] = new Vector2(percentagePerMaskUv * (maskColumn + 1) - maskUvMargin, percentagePerMaskUv * (maskRow + 0) + maskUvMargin);
            uvs2[idx_2] = new Vector2(percentagePerMaskUv * (maskColumn + 1) - maskUvMargin, percentagePerMaskUv * (maskRow + 1) - maskUvMargin);
            uvs2[idx_3] = new Vector2(percentagePerMaskUv * (maskColumn + 0) + maskUvMargin, percentagePerMaskUv * (maskRow + 1) - maskUvMargin);

            // block texture rotation
            uvs3[idx_0] = new Vector2(0.0f, 0.0f);
            uvs3[idx_1] = new Vector2(1.0f, 0.0f);
            uvs3[idx_2] = new Vector2(1.0f, 1.0f);
            uvs3[idx_3] = new Vector2(0.0f, 1.0f); ;

            // generate triangles
            facesIndices[0] = 0;
            facesIndices[1] = 2;
            facesIndices[2] = 1;

            // Both triangles wind clockwise seen from above, which Unity treats as front-facing,
            // so the top quad faces up.
            facesIndices[3] = 0;
            facesIndices[4] = 3;
            facesIndices[5] = 2;

            // generate normals
            normals[0] = Vector3.up;
            normals[1] = Vector3.up;
            normals[2] = Vector3.up;
            normals[3] = Vector3.up;

            // generate vertical faces
            int intVertexHead = 4;
            int intFacesIndexHead = 6;
            // Face 0 is the -z side, followed by +x, +z and -x. Each face spans two consecutive
            // corners, so the skirt walks round the top quad.
            for (int face = 0; face < 4; face++) // a * face normal quad
            {
                // Remaining depth for this side: each pass emits one quad of up to one step and
                // takes one step off. With skirt 1.0 and padding, the first pass has ratio 1 with
                // 1 left, and the second has ratio 1 with 0 left, which makes it the padding quad.
                float stitchAmount = _skirtHeight + (_generateVerticalPadding ?  1 : 0);
                int count = 0;
                while (stitchAmount > 0)
                {
                    float quadRatio = (stitchAmount > 1) ? 1.0f : stitchAmount;
                    stitchAmount--;

                    // The padding flag needs the remainder to reach exactly zero, which happens
                    // when _skirtHeight is a whole number. With 1.5 the remainders are 0.5 and
                    // -0.5, and no quad is treated as padding.
                    bool hasPaddingQuad = _generateVerticalPadding && stitchAmount == 0;
                    
                    // generate verts
                    Vector3 vert0 = v0;
                    Vector3 vert1 = v1;
                    Vector3 normal = Vector3.back;

                    switch (face)
                    {
                        case 1:
                            vert0 = v1;
                            vert1 = v2;
                            normal = Vector3.right;
                            break;
                        case 2:
                            vert0 = v2;
                            vert1 = v3;
                            normal = Vector3.forward;
                            break;
                        case 3:
                            vert0 = v3;
                            vert1 = v0;
                            normal = Vector3.left;
                            break;
                        default:
                            break;
                    }

                    // Each later quad starts 3 units lower, so full quads stack without gaps. A
                    // quad of ratio r is 3r tall, or 75r for the padding quad.
                    vert0 += Vector3.down * TILE_HALF_SIZE * 2 * count;
                    vert1 += Vector3.down * TILE_HALF_SIZE * 2 * count;
                    float heightScale = hasPaddingQuad ? PADDING_VERTICAL_SIZE : 2;

                    Vector3 vert2 = vert1 + (Vector3.down * TILE_HALF_SIZE * heightScale * quadRatio);
                    Vector3 vert3 = vert0 + (Vector3.down * TILE_HALF_SIZE * heightScale * quadRatio);

                    verts[intVertexHead] = vert0;
                    verts[intVertexHead + 1] = vert1;
                    verts[intVertexHead + 2] = vert2;
                    verts[intVertexHead + 3] = vert3;

                    // generate verticle dirt uvs
                    int dirtVertColumn = 6;
                    // Skirt sides default to atlas cell 6 (column 6, row 7); dark grass and
                    // polluted tiles use cell 13 (column 5, row 6).
                    switch (_tileData.TileType)
                    {
                        case TileType.DARK_GRASS_TILE_1:
                        case TileType.DARK_GRASS_TILE_2:
                        case TileType.DARK_GRASS_TILE_3:
                        case TileType.DARK_GRASS_TILE_4:
                        case TileType.POLLUTED_TILE_1:
                        case TileType.POLLUTED_TILE_2:
                        case TileType.POLLUTED_TILE_3:
                        case TileType.POLLUTED_TILE_4:
                        case TileType.POLLUTED_TILE_5:
                        case TileType.POLLUTED_TILE_6:
                        case TileType.POLLUTED_TILE_7:
                        case TileType.POLLUTED_TILE_8:
                        case TileType.POLLUTED_TILE_9:
                            dirtVertColumn = 13;
                            break;
                    }

                    int dirtRow = 0;
                    int dirtColumn = dirtVertColumn % TEXTURE_ATLAS_COLUMNS_PER_ROW;
                    dirtRow = (TEXTURE_ATLAS_COLUMNS_PER_ROW - 1) - dirtVertColumn / TEXTURE_ATLAS_COLUMNS_PER_ROW;

                    // v spans quadRatio of a cell, so a partial quad shows a matching share of the
                    // dirt texture.
                    uvs[intVertexHead] = new Vector2(percentagePerUv * dirtColumn, percentagePerUv * (dirtRow + quadRatio));
                    // The padding quad collapses u to the left edge of the cell, so its very tall
                    // surface shows one stretched column of texels.
                    if (hasPaddingQuad == false)
                    {
                        uvs[intVertexHead + 1] = new Vector2(percentagePerUv * (dirtColumn + 1), percentagePerUv * (dirtRow + quadRatio));
                        uvs[intVertexHead + 2] = new Vector2(percentagePerUv * (dirtColumn + 1), percentagePerUv * dirtRow);
                    }
                    else
                    {
                        uvs[intVertexHead + 1] = new Vector2(percentagePerUv * dirtColumn, percentagePerUv * (dirtRow + quadRatio));
                        uvs[intVertexHead + 2] = new Vector2(percentagePerUv * dirtColumn, percentagePerUv * (dirtRow));
                    }
                    uvs[intVertexHead + 3] = new Vector2(percentagePerUv * dirtColumn, percentagePerUv * dirtRow);
                   
                    // apply mask uvs
                    uvs2[intVertexHead + 0] = new Vector2(maskUvMargin, 1.0f - maskUvMargin);
                    // Every skirt vertex samples one point near the top-left of the mask atlas.
                    // That point lies inside mask cell 0, the cell a tile with RoadType NONE uses,
                    // and uv3 is zeroed for these vertices.
                    uvs2[intVertexHead + 1] = new Vector2(maskUvMargin, 1.0f - maskUvMargin);
                    uvs2[intVertexHead + 2] = new Vector2(maskUvMargin, 1.0f - maskUvMargin);
                    uvs2[intVertexHead + 3] = new Vector2(maskUvMargin, 1.0f - maskUvMargin);

                    // block texture rotation
                    uvs3[intVertexHead] = Vector2.zero;
                    uvs3[intVertexHead + 1] = Vector2.zero;
                    uvs3[intVertexHead + 2] = Vector2.zero;
                    uvs3[intVertexHead + 3] = Vector2.zero;

                    // generate triangles
                    facesIndices[intFacesIndexHead] = intVertexHead;
                    facesIndices[intFacesIndexHead + 1] = intVertexHead + 1;
                    facesIndices[intFacesIndexHead + 2] = intVertexHead + 2;

                    // Both triangles wind clockwise seen from outside the face, which matches the
                    // face normal.
                    facesIndices[intFacesIndexHead + 3] = intVertexHead;
                    facesIndices[intFacesIndexHead + 4] = intVertexHead + 2;
                    facesIndices[intFacesIndexHead + 5] = intVertexHead + 3;

                    // generate normals
                    normals[intVertexHead] = normal;
                    normals[intVertexHead + 1] = normal;
                    normals[intVertexHead + 2] = normal;
                    normals[intVertexHead + 3] = normal;

                    // Advances the write heads. The remainder loop runs verticalSize times per
                    // side, so after all four sides the heads end exactly at the array lengths
                    // computed above.
                    intVertexHead += 4;
                    intFacesIndexHead += 6;

                    count++;
                }
            }
            // Vertices are assigned before triangles so that the indices refer to existing
            // vertices; UploadMeshData(false) keeps the CPU copy readable.
            _mesh.vertices = verts;
            _mesh.uv = uvs;
            _mesh.uv2 = uvs2;
            _mesh.uv3 = uvs3;
            _mesh.triangles = facesIndices;
            _mesh.normals = normals;
            _mesh.name = "generated_tile";
            _mesh.UploadMeshData(false);
        }

        /// <summary>
        /// Passes the tile to the tile map controller; without a controller it only logs an error.
        /// </summary>
        private void SetDirty()
        {
            if (_tileMapController == null)
            {
                Debug.LogError("TileGenerator -- Unable to Set Dirty, no access to TMC");
                return;
            }
            _tileMapController.SetTileDirty(this);
        }
        /// <summary>
        /// With setShared true the renderer's shared material is swapped. With false the material
        /// is assigned through material, which gives this renderer its own instance.
        /// </summary>
        public void SetMaterial(Material mat, bool setShared = true)
        {
            if (_renderer == null)
            {
                return;
            }

            if (setShared == true)
            {
                _renderer.sharedMaterial = mat;
            }
            else
            {
                _renderer.material = mat;
            }
        }
        #endregion

        #region *** Private Static Properties ***

        /// <summary>
        /// Indexed by the 4-bit RoadConnection value. Column 0 is the mask cell within the row of a
        /// road type, and column 1 is the number of quarter turns applied to the mask UVs.
        /// </summary>
        private static int[,] BITMASK_CONVERSION = new int[,]{
                                                    {6,0},      // no road, 
                                                    {5,1},      // connects down 
                                                    {5,0},      // connects right
                                                    {2,0},      // road 
                                                    {5,3},      // connects left      
                                                    {1,1},      // road and two lanes     
                                                    {2,3},      // turn left from bottom
                                                    {3,1},      // road
                                                    {5,2},      // connects up
                                                    {2,1},      // turn left from right
                                                    {1,0},      // road and two horizontal lanes
                                                    {3,2},      // road and open space                                       
                                                    {2,2},      // turn left from top
                                                    {3,3},      // road and open space
                                                    {3,0},      // road
                                                    {4,0}       // intersection
        };
        #endregion

        #region *** Private Fields ***

        /// <summary>
        /// Half the tile width, so tiles are 3 units across and each skirt step is 3 units deep.
        /// </summary>
        private const float TILE_HALF_SIZE = 1.5f;

        private const int TEXTURE_ATLAS_COLUMNS_PER_ROW = 8;
        private const int TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW = 8;
        private const float TILE_UV_MARGIN_PERCENTAGE = 0.04f;

        /// <summary>
        /// Depth of the side skirt in steps of 3 units. A fraction makes the last quad shorter: 1.5
        /// gives one full quad and one half-height quad per side, before any padding.
        /// </summary>
        [SerializeField]
        private float _skirtHeight = 1.0f;
        /// <summary>
        /// Adds one extra tall quad under the skirt on every side.
        /// </summary>
        [SerializeField]
        private bool _generateVerticalPadding = true;

        /// <summary>
        /// Mask atlas cell and quarter-turn count, computed by Rebuild and read by GenerateMesh.
        /// </summary>
        private Bitmask _maskIndex;
        private Bitmask _maskOrientation;

        private Mesh _mesh;

        private string _bridgePath;
        /// <summary>
        /// Bridge instances keyed by resource path. Entries are only ever added, so each path is
        /// instantiated at most once per tile.
        /// </summary>
        private Dictionary<string, GameObject> _bridgeObjectLookup = new Dictionary<string, GameObject>();

        private GameObject _currentBridgeObject;

        private MeshRenderer _rendererReference;
        private NavMeshObstacle _navMeshObstacleReference;
        #endregion
    }
}

/*
 * Builds the procedural mesh for one playground tile. Rebuild maps RoadConnection to a road mask
 * cell and rotation, then GenerateMesh writes a flat 3×3 top quad plus downward skirts on all four
 * sides. The top samples the ground atlas in uv, the rotated road mask in uv2 and a rotated 0–1
 * square in uv3. Bridge tiles show a spawned prefab instead, and water tiles get an empty mesh and
 * are flagged obstructed.
 */
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Playground {
	public class PlaygroundTile : MonoBehaviour {
		public float SkirtHeight = 1.0f;

		public TileType TileType;
		public RoadType RoadType;
		public RoadConnection RoadConnection;

		public bool TileLocked;
		public bool TileOccupied;
		public bool TileObstructed;

		private int _maskIndex;
		private int _maskOrientation;
		private bool _lastObstructed;

		private Mesh _mesh;

		private const float TILE_HALF_SIZE = 1.5f;

		/// <summary>
		/// One row per road connection bitmask 0–15: column 0 is the road mask cell, column 1 the
		/// number of quarter turns applied to it.
		/// </summary>
		private static int[,] BITMASK_CONVERSION = new int[,] {
			{6,0},
			{5,1},
			{5,0},
			{2,0},
			{5,3},
			{1,1},
			{2,3},
			{3,1},
			{5,2},
			{2,1},
			{1,0},
			{3,2},
			{2,2},
			{3,3},
			{3,0},
			{4,0},
		};
		private const int TEXTURE_ATLAS_COLUMNS_PER_ROW = 8;
		private const int TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW = 4;
		/// <summary>
		/// Each top UV rect is inset by 4% of a cell on every side, e.g. 0.125 × 0.04 = 0.005 in
		/// the ground atlas, keeping samples away from neighbouring cells.
		/// </summary>
		private const float TILE_UV_MARGIN_PERCENTAGE = 0.04f;

		private static string[] TILE_OBJECT_PATHS = new string[] {
			"Prefabs/Decorations/Item_WoodBridge",
		};

		private GameObject _tileObject;
		private MeshRenderer _renderer;

		/// <summary>
		/// Must run after TileType, RoadType or RoadConnection change, since GenerateMesh reads
		/// only the cached mask index and orientation. Example: (int)RoadType 2 and RoadConnection
		/// 5 give row {1,1}, so _maskIndex = 1 + (2 − 1) × 8 = 9 and _maskOrientation = 1.
		/// </summary>
		public void Rebuild() {
			//Modulo from 16 possible bitmasks found from TilePainterBuilding.cs (2^4 = 16)
			RoadConnection = (RoadConnection)((int)RoadConnection % 16);

			//Generate mask index and orientation
			if (RoadType == RoadType.NONE) {
				_maskIndex = 0;
				_maskOrientation = 0;
			} else {
				int maskOffset = ((int)RoadType - 1) * TEXTURE_ATLAS_COLUMNS_PER_ROW;
				_maskIndex = BITMASK_CONVERSION[(int)RoadConnection, 0] + maskOffset;
				_maskOrientation = BITMASK_CONVERSION[(int)RoadConnection, 1];
			}

			GenerateMesh();
		}

		/// <summary>
		/// A fresh Mesh is assigned before any early return, so bridge and water tiles end up with
		/// an empty mesh. TileObstructed is reset here and set again only for water.
		/// </summary>
		private void GenerateMesh() {
			_mesh = new Mesh();
			var filter = GetComponent<MeshFilter>();
			filter.sharedMesh = _mesh;

			TileObstructed = false;
			if (TileType == TileType.BRIDGE_TILE) {
				// The bridge prefab is instantiated once and reused on later rebuilds; it is
				// placed at the tile position but not parented to the tile.
				if (_tileObject == null) {
					_tileObject = Instantiate(
						Resources.Load<GameObject>(TILE_OBJECT_PATHS[0]),
						transform.position,
						Quaternion.identity
					);
				}

				_tileObject.SetGameObjectActive(true);
				return;
			}

			_tileObject.SetGameObjectActive(false);
			// Polluted types only break out to build a normal mesh, while water returns with no
			// geometry and marks the tile obstructed.
			switch (TileType) {
				case TileType.POLLUTED_TILE_1:
				case TileType.POLLUTED_TILE_2:
				case TileType.POLLUTED_TILE_3:
				case TileType.POLLUTED_TILE_4:
				case TileType.POLLUTED_TILE_5:
				case TileType.POLLUTED_TILE_6:
				case TileType.POLLUTED_TILE_7:
				case TileType.POLLUTED_TILE_8:
				case TileType.POLLUTED_TILE_9:
					break;
				case TileType.WATER:
					TileObstructed = true;
					return;
			}

			// Arrays hold 4 top vertices plus 16 per skirt segment, and 6 top indices plus 24 per
			// segment. SkirtHeight 1.5 gives 2 segments: 36 vertices and 54 indices.
			int skirtTileCount = (int)Mathf.Ceil(SkirtHeight);
			Vector3[] vertices = new Vector3[4 + (skirtTileCount * (4 * 4))];
			Vector2[] uvs = new Vector2[4 + (skirtTileCount * (4 * 4))];
			Vector2[] uv2s = new Vector2[4 + (skirtTileCount * (4 * 4))];
			Vector2[] uv3s = new Vector2[4 + (skirtTileCount * (4 * 4))];
			int[] triangles = new int[6 + (skirtTileCount * (6 * 4))];
			Vector3[] normals = new Vector3[4 + (skirtTileCount * (4 * 4))];

			Vector3 p1 = new Vector3(-TILE_HALF_SIZE, 0, -TILE_HALF_SIZE);
			Vector3 p2 = new Vector3(TILE_HALF_SIZE, 0, -TILE_HALF_SIZE);
			Vector3 p3 = new Vector3(TILE_HALF_SIZE, 0, TILE_HALF_SIZE);
			Vector3 p4 = new Vector3(-TILE_HALF_SIZE, 0, TILE_HALF_SIZE);

			vertices[0] = p1;
			vertices[1] = p2;
			vertices[2] = p3;
			vertices[3] = p4;

			// Cell column is TileType % 8, and the row is counted from the atlas top because v
			// grows upward. TileType 10 gives column 2 and row 6, so u spans 0.255–0.37 and v
			// spans 0.755–0.87.
			int textureOffsetX = ((int)TileType % TEXTURE_ATLAS_COLUMNS_PER_ROW);
			int textureOffsetY = (TEXTURE_ATLAS_COLUMNS_PER_ROW - 1) - ((int)TileType / TEXTURE_ATLAS_COLUMNS_PER_ROW);
			float tileUVSize = 1.0f / (float)TEXTURE_ATLAS_COLUMNS_PER_ROW;
			float uvTileSizeMargin = tileUVSize * (TILE_UV_MARGIN_PERCENTAGE);
			uvs[0] = new Vector2((tileUVSize * textureOffsetX) + uvTileSizeMargin, (tileUVSize * textureOffsetY) + uvTileSizeMargin);
			uvs[1] = new Vector2((tileUVSize * (textureOffsetX + 1)) - uvTileSizeMargin, (tileUVSize * textureOffsetY) + uvTileSizeMargin);
			uvs[2] = new Vector2((tileUVSize * (textureOffsetX + 1)) - uvTileSizeMargin, (tileUVSize * (textureOffsetY + 1)) - uvTileSizeMargin);
			uvs[3] = new Vector2((tileUVSize * textureOffsetX) + uvTileSizeMargin, (tileUVSize * (textureOffsetY + 1)) - uvTileSizeMargin);

			// Same lookup in the 4×4 mask atlas: _maskIndex 9 gives column 1 and row 3 − 2 = 1.
			int orientationOffsetX = _maskIndex % TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW;
			int orientationOffsetY = (TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW - 1) - ((int)_maskIndex / TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW);
			float tileOrientationUVSize = 1.0f / (float)TEXTURE_ATLAS_MASK_COLUMNS_PER_ROW;
			float tileOrientationUVSizeMargin = tileOrientationUVSize * (TILE_UV_MARGIN_PERCENTAGE);

			// Shifting which vertex receives each mask corner rotates the mask 90° per step; with
			// orientation 1, vertex 1 gets the corner normally on vertex 0.
			int order0 = _maskOrientation % 4; //Top Left
			int order1 = (1 + _maskOrientation) % 4; //Top Right
			int order2 = (2 + _maskOrientation) % 4; //Bottom Right
			int order3 = (3 + _maskOrientation) % 4; //Bottom Left
			uv2s[order0] = new Vector2(
				(tileOrientationUVSize * orientationOffsetX) + tileOrientationUVSizeMargin,
				(tileOrientationUVSize * orientationOffsetY) + tileOrientationUVSizeMargin
			);
			uv2s[order1] = new Vector2(
				(tileOrientationUVSize * (orientationOffsetX + 1)) - tileOrientationUVSizeMargin,
				(tileOrientationUVSize * orientationOffsetY) + tileOrientationUVSizeMargin
			);
			uv2s[order2] = new Vector2(
				(tileOrientationUVSize * (orientationOffsetX + 1)) - tileOrientationUVSizeMargin,
				(tileOrientationUVSize * (orientationOffsetY + 1)) - tileOrientationUVSizeMargin
			);
			uv2s[order3] = new Vector2(
				(tileOrientationUVSize * orientationOffsetX) + tileOrientationUVSizeMargin,
				(tileOrientationUVSize * (orientationOffsetY + 1)) - tileOrientationUVSizeMargin
			);

			uv3s[order0] = new Vector2(0, 0);
			uv3s[order1] = new Vector2(1, 0);
			uv3s[order2] = new Vector2(1, 1);
			uv3s[order3] = new Vector2(0, 1);

			// Indices 0-2-1 and 0-3-2 wind clockwise seen from above, which Unity treats as the
			// front face, matching the upward normals.
			triangles[0] = 0;
			triangles[1] = 2;
			triangles[2] = 1;

			triangles[3] = 0;
			triangles[4] = 3;
			triangles[5] = 2;

			normals[0] = Vector3.up;
			normals[1] = Vector3.up;
			normals[2] = Vector3.up;
			normals[3] = Vector3.up;

			int addedTiles = 4;
			int addedTri = 6;
			// Side i runs along p1→p2, p2→p3, p3→p4 or p4→p1, with normals back, right, forward
			// and left. Segments stack 3 units each, and the last covers only the remainder:
			// SkirtHeight 1.5 gives depthMultiplier 1 and then 0.5.
			for (int i = 0; i < 4; i++) {
				float remainingSkirtHeight = SkirtHeight;
				int depth = 0;

				while (remainingSkirtHeight > 0) {
					float depthMultiplier = remainingSkirtHeight > 1.0f ? 1.0f : remainingSkirtHeight;
					remainingSkirtHeight--;

					Vector3 f = p1;
					Vector3 s = p2;
					Vector3 formula = Vector3.back;
					switch (i) {
						case 1:
							f = p2;
							s = p3;
							formula = Vector3.right;
							break;
						case 2:
							f = p3;
							s = p4;
							formula = Vector3.forward;
							break;
						case 3:
							f = p4;
							s = p1;
							formula = Vector3.left;
							break;
					}

					// The top edge drops one full segment per earlier depth, and the bottom hangs
					// depthMultiplier × 3 below it. fEnd lies under s and sEnd under f, so
					// vertices run around the quad.
					f += (Vector3.down * TILE_HALF_SIZE * 2) * depth;
					s += (Vector3.down * TILE_HALF_SIZE * 2) * depth;

					Vector3 fEnd = s + (Vector3.down * TILE_HALF_SIZE * 2) * depthMultiplier;
					Vector3 sEnd = f + (Vector3.down * TILE_HALF_SIZE * 2) * depthMultiplier;

					vertices[addedTiles] = f;
					vertices[addedTiles + 1] = s;
					vertices[addedTiles + 2] = fEnd;
					vertices[addedTiles + 3] = sEnd;

					// Skirts use atlas cell 6 (column 6, top row) by default and cell 13 (column
					// 5, second row) for dark grass and polluted tiles.
					int skirtTextureIndex = 6;

					switch (TileType) {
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
							skirtTextureIndex = 13;
							break;
					}

					int skirtOffsetX = skirtTextureIndex % TEXTURE_ATLAS_COLUMNS_PER_ROW;
					int skirtOffsetY = (TEXTURE_ATLAS_COLUMNS_PER_ROW - 1) - skirtTextureIndex / TEXTURE_ATLAS_COLUMNS_PER_ROW;

					// v spans depthMultiplier of a cell with no margin, so a half-height segment
					// shows half the skirt texture instead of squashing it; the top edge gets the
					// higher v.
					uvs[addedTiles] = new Vector2(tileUVSize * skirtOffsetX, tileUVSize * (skirtOffsetY + depthMultiplier));
					uvs[addedTiles + 1] = new Vector2(tileUVSize * (skirtOffsetX + 1), tileUVSize * (skirtOffsetY + depthMultiplier));
					uvs[addedTiles + 2] = new Vector2(tileUVSize * (skirtOffsetX + 1), tileUVSize * skirtOffsetY);
					uvs[addedTiles + 3] = new Vector2(tileUVSize * skirtOffsetX, tileUVSize * skirtOffsetY);

					float skirtOrientationOffsetX = 0.1f;
					float skirtOrientationOffsetY = 0.9f;
					float skirtOriginationUVSize = 0.1f;

					uv2s[addedTiles] = new Vector2(skirtOrientationOffsetX, skirtOrientationOffsetY);
					uv2s[addedTiles + 1] = new Vector2(skirtOrientationOffsetX + skirtOriginationUVSize, skirtOrientationOffsetY);
					uv2s[addedTiles + 2] = new Vector2(skirtOrientationOffsetX + skirtOriginationUVSize, skirtOrientationOffsetY - skirtOriginationUVSize);
					uv2s[addedTiles + 3] = new Vector2(skirtOrientationOffsetX, skirtOrientationOffsetY - skirtOriginationUVSize);

					uv3s[addedTiles] = new Vector2(0, 0);
					uv3s[addedTiles + 1] = new Vector2(0, 0);
					uv3s[addedTiles + 2] = new Vector2(0, 0);
					uv3s[addedTiles + 3] = new Vector2(0, 0);


					triangles[addedTri] = (addedTiles);
					triangles[addedTri + 1] = (addedTiles + 1);
					triangles[addedTri + 2] = (addedTiles + 2);
					triangles[addedTri + 3] = (addedTiles);
					triangles[addedTri + 4] = (addedTiles + 2);
					triangles[addedTri + 5] = (addedTiles + 3);

					normals[addedTiles] = formula;
					normals[addedTiles + 1] = formula;
					normals[addedTiles + 2] = formula;
					normals[addedTiles + 3] = formula;

					addedTiles += 4;
					addedTri += 6;
					depth++;
				}
			}

			_mesh.vertices = vertices;
			_mesh.uv = uvs;
			_mesh.uv2 = uv2s;
			_mesh.uv3 = uv3s;
			_mesh.triangles = triangles;
			_mesh.normals = normals;
			_mesh.name = "generated_tile";
		}
	}
}

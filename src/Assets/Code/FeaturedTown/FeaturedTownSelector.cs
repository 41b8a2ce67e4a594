/*
 * Rebuilds a player's saved town in the current scene from a town blob fetched through a REST town
 * API by user id. Start keeps the object across scene loads and attaches the thread dispatcher. It
 * also brings a Cognito identity online, indexes the scene's tiles by coordinate key, collects its
 * areas and starts downloading the game config. LoadTown proceeds only once the identity is online
 * and the config has arrived. It runs the request through ThreadDispatcher and handles the result
 * in the completion callback. The callback deserializes the blob as JSON, destroys the previous
 * load's objects, reapplies tile state, spawns buildings, items, statues and gifts on their tiles
 * and sets area lock states. Every spawned prefab has its AvatarMonoBehaviour components removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Amazon;
using DraroZo.Avatar.Managers;
using DraroZo.Avatar.Utils;
using DraroZo.Playground;
using DraroZo.Services;
using DraroZo.Services.Rest.API.Api;
using DraroZo.Services.Rest.API.Model;
using DraroZo.Services.Shared;
using DraroZo.Services.Shared.Core;
using DraroZo.Services.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DraroZo.Avatar.FeaturedTown
{
    public partial class FeaturedTownSelector : AvatarMonoBehaviour
    {
        /*******************
         * CONTAINER CLASSES
         */
        private class SavedInstance
        {
            /// <summary>
            /// Mirrors the JSON layout of a saved town blob; LoadTown reads only some of these
            /// lists.
            /// </summary>
            public long UniqueId;

            public string OwnerId;
            public PlayerProfile OwnerProfile;

            public List<BuildingStateData> Buildings;
            public List<NPCStateData> NPCs;
            public List<ItemStateData> Items;
            public List<GiftStateData> Gifts;
            public List<StatueStateData> Statues;
            public List<SaleSlotStateData> SaleSlots;
            public List<SavedArea> Areas;
            public List<SavedTile> TileMap;
            public List<HarvestableStateData> Harvestables;
            public List<LootStateData> Loot;
            public List<CharacterStateData> Animals;

            /// <summary>
            /// Starts every list empty. JSON can still assign null to a list, so LoadTown
            /// null-checks each list it reads.
            /// </summary>
            public SavedInstance()
            {
                this.Buildings = new List<BuildingStateData>();
                this.NPCs = new List<NPCStateData>();
                this.Items = new List<ItemStateData>();
                this.Gifts = new List<GiftStateData>();
                this.Statues = new List<StatueStateData>();
                this.SaleSlots = new List<SaleSlotStateData>();
                this.Areas = new List<SavedArea>();
                this.TileMap = new List<SavedTile>();
                this.Harvestables = new List<HarvestableStateData>();
                this.Loot = new List<LootStateData>();
                this.Animals = new List<CharacterStateData>();
            }

            public void Clear()
            {
                this.Buildings.Clear();
                this.NPCs.Clear();
                this.Items.Clear();
                this.Statues.Clear();
                this.SaleSlots.Clear();
                this.Areas.Clear();
                this.TileMap.Clear();
                this.Harvestables.Clear();
                this.Loot.Clear();
                this.Animals.Clear();
            }
        }

        /// <summary>
        /// Saved state of one tile, located in the scene by formatting Coordinates with
        /// TileData.TILE_COORDINATE_FORMAT.
        /// </summary>
        public struct SavedTile
        {
            public SerializableVector2 Coordinates;
            public TileType Type;

            public RoadType Road;
            public RoadConnection Connection;

            public bool Locked;
            public bool Obstructed;
            public bool Polluted;
        }

        private struct SavedArea
        {
            public int AreaId;
            public bool Unlocked;
        }

        /// <summary>
        /// Chooses between the live and staging town API endpoints when the API client is first
        /// created.
        /// </summary>
        [SerializeField]
        private bool _loadFromLive;

        /// <summary>
        /// Together with _tileMapOrigin, converts world positions into tile coordinates.
        /// </summary>
        [SerializeField]
        private float _tileSize;

        [SerializeField]
        private Vector3 _tileMapOrigin;

        [SerializeField]
        private InputField _townIdIdentifierInput;

        [SerializeField]
        private Button _loadTownButton;

        private CognitoIDService _cognito;
        private TownApi _townApi;
        private TileMapController _tileMapController;
        /// <summary>
        /// Maps each scene tile's coordinate string to its tile, so saved coordinates can be
        /// resolved to world positions.
        /// </summary>
        private Dictionary<string, PlaygroundTile> _tiles;
        private List<FeaturedTownArea> _areas;
        private GameConfigurationWrapper _config;

        /// <summary>
        /// Created on the first load that reaches the callback, before any Spawn method adds to it.
        /// </summary>
        private List<GameObject> _spawnedObjects;

        /// <summary>
        /// These are defaults only; Unity's serialized inspector values replace them when the
        /// component is loaded.
        /// </summary>
        public FeaturedTownSelector()
        {
            this._tileSize = 3;
            this._tileMapOrigin = new Vector3(1, 0, -300);
        }

        /// <summary>
        /// ThreadDispatcher must be attached before LoadTown uses it. Config loading is
        /// asynchronous, so button presses before it finishes are ignored by LoadTown's guard.
        /// </summary>
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
            ThreadDispatcher.AttachToGameObject(gameObject);

            SetupCognito();
            LoadTilesAndAreas();
            StartCoroutine(LoadConfig());

            UIUtils.RemoveAllActions(_loadTownButton);
            UIUtils.AddAction(_loadTownButton, LoadTown);
        }

        /// <summary>
        /// UnityInitializer and the HTTP client choice are set before the Cognito service is
        /// created, so the AWS SDK uses UnityWebRequest from its first call.
        /// </summary>
        private void SetupCognito()
        {
            UnityInitializer.AttachToGameObject(gameObject);
            AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;

            _cognito = new CognitoIDService();
            _cognito.Initialize();
            _cognito.GoOnline();
        }

        /// <summary>
        /// Searches every root of the active scene. GetComponentsInChildren skips inactive objects
        /// by default, and two tiles that map to the same key leave only the later one.
        /// </summary>
        private void LoadTilesAndAreas()
        {
            var sceneRoots = SceneManager.GetActiveScene().GetRootGameObjects();

            _tiles = new Dictionary<string, PlaygroundTile>();
            _areas = new List<FeaturedTownArea>();

            var tiles = new List<PlaygroundTile>();

            foreach (var sceneRoot in sceneRoots)
            {
                tiles.AddRange(sceneRoot.GetComponentsInChildren<PlaygroundTile>());
                _areas.AddRange(sceneRoot.GetComponentsInChildren<FeaturedTownArea>());
            }

            foreach (var tile in tiles)
            {
                _tiles[ConvertWorldPosToTileCoordinateFormat(tile.transform.position)] = tile;
            }
        }

        private string ConvertWorldPosToTileCoordinateFormat(Vector3 position)
        {
            var coordinates = ConvertWorldPosToTileCoordinates(position);
            return string.Format(TileData.TILE_COORDINATE_FORMAT, coordinates.x, coordinates.y);
        }

        /// <summary>
        /// Divides each offset from the origin by the tile size and truncates toward zero. For
        /// example, with origin (1, 0, -300) and size 3, position (10, 0, -291) gives (9/3, 9/3) =
        /// (3, 3).
        /// </summary>
        private SerializableVector2i ConvertWorldPosToTileCoordinates(Vector3 position)
        {
            return new SerializableVector2i(
                (int) ((position.x - _tileMapOrigin.x) / _tileSize),
                (int) ((position.z - _tileMapOrigin.z) / _tileSize)
            );
        }

        /// <summary>
        /// Returns silently if the input is missing or empty, the identity is not online or the
        /// config has not loaded.
        /// </summary>
        private void LoadTown()
        {
            if (_townIdIdentifierInput == null || string.IsNullOrEmpty(_townIdIdentifierInput.text) || _cognito.Status != ServiceStatus.ONLINE || _config == null)
            {
                return;
            }

            Debug.Log("Cognito ID " + _cognito.Identifier);

            if (_townApi == null)
            {
                // The endpoint is fixed when the client is first created; changing _loadFromLive
                // afterwards has no effect on the cached _townApi.
                var url = _loadFromLive ? "https://town-api-live.example/A" : "https://town-api-staging.example/A";
                _townApi = new TownApi(url);
            }

            TownData townData = null;
            ThreadDispatcher.ExecuteThreadedAction(() =>
            {
                // Any '#' in the entered id becomes '_' before the request is made.
                var userId = _townIdIdentifierInput.text.Replace('#', '_');
                Debug.Log("Getting town for ID " + userId);
                townData = _townApi.TownUserIdGet(userId);
            }, () =>
            {
                // A missing town or blob does nothing, and the previous town's objects stay in
                // place.
                if (townData != null && townData.Blob != null)
                {
                    var jsonData = Encoding.UTF8.GetString(townData.Blob);

                    try
                    {
                        if (_spawnedObjects == null)
                        {
                            _spawnedObjects = new List<GameObject>();
                        }

                        // Objects from the previous load are destroyed first, so each load
                        // replaces the last instead of stacking on it.
                        foreach (var spawnedObject in _spawnedObjects)
                        {
                            DestroyImmediate(spawnedObject);
                        }
                        _spawnedObjects.Clear();

                        var data = JsonConvert.DeserializeObject<SavedInstance>(jsonData);

                        if (data.TileMap != null)
                        {
                            foreach (var tileData in data.TileMap)
                            {
                                // A saved coordinate with no scene tile throws
                                // KeyNotFoundException. The catch below logs it, and objects
                                // spawned before that point remain.
                                var tile = _tiles[string.Format(TileData.TILE_COORDINATE_FORMAT, tileData.Coordinates.x, tileData.Coordinates.y)];
                                tile.TileType = tileData.Type;
                                tile.RoadType = tileData.Road;
                                tile.RoadConnection = tileData.Connection;
                                tile.TileLocked = tileData.Locked;
                                tile.TileObstructed = tileData.Obstructed;

                                // Rebuild runs after all properties are set, so the tile refreshes
                                // once with its complete saved state.
                                tile.Rebuild();
                            }
                        }

                        if (data.Buildings != null)
                        {
                            foreach (var buildingData in data.Buildings)
                            {
                                // Each building sits at its origin tile's world position; its
                                // saved Rotation is passed as a count of quarter turns.
                                SpawnBuilding(buildingData.BuildingId, buildingData.Level, _tiles[string.Format(TileData.TILE_COORDINATE_FORMAT, buildingData.OriginTile.x, buildingData.OriginTile.y)].transform.position, (int) buildingData.Rotation);
                            }
                        }

                        if (data.Areas != null)
                        {
                            foreach (var area in data.Areas)
                            {
                                // Matched to the first scene area with the same AreaId; saved
                                // areas with no scene counterpart are skipped.
                                var match = _areas.FirstOrDefault(fa => fa.AreaId == area.AreaId);

                                if (match != null)
                                {
                                    match.SetLockedStatus(area.Unlocked);
                                }
                            }
                        }

                        if (data.Items != null)
                        {
                            foreach (var itemData in data.Items)
                            {
                                SpawnItem(itemData.ItemId, _tiles[string.Format(TileData.TILE_COORDINATE_FORMAT, itemData.TileCoordinate.x, itemData.TileCoordinate.y)].transform.position, (int) itemData.Rotation);
                            }
                        }

                        if (data.Statues != null)
                        {
                            // Statues use the same item lookup and placement as plain items, keyed
                            // by their ItemId.
                            foreach (var itemData in data.Statues)
                            {
                                SpawnItem(itemData.ItemId, _tiles[string.Format(TileData.TILE_COORDINATE_FORMAT, itemData.TileCoordinate.x, itemData.TileCoordinate.y)].transform.position, (int) itemData.Rotation);
                            }
                        }

                        if (data.Gifts != null)
                        {
                            foreach (var giftData in data.Gifts)
                            {
                                // Gifts carry only a tile position here; every one uses the same
                                // prefab.
                                SpawnGift(_tiles[string.Format(TileData.TILE_COORDINATE_FORMAT, giftData.TileCoordinate.x, giftData.TileCoordinate.y)].transform.position);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Failed to load Town, exception: " + e);
                    }
                }
            });
        }

        /// <summary>
        /// On a download error _config stays null and nothing retries, so LoadTown keeps returning
        /// early.
        /// </summary>
        private IEnumerator LoadConfig()
        {
            var configWWW = new WWW("https://cdn.example/avatar/staging/config.json");
            yield return configWWW;

            if (string.IsNullOrEmpty(configWWW.error))
            {
                _config = JsonConvert.DeserializeObject<GameConfigurationWrapper>(configWWW.text);
            }
        }

        /// <summary>
        /// Silently skips an unknown building id. A missing level yields null from GetLevel, which
        /// logs only under DebugAllFlag.
        /// </summary>
        private void SpawnBuilding(int id, int level, Vector3 position, int rotation)
        {
            if (_config == null || _config.BuildingData == null)
            {
                return;
            }

            var config = _config.BuildingData.FirstOrDefault(b => b.Id == id);
            if (config == null)
            {
                return;
            }

            var levelConfig = config.GetLevel(level);
            if (levelConfig != null)
            {
                // Rotates about the vertical axis by 90 degrees per step. For example, rotation 3
                // gives a 270-degree turn.
                var go = GameObjectUtils.InstantiateResource(levelConfig.PrefabPath, position, Quaternion.Euler(Vector3.up * 90 * rotation));
                _spawnedObjects.Add(go);

                // Removes every AvatarMonoBehaviour on the instance and its children, keeping the
                // prefab's other components.
                var avatarMonos = go.GetComponentsInChildren<AvatarMonoBehaviour>();
                foreach (var mono in avatarMonos)
                {
                    DestroyImmediate(mono);
                }
            }
        }

        /// <summary>
        /// Same pattern as SpawnBuilding but without levels: the item's own PrefabPath is
        /// instantiated.
        /// </summary>
        private void SpawnItem(int itemId, Vector3 position, int rotation)
        {
            if (_config == null || _config.ItemData == null)
            {
                return;
            }

            var config = _config.ItemData.FirstOrDefault(i => i.Id == itemId);
            if (config == null)
            {
                return;
            }

            var go = GameObjectUtils.InstantiateResource(config.PrefabPath, position, Quaternion.Euler(Vector3.up * 90 * rotation));
            _spawnedObjects.Add(go);

            var avatarMonos = go.GetComponentsInChildren<AvatarMonoBehaviour>();
            foreach (var mono in avatarMonos)
            {
                DestroyImmediate(mono);
            }
        }

        private void SpawnGift(Vector3 position)
        {
            // Uses a fixed prefab path and no rotation; this spawn does not depend on the loaded
            // config.
            var go = GameObjectUtils.InstantiateResource("NetworkedPrefabs/Decorations/MVP_Decoration_GiftBox", position, Quaternion.identity);
            _spawnedObjects.Add(go);

            var avatarMonos = go.GetComponentsInChildren<AvatarMonoBehaviour>();
            foreach (var mono in avatarMonos)
            {
                DestroyImmediate(mono);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // Jobs 4-12, the town and its buildings: place, speed up, upgrade, repair, move and destroy buildings; place, move and
    // pick up decorations; paint roads; unlock an area; decorate and collect a statue. Where a job's [Command] is sent, its
    // body (the server's part) is empty and the job ends there.
    [Collection("Game")]
    public class TownTests
    {
        private const int FOUNTAIN = 16, BROKEN_CAN_MINE = 36, BENCH = 700, PARTY_HAT = 800;

        private readonly GameFixture _game;

        public TownTests(GameFixture game)
        {
            _game = game;
        }

        private IInstanceService Town => _game.Service<IInstanceService>();

        private PlayerDataService Player => _game.Service<PlayerDataService>();

        private static GameManager Game => AvatarInitializer.Instance.GameManager;

        [Fact]
        public void PlacingABuildingSendsItsConstructionAndTheTownAddsIt()
        {
            List<TileData> grid = Tiles((3, 3));
            BuildingActionHandler handler = Game.BuildingActionHandler;
            Assert.True(handler.isLocalPlayer);
            Assert.Empty(Errors(() => handler.ConstructBuilding(FOUNTAIN, 0, grid, result => { })));

            // The local path (ConstructionInfoPanel): the cost leaves the inventory, the town adds the construction site.
            List<ItemTuple> cost = _game.Service<BaseGameConfigurationService>().GetBuilding(FOUNTAIN).GetLevel(1).RequiredItems;
            cost.ForEach(item => TopUp(item.Id, item.Value));
            Dictionary<int, int> stored = cost.ToDictionary(item => item.Id, item => Stored(item.Id));
            int fountains = Town.GetBuildingCount(FOUNTAIN);
            Assert.True(Player.RemoveItems(cost));
            BaseBuilding fountain = Construct(FOUNTAIN, BuildingStateIdentifier.UNDER_CONSTRUCTION, grid);

            Assert.Equal(fountains + 1, Town.GetBuildingCount(FOUNTAIN));
            Assert.True(fountain.StateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION));
            Assert.Equal(new SerializableVector2i(3, 3), fountain.StateData.OriginTile);
            Assert.True(_game.RunUntil(() => cost.All(item => Stored(item.Id) == stored[item.Id] - item.Value)));
        }

        [Fact]
        public void SpeedingUpAConstructionPaysGemsAndSendsTheInstantFinish()
        {
            BaseBuilding fountain = Construct(FOUNTAIN, BuildingStateIdentifier.UNDER_CONSTRUCTION, Tiles((0, 0)));
            BuildingUnderConstructionPanel panel = Panel<BuildingUnderConstructionPanel>();
            try
            {
                panel.SetBuildingInfo(fountain);
                int gems = Stored(ItemIdentifier.GEMS);
                int cost = fountain.TimeRemaining.ConvertTimeToGems();

                Assert.Empty(Errors(() => Click(panel, "_speedUpButton")));

                // The speed-up routine hides the timer as it sends the instant finish.
                Assert.False(panel.transform.Find("_timeRemainingLabel").gameObject.activeSelf);
                Assert.True(_game.RunUntil(() => Stored(ItemIdentifier.GEMS) == gems - cost));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
            }
        }

        [Fact]
        public void UpgradingHomePaysItsCostAndSendsTheUpgradeThenItsCompletion()
        {
            BaseBuilding home = ClientBuildings().Single(b => b.BuildingId == (int)BuildingIdentifier.HOME);
            ItemTuple cost = home.ConfigData.GetLevel(home.StateData.Level + 1).RequiredItems[0];
            TopUp(cost.Id, cost.Value);
            PanelManager panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
            UpgradeHomePanel panel = Panel<UpgradeHomePanel>(("_buildingUnlockPrefab", typeof(BuildingUnlockItem)));
            try
            {
                panel.Setup();
                panel.SetBuildingInfo(home);
                int stored = Stored(cost.Id);

                Assert.Empty(Errors(() => Click(panel, "_upgradeButton")));

                Assert.True(_game.RunUntil(() => Stored(cost.Id) == stored - cost.Value));
                Assert.Empty(Errors(() => Game.BuildingActionHandler.CompleteBuildingUpgrade(home)));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                Object.Destroy(panelManager.gameObject);
            }
        }

        [Fact]
        public void RepairingABrokenBuildingPaysItsItemsAndSendsTheRepair()
        {
            BrokenBuilding mine = (BrokenBuilding)Construct(BROKEN_CAN_MINE, BuildingStateIdentifier.IDLE, Tiles((4, 5), (5, 5), (4, 6), (5, 6)));
            foreach (ItemTuple item in mine.RequiredRepairItems)
            {
                TopUp(item.Id, item.Value);
            }
            Dictionary<int, int> stored = mine.RequiredRepairItems.ToDictionary(i => i.Id, i => Stored(i.Id));
            BrokenBuildingInfoPanel panel = Panel<BrokenBuildingInfoPanel>(("_costInfoItemPrefab", typeof(CostInfoItem)));
            try
            {
                panel.ShowInfo(mine);
                Click(panel, "_repairButton");

                Assert.True(_game.RunUntil(() => mine.RequiredRepairItems.All(i => Stored(i.Id) == stored[i.Id] - i.Value)));
                Assert.True(panel.StateSyncPending);
            }
            finally
            {
                Object.Destroy(panel.gameObject);
            }
        }

        [Fact]
        public void MovingABuildingUpdatesTheTownAndDestroyingItRemovesItWithARefund()
        {
            BaseBuilding fountain = Construct(FOUNTAIN, BuildingStateIdentifier.IDLE, Tiles((7, 0)));
            long uniqueId = fountain.UniqueId;

            // BuildingRepositionPanel.RepositionObject
            Town.UpdateBuilding(uniqueId, Tiles((7, 3)), CardinalRotationIdentifier.EAST);

            Assert.True(_game.RunUntil(() => Town.GetBuilding(uniqueId).OriginTile.Equals(new SerializableVector2i(7, 3))));
            Assert.Equal(CardinalRotationIdentifier.EAST, Town.GetBuilding(uniqueId).Rotation);

            int fountains = Town.GetBuildingCount(FOUNTAIN);
            int coins = Stored(ItemIdentifier.COINS);
            PanelManager panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
            DestroyBuildingPanel destroyPanel = Panel<DestroyBuildingPanel>();
            BuildingDestroyedPanel refundPanel = Panel<BuildingDestroyedPanel>();
            try
            {
                destroyPanel.SetBuildingInfo(fountain);
                Click(destroyPanel, "_confirmButton");
                // What the panel manager's BUILDING_DESTROYED panel is shown with.
                refundPanel.ShowRefundInfo(fountain.ConfigData.GetLevel(1), fountain.CenterPoint);

                Assert.True(_game.RunUntil(() => fountain == null));
                Assert.Equal(fountains - 1, Town.GetBuildingCount(FOUNTAIN));
                Assert.True(_game.RunUntil(() => Stored(ItemIdentifier.COINS) == coins + 50));
            }
            finally
            {
                Object.Destroy(destroyPanel.gameObject);
                Object.Destroy(refundPanel.gameObject);
                Object.Destroy(panelManager.gameObject);
            }
        }

        [Fact]
        public void ADecorationIsPlacedFromTheInventoryMovedAndPickedUp()
        {
            TopUp(BENCH, 1);
            int benches = Stored(BENCH);
            TileData tile = Town.GetTile(0, 3);

            // InventoryPanel.PlaceItem
            Assert.True(Player.RemoveItem(BENCH, 1));
            DecorationItem bench = Placed<DecorationItem>(() => Town.AddItem(BENCH, Player.LanroraTag, tile, new List<TileData> { tile }, CardinalRotationIdentifier.SOUTH));
            long uniqueId = bench.ItemStateData.UniqueId;
            Assert.Equal(BENCH, Town.GetItem(uniqueId).ItemId);
            Assert.Equal(benches - 1, Stored(BENCH));

            // ItemInfoPanel.RepositionObject
            Town.UpdateItem(uniqueId, Town.GetTile(1, 3), null, CardinalRotationIdentifier.NORTH);
            Assert.True(_game.RunUntil(() => Town.GetItem(uniqueId).TileCoordinate.Equals(new SerializableVector2i(1, 3))));

            ItemInfoPanel panel = Panel<ItemInfoPanel>();
            try
            {
                panel.ShowInfo(BENCH);
                panel.SetUniqueId(uniqueId);
                Click(panel, "_collectItemButton");

                Assert.True(_game.RunUntil(() => bench == null));
                Assert.Null(Town.GetItem(uniqueId));
                Assert.Equal(benches, Stored(BENCH));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
            }
        }

        [Fact]
        public void PaintingARoadAcrossWaterUpdatesTheTownsTilesSpendsTheRoadItemsAndBuildsABridge()
        {
            (int X, int Y)[] path = { (3, 7), (4, 7), (5, 7), (6, 7) };
            TopUp((int)ItemIdentifier.SAND_ROAD, path.Length);
            int roads = Stored(ItemIdentifier.SAND_ROAD);
            // The town scene's tile map and painting controller, with yellow grass, water and the sand road as paints.
            GameObject scene = new GameObject("TileMap");
            scene.SetActive(false);
            TileMapController map = scene.AddComponent<TileMapController>();
            JsonUtility.FromJsonOverwrite("{\"_tileSize\":1}", map);
            TilePaintingController painter = scene.AddComponent<TilePaintingController>();
            JsonUtility.FromJsonOverwrite("{\"_tiles\":[{\"SourceItem\":500,\"TileTypes\":[0],\"CoveredTileType\":0},{\"SourceItem\":240,\"TileTypes\":[3],\"CoveredTileType\":3}],\"_roads\":[{\"SourceItem\":235,\"RoadType\":1}]}", painter);
            scene.SetActive(true);
            GameObject bridge = null;
            try
            {
                foreach ((int x, int y) in path)
                {
                    GameObject tile = new GameObject("Tile", typeof(MeshFilter), typeof(MeshRenderer), typeof(RegisterTile));
                    tile.transform.SetParent(scene.transform);
                    tile.transform.position = map.GetWorldPos(x, y);
                }
                Assert.True(_game.RunUntil(() => path.All(t => map.GetTileGeneratorAt(t.X, t.Y) != null)));
                TileItemDragger dragger = new GameObject("Dragger").AddComponent<TileItemDragger>();
                dragger.transform.SetParent(scene.transform);

                painter.SetupPainting(ItemIdentifier.SAND_ROAD, dragger);
                foreach ((int x, int y) in path)
                {
                    dragger.transform.position = map.GetWorldPos(x, y);
                    dragger.UpdateDragPosition();
                }
                painter.StartCoroutine(painter.ApplyPainting());

                Assert.True(_game.RunUntil(() => !painter.StateSyncPending));
                Assert.All(path, t => Assert.Equal(RoadType.SAND, StoredTile(t.X, t.Y).RoadType));
                Assert.Equal(RoadConnection.WEST_EAST, StoredTile(4, 7).RoadConnection);
                Assert.True(_game.RunUntil(() => Stored(ItemIdentifier.SAND_ROAD) == roads - path.Length));
                // The water tile's generator rebuilds with a bridge.
                Assert.True(_game.RunUntil(() => (bridge = GameObject.Find("Item_WoodBridge(Clone)")) != null));
                Assert.Equal(map.GetWorldPos(6, 7), bridge.transform.position);
            }
            finally
            {
                Object.Destroy(scene);
                Object.Destroy(bridge);
            }
        }

        [Fact]
        public void TheExpansionAreaPopupSendsThePurchaseOfTheArea()
        {
            AreaConfigData area = _game.Service<BaseGameConfigurationService>().GetAreaData(2);
            Assert.False(Town.IsAreaUnlocked(area.Id));
            ExpansionAreaPopup popup = Panel<ExpansionAreaPopup>();
            try
            {
                PopupArgs args = new PopupArgs();
                args.IntArgs.Add(area.Id);
                popup.Setup(null, args);
                Assert.True(popup.transform.Find("_areaAvailableGroup").gameObject.activeSelf);
                Assert.Equal(area.UnlockCost.Value.ToString(), popup.transform.Find("_costLabel").GetComponent<TMPro.TextMeshProUGUI>().text);

                Assert.Empty(Errors(() => Click(popup, "_purchaseAreaButton")));
            }
            finally
            {
                Object.Destroy(popup.gameObject);
            }
        }

        [Fact]
        public void AStatueIsPlacedDecoratedAndCollected()
        {
            TopUp((int)ItemIdentifier.STATUE, 1);
            TopUp(PARTY_HAT, 1);
            int statues = Stored((int)ItemIdentifier.STATUE);
            int hats = Stored(PARTY_HAT);

            // InventoryPanel.PlaceItem, then StatueDecorationPanel.OnHatSelected
            Assert.True(Player.RemoveItem(ItemIdentifier.STATUE, 1));
            StatueItem statue = Placed<StatueItem>(() => Town.AddStatue(Player.LanroraTag, Town.GetTile(2, 3), CardinalRotationIdentifier.SOUTH));
            long uniqueId = statue.ItemStateData.UniqueId;

            Assert.True(statue.ChangeHat(PARTY_HAT));
            Assert.True(_game.RunUntil(() => Town.GetStatue(uniqueId).CurrentHatId == PARTY_HAT));
            Assert.True(_game.RunUntil(() => Stored(PARTY_HAT) == hats - 1));

            PanelManager panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
            StatueLandingPanel panel = Panel<StatueLandingPanel>();
            try
            {
                panel.ShowStatueInfo(statue);
                Click(panel, "_collectButton");

                Assert.True(_game.RunUntil(() => statue == null));
                Assert.Null(Town.GetStatue(uniqueId));
                Assert.True(_game.RunUntil(() => Stored(PARTY_HAT) == hats && Stored((int)ItemIdentifier.STATUE) == statues));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                Object.Destroy(panelManager.gameObject);
            }
        }

        #region Helpers

        private List<TileData> Tiles(params (int x, int y)[] coordinates) => coordinates.Select(c => Town.GetTile(c.x, c.y)).ToList();

        private static IEnumerable<BaseBuilding> ClientBuildings() => BaseBuilding.AllBuildings.Where(b => b.isClient && b.StateData != null);

        // The client copy of the item that the Town request places.
        private T Placed<T>(Action request) where T : BaseItem
        {
            Func<IEnumerable<T>> items = () => Object.FindObjectsOfType<T>().Where(i => i.isClient && i.ItemStateData != null);
            HashSet<long> known = items().Select(i => i.ItemStateData.UniqueId).ToHashSet();
            request();
            T item = null;
            Assert.True(_game.RunUntil(() => (item = items().FirstOrDefault(i => !known.Contains(i.ItemStateData.UniqueId))) != null));
            return item;
        }

        // The Town request that places a building (LevelInstanceService.AddBuilding), and the building's client copy.
        private BaseBuilding Construct(int buildingId, BuildingStateIdentifier state, List<TileData> tiles)
        {
            HashSet<long> known = ClientBuildings().Select(b => b.UniqueId).ToHashSet();
            Town.AddBuilding(buildingId, tiles, CardinalRotationIdentifier.SOUTH, state);
            BaseBuilding building = null;
            Assert.True(_game.RunUntil(() => (building = ClientBuildings().FirstOrDefault(b => b.BuildingId == buildingId && !known.Contains(b.UniqueId))) != null));
            return building;
        }

        // The amount of an item in the server's stored inventory.
        private int Stored(int itemId)
        {
            lock (_game.Server.Data.Sync)
            {
                return (int?)_game.Server.Data.PlayerState["Inventory"]?[itemId.ToString()] ?? 0;
            }
        }

        private int Stored(ItemIdentifier itemId) => Stored((int)itemId);

        // A tile of the server's stored town, as the game reads it.
        private TileData StoredTile(int x, int y)
        {
            lock (_game.Server.Data.Sync)
            {
                JObject saved = _game.Server.Data.TownList("TileMap").OfType<JObject>()
                    .Single(t => (int)t["Coordinates"]["x"] == x && (int)t["Coordinates"]["y"] == y);
                return new TileData(saved["Type"].ToObject<TileType>(), x, y)
                {
                    RoadType = saved["Road"].ToObject<RoadType>(),
                    RoadConnection = saved["Connection"].ToObject<RoadConnection>()
                };
            }
        }

        // Makes sure that the player holds at least that amount of an item (through PlayerDataService).
        private void TopUp(int itemId, int amount)
        {
            int missing = amount - Player.GetItemCount(itemId);
            if (missing > 0)
            {
                Player.AddItem(itemId, missing);
                Assert.True(_game.RunUntil(() => Player.GetItemCount(itemId) >= amount));
            }
        }

        // A panel as its prefab makes it: its widget fields (buttons, labels, groups) filled with blank child objects
        // named after the fields, and the item prefabs that it instantiates given as (field, component type).
        private static T Panel<T>(params (string Field, Type Component)[] prefabs) where T : Component
        {
            GameObject template = new GameObject(typeof(T).Name);
            template.SetActive(false);
            T panel = template.AddComponent<T>();
            foreach ((string field, Type type) in prefabs)
            {
                GameObject prefab = new GameObject(field);
                prefab.SetActive(false);
                prefab.transform.SetParent(template.transform);
                Component item = prefab.AddComponent(type);
                JsonUtility.FromJsonOverwrite("{\"" + field + "\":{\"instanceID\":" + item.GetInstanceID() + "}}", panel);
            }
            GameObject clone = Object.Instantiate(template);
            Object.DestroyImmediate(template);
            clone.SetActive(true);
            return clone.GetComponent<T>();
        }

        private static void Click(Component panel, string buttonField) => panel.transform.Find(buttonField).GetComponent<Button>().onClick.Invoke();

        // Runs the action and returns the errors that the game logged meanwhile.
        private static List<string> Errors(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
                console.Write(log.ToString());
            }
            return log.ToString().Split('\n').Where(line => line.StartsWith("Error:") || line.StartsWith("Exception:")).ToList();
        }

        #endregion
    }
}

/*
 * Drives the town's client code through its handlers and panels, then checks the result both on
 * the client (Town, Player, scene objects) and in the server's stored data read through the
 * fixture. Each test builds the UI it needs with Arrange and presses buttons by field name. It
 * then pumps frames with RunUntil until the server's side catches up, since stored amounts change
 * only some frames after a request. Where a server reply would not come on its own, the test plays
 * it by calling the Rpc or TargetInvoke method itself. Items and stored objects a test changes are
 * put back in finally blocks, because one running game is shared by every test of the "Game"
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // The town and its buildings: place, speed up, upgrade, repair, move and destroy buildings; place, move and
    // pick up decorations; paint roads; unlock an area; decorate and collect a statue. Where a job's [Command] is sent, its
    // body (the server's part) is empty and the job ends there.
    [Collection("Game")]
    public class TownTests
    {
        /// <summary>
        /// Building and item ids from the loaded config; each must exist there, since the tests
        /// look up their levels, costs and counts by these values.
        /// </summary>
        private const int FOUNTAIN = 16, BROKEN_CAN_MINE = 36, BENCH = 700, PARTY_HAT = 800, TIKI_MASK = 850, BUILDER_HUT = 1003;

        /// <summary>
        /// One fixture for the whole "Game" collection, so state left behind by one test is what
        /// the next one starts from.
        /// </summary>
        private readonly GameFixture _game;

        public TownTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void PlacingABuildingSendsItsConstructionAndTheTownAddsIt()
        {
            // A one-tile footprint at (3, 3); the origin check below expects exactly this
            // coordinate.
            List<TileData> grid = Tiles((3, 3));
            BuildingActionHandler handler = Game.BuildingActionHandler;
            Assert.True(handler.isLocalPlayer);
            // Only checks that sending the request logs no error or exception; nothing is awaited
            // from it.
            Assert.Empty(Errors(() => handler.ConstructBuilding(FOUNTAIN, 0, grid, result => { })));

            // The local path (ConstructionInfoPanel): the cost leaves the inventory, the town adds the construction site.
            List<ItemTuple> cost = Config.GetBuilding(FOUNTAIN).GetLevel(1).RequiredItems;
            // TopUp makes sure each cost item is held, so RemoveItems cannot fail for lack of
            // stock.
            cost.ForEach(item => TopUp(item.Id, item.Value));
            // Server amounts before payment, keyed by item id; the last check expects each to drop
            // by exactly its cost, e.g. 10 stored and a cost of 4 must end at 6.
            Dictionary<int, int> stored = cost.ToDictionary(item => item.Id, item => _game.ServerItem(item.Id));
            int fountains = Town.GetBuildingCount(FOUNTAIN);
            Assert.True(Player.RemoveItems(cost));
            BaseBuilding fountain = _game.Construct<BaseBuilding>(FOUNTAIN, BuildingStateIdentifier.UNDER_CONSTRUCTION, grid);

            Assert.Equal(fountains + 1, Town.GetBuildingCount(FOUNTAIN));
            Assert.True(fountain.StateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION));
            Assert.Equal(new SerializableVector2i(3, 3), fountain.StateData.OriginTile);
            // The removal reaches the server's store a few frames later, hence the polling rather
            // than a direct assert.
            Assert.True(_game.RunUntil(() => cost.All(item => _game.ServerItem(item.Id) == stored[item.Id] - item.Value)));
        }

        [Fact]
        public void SpeedingUpAConstructionPaysGemsAndSendsTheInstantFinish()
        {
            // The construction starts at tile (0, 0) under construction, so the panel offers the
            // speed-up button.
            BaseBuilding fountain = _game.Construct<BaseBuilding>(FOUNTAIN, BuildingStateIdentifier.UNDER_CONSTRUCTION, Tiles((0, 0)));
            BuildingUnderConstructionPanel panel = Arrange<BuildingUnderConstructionPanel>();
            try
            {
                panel.SetBuildingInfo(fountain);
                int gems = _game.ServerItem(ItemIdentifier.GEMS);
                // The price is read before the press, from the same time left the panel converts,
                // so it matches what the speed-up charges.
                int cost = fountain.TimeRemaining.ConvertTimeToGems();

                Assert.Empty(Errors(() => Press(panel, "_speedUpButton")));

                // The speed-up routine hides the timer as it sends the instant finish.
                Assert.False(Shown(panel, "_timeRemainingLabel"));
                // Only the gem balance is compared, since the finish itself is left to the server.
                Assert.True(_game.RunUntil(() => _game.ServerItem(ItemIdentifier.GEMS) == gems - cost));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
            }
        }

        [Fact]
        public void ANewBuildingWithTheBuilderBusyFreesItForTheGemsOfItsTimeLeft()
        {
            // The town comes with the hut busy on a construction, as the server stores it.
            long target = _game.Construct<BaseBuilding>(FOUNTAIN, BuildingStateIdentifier.UNDER_CONSTRUCTION, Tiles((1, 0))).UniqueId;
            JObject storedHut = _game.Stored(d => d.FindInTown("Buildings", BUILDER_HUT));
            // A copy of the hut as stored now, kept so the finally block can put it back idle.
            JObject idleHut = _game.Stored(d => (JObject)storedHut.DeepClone());
            // Stored runs the lambda on the server's stored data and returns its value, so lambdas
            // that only write return a dummy 0.
            _game.Stored(d =>
            {
                storedHut["CurrentState"] = (int)BuildingStateIdentifier.OPERATING;
                storedHut["StateStartTimes"] = new JObject { [((int)BuildingStateIdentifier.OPERATING).ToString()] = DateTime.UtcNow.ToString("o") };
                // State info is keyed by the identifier's number as a string, with the target
                // building's UniqueId as value.
                storedHut["StateInfo"] = new JObject { [((int)StateInfoIdentifier.BUILD_TARGET).ToString()] = target };
                return 0;
            });
            // Leaving for another instance and coming home reloads the town from the store, so the
            // client now sees the hut busy.
            _game.Travel(() => Town.ChangeInstance("common"));
            _game.Travel(Town.ChangeToHomeInstance);
            BuilderBuilding hut = ClientBuilding<BuilderBuilding>(BUILDER_HUT);
            // The server's copy of the target syncs its time left.
            TimeSpan timeLeft = TimeSpan.FromMinutes(30);
            // The private tick field is set on the server's copy, and the synced time left then
            // reaches the client, which the next line waits for.
            Set(ServerCopy<BaseBuilding>(ClientBuilding<BaseBuilding>(target)), "_timeRemainingTicks", timeLeft.Ticks);
            Assert.True(_game.RunUntil(() => hut.GetTimeUntilFree() == timeLeft));
            // The gem price of freeing the hut, computed from the same 30 minutes the hut reports.
            int cost = timeLeft.ConvertTimeToGems();
            Config.GetBuilding(FOUNTAIN).GetLevel(1).RequiredItems.ForEach(item => TopUp(item.Id, item.Value));
            // The player is left with no gems, so the first free-builder press must be refused;
            // the old amount is given back in finally.
            int gems = TakeAll((int)ItemIdentifier.GEMS);
            // Counts fountains in the stored town, so placements are judged by what the server
            // saved and not by the client.
            Func<int> fountains = () => _game.Stored(d => d.TownList("Buildings").Count(b => (int)b["BuildingId"] == FOUNTAIN));
            int placed = fountains();

            // The town scene's tile map and render camera, the panels, and the construction panel with its ghost.
            GameObject scene = new GameObject("TileMap");
            TileMapController map = scene.AddComponent<TileMapController>();
            // A tile size of 1 makes world positions follow tile coordinates, so the drop point
            // below maps onto tile (2, 0).
            JsonUtility.FromJsonOverwrite("{\"_tileSize\":1}", map);
            // Tagged "RenderCamera" and parented under the tile map, so it goes when the scene
            // object is destroyed.
            new GameObject("RenderCamera", typeof(Camera)) { tag = "RenderCamera" }.transform.SetParent(scene.transform);
            PanelManager panels = AddPanelManager((PanelViewIdentifier.FREE_BUILDER, "Prefabs/UI/Panels/FreeBuilderPanel"));
            ConstructionInfoPanel construction = Arrange<ConstructionInfoPanel>(("_ghostIndicatorPrefab", Arrange<GhostIndicator>(scene.transform)),
                ("_requiredItemGroups", new[] { Arrange<IconWithText>(scene.transform), Arrange<IconWithText>(scene.transform) }));
            try
            {
                // The player drags the fountain's ghost onto a free tile and confirms it: no hut is idle.
                construction.ShowConstructionInfo(FOUNTAIN);
                construction.SetGhostState(DragAndDropGhostStateIdentifier.DRAGGING_GHOST);
                // The drag ends on tile (2, 0), which the stored origin check further down expects
                // as x = 2.
                DragAndDropInput drag = new DragAndDropInput { LastWorldHit = new RaycastHit { point = map.GetWorldPos(2, 0) } };
                construction.OnGhostIndicatorDragAndDropUpdated(drag);
                construction.OnGhostIndicatorDragAndDropEnded(drag);
                Press(construction, "_constructBuildingButton");
                // With the builder busy, confirming opens the free-builder panel instead of
                // placing the building.
                FreeBuilderPanel free = (FreeBuilderPanel)panels.CurrentPanel;
                Assert.Equal(cost.ToString(), Label(free, "_costLabel"));

                // Too few gems: the button is refused.
                Press(free, "_freeBuilderButton");
                Assert.False(Widget<UnityEngine.UI.Button>(free, "_freeBuilderButton").interactable);
                // Seventy frames leave room for any stray request to reach the store before the
                // count is compared.
                UnityEngine.PlayerLoop.RunFrames(70);
                Assert.Equal(placed, fountains());

                // With the gems: they are paid, the target's instant finish is sent and the new construction asked for.
                TopUp((int)ItemIdentifier.GEMS, cost);
                int held = _game.ServerItem(ItemIdentifier.GEMS);
                // The construction is confirmed again, since the refused attempt ended that flow.
                Press(construction, "_constructBuildingButton");
                Press(free, "_freeBuilderButton");
                Assert.True(_game.RunUntil(() => _game.ServerItem(ItemIdentifier.GEMS) == held - cost));
                Assert.True(_game.RunUntil(() => fountains() == placed + 1));
                // The last stored building is the new fountain; its origin x shows where the ghost
                // was dropped.
                Assert.Equal(2, _game.Stored(d => (int)d.TownList("Buildings").Last()["OriginTile"]["x"]));
                // The server confirms the instant finish: the builder is free.
                Call(Game.BuildingActionHandler, "TargetInvokeInstantFinishCallback", null, true);
                // After the success callback the hut no longer holds a build target.
                Assert.False(hut.StateData.GetStateInfo(StateInfoIdentifier.BUILD_TARGET, out long _));
            }
            finally
            {
                Object.Destroy(Get<GhostIndicator>(construction, "_ghostIndicator").gameObject);
                Object.Destroy(construction.gameObject);
                Object.Destroy(scene);
                DestroyPanels(panels);
                // Gives back at least the gems held before the test.
                TopUp((int)ItemIdentifier.GEMS, gems);
                // The stored hut is overwritten with its idle copy so later tests find it free.
                _game.Stored(d => { storedHut.Replace(idleHut); return 0; });
                // The client copy is switched back to idle as well, from whatever state it ended
                // in.
                Call(hut, "RpcChangeBuildingState", (int)hut.StateData.CurrentState, (int)BuildingStateIdentifier.IDLE, DateTime.UtcNow.Ticks, true, false);
            }
        }

        [Fact]
        public void UpgradingHomePaysItsCostAndSendsTheUpgradeThenItsCompletion()
        {
            // The home is a single client building, which Single also checks.
            BaseBuilding home = ClientBuildings().Single(b => b.BuildingId == (int)BuildingIdentifier.HOME);
            // Only the first required item of the next level is topped up and checked.
            ItemTuple cost = home.ConfigData.GetLevel(home.StateData.Level + 1).RequiredItems[0];
            TopUp(cost.Id, cost.Value);
            PanelManager panelManager = AddPanelManager();
            // The unlock prefab is given as a component type, which Arrange resolves for the
            // panel's list.
            UpgradeHomePanel panel = Arrange<UpgradeHomePanel>(("_buildingUnlockPrefab", typeof(BuildingUnlockItem)));
            UpgradeHomeCompletePanel complete = Arrange<UpgradeHomeCompletePanel>(("_buildingUnlockPrefab", typeof(BuildingUnlockItem)));
            // The home's state before the test, restored in finally.
            BuildingStateIdentifier state = home.StateData.CurrentState;
            try
            {
                panel.Setup();
                panel.SetBuildingInfo(home);
                int stored = _game.ServerItem(cost.Id);

                Assert.Empty(Errors(() => Press(panel, "_upgradeButton")));

                // The upgrade's cost reaches the server's store a few frames after the press.
                Assert.True(_game.RunUntil(() => _game.ServerItem(cost.Id) == stored - cost.Value));

                // The server's part: the upgrade is done. The completion panel's OK sends the completion and awaits its answer.
                Call(home, "RpcChangeBuildingState", (int)state, (int)BuildingStateIdentifier.UPGRADE_COMPLETE, DateTime.UtcNow.Ticks, true, false);
                complete.Setup();
                complete.SetBuildingInfo(home);
                // The completion panel shows the home's current level.
                Assert.Equal(home.StateData.Level.ToString(), Label(complete, "_currentLevelLabel"));
                Press(complete, "_okButton");
                // A stored completion callback shows the completion was sent and its reply is
                // still awaited.
                Assert.NotNull(Get<Action>(Game.BuildingActionHandler, "_completeBuildingUpgradeCallback"));
            }
            finally
            {
                // The home goes back to its old state, and the pending completion callback is
                // invoked with a null connection so later tests do not find it waiting.
                Call(home, "RpcChangeBuildingState", (int)home.StateData.CurrentState, (int)state, DateTime.UtcNow.Ticks, true, false);
                Call(Game.BuildingActionHandler, "TargetInvokeCompleteBuildingUpgradeCallback", (NetworkConnection)null);
                Object.Destroy(panel.gameObject);
                Object.Destroy(complete.gameObject);
                DestroyPanels(panelManager);
            }
        }

        [Fact]
        public void RepairingABrokenBuildingAfterARefusalPaysItsItemsAndSendsTheRepair()
        {
            // The broken mine covers a 2x2 block of tiles from (4, 5) to (5, 6).
            BrokenBuilding mine = _game.Construct<BrokenBuilding>(BROKEN_CAN_MINE, BuildingStateIdentifier.IDLE, Tiles((4, 5), (5, 5), (4, 6), (5, 6)));
            ItemTuple planks = mine.RequiredRepairItems.Single(i => i.Id == (int)ItemIdentifier.PLANKS);
            int held = Player.GetItemCount(planks.Id);
            // Leaves the player one plank short: with 12 held and 10 needed, 3 are removed and 9
            // remain.
            if (held >= planks.Value)
            {
                Assert.True(Player.RemoveItem(planks.Id, held - planks.Value + 1));
                // Waits until the client's count shows the removal before the panel reads it.
                Assert.True(_game.RunUntil(() => Player.GetItemCount(planks.Id) < planks.Value));
            }
            // A bare panel manager, there for the not-enough-resources panel the refusal asks for.
            PanelManager panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
            BrokenBuildingInfoPanel panel = Arrange<BrokenBuildingInfoPanel>(("_costInfoItemPrefab", typeof(CostInfoItem)));
            try
            {
                panel.ShowInfo(mine);
                // A plank short: refused (the not-enough-resources panel is asked for).
                Press(panel, "_repairButton");
                PlayerLoop.RunFrames(1);
                // No state sync is pending, so nothing was sent for the refused press.
                Assert.False(panel.StateSyncPending);

                // With the items (the planks held before), the next press repairs.
                TopUp(planks.Id, Math.Max(held, planks.Value));
                foreach (ItemTuple item in mine.RequiredRepairItems)
                {
                    TopUp(item.Id, item.Value);
                }
                // Stored amounts just before the paying press, compared after it item by item.
                Dictionary<int, int> stored = mine.RequiredRepairItems.ToDictionary(i => i.Id, i => _game.ServerItem(i.Id));
                Press(panel, "_repairButton");

                Assert.True(_game.RunUntil(() => mine.RequiredRepairItems.All(i => _game.ServerItem(i.Id) == stored[i.Id] - i.Value)));
                // The accepted press leaves a state sync pending on the panel.
                Assert.True(panel.StateSyncPending);
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                Object.Destroy(panelManager.gameObject);
            }
        }

        [Fact]
        public void MovingABuildingUpdatesTheTownAndDestroyingItRemovesItWithARefund()
        {
            // An idle fountain on tile (7, 0), moved three tiles down the y axis below.
            BaseBuilding fountain = _game.Construct<BaseBuilding>(FOUNTAIN, BuildingStateIdentifier.IDLE, Tiles((7, 0)));
            long uniqueId = fountain.UniqueId;

            // BuildingRepositionPanel.RepositionObject
            Town.UpdateBuilding(uniqueId, Tiles((7, 3)), CardinalRotationIdentifier.EAST);

            // The town's record updates only after the server answers, so the new origin is
            // polled.
            Assert.True(_game.RunUntil(() => Town.GetBuilding(uniqueId).OriginTile.Equals(new SerializableVector2i(7, 3))));
            Assert.Equal(CardinalRotationIdentifier.EAST, Town.GetBuilding(uniqueId).Rotation);

            // Building count and coins before the destroy, compared once the building is gone.
            int fountains = Town.GetBuildingCount(FOUNTAIN);
            int coins = _game.ServerItem(ItemIdentifier.COINS);
            PanelManager panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
            DestroyBuildingPanel destroyPanel = Arrange<DestroyBuildingPanel>();
            BuildingDestroyedPanel refundPanel = Arrange<BuildingDestroyedPanel>();
            try
            {
                destroyPanel.SetBuildingInfo(fountain);
                Press(destroyPanel, "_confirmButton");
                // What the panel manager's BUILDING_DESTROYED panel is shown with.
                refundPanel.ShowRefundInfo(fountain.ConfigData.GetLevel(1), fountain.CenterPoint);

                // Unity's equality treats a destroyed object as null, so this waits for the client
                // copy to be destroyed.
                Assert.True(_game.RunUntil(() => fountain == null));
                Assert.Equal(fountains - 1, Town.GetBuildingCount(FOUNTAIN));
                // The coin balance must rise by 50 from its value before the destroy.
                Assert.True(_game.RunUntil(() => _game.ServerItem(ItemIdentifier.COINS) == coins + 50));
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
            // At least one bench is held, so the removal below cannot fail.
            TopUp(BENCH, 1);
            int benches = _game.ServerItem(BENCH);
            TileData tile = Town.GetTile(0, 3);

            // InventoryPanel.PlaceItem
            Assert.True(Player.RemoveItem(BENCH, 1));
            // Placed waits for the new client bench that the Town request creates and returns it.
            DecorationItem bench = Placed<DecorationItem>(() => Town.AddItem(BENCH, Player.LanroraTag, tile, new List<TileData> { tile }, CardinalRotationIdentifier.SOUTH));
            long uniqueId = bench.ItemStateData.UniqueId;
            Assert.Equal(BENCH, Town.GetItem(uniqueId).ItemId);
            Assert.Equal(benches - 1, _game.ServerItem(BENCH));

            // ItemInfoPanel.RepositionObject
            Town.UpdateItem(uniqueId, Town.GetTile(1, 3), null, CardinalRotationIdentifier.NORTH);
            Assert.True(_game.RunUntil(() => Town.GetItem(uniqueId).TileCoordinate.Equals(new SerializableVector2i(1, 3))));

            ItemInfoPanel panel = Arrange<ItemInfoPanel>();
            try
            {
                panel.ShowInfo(BENCH);
                panel.SetUniqueId(uniqueId);
                Press(panel, "_collectItemButton");

                // Collecting destroys the client bench and removes it from the town.
                Assert.True(_game.RunUntil(() => bench == null));
                Assert.Null(Town.GetItem(uniqueId));
                // The bench goes back into the inventory, returning the count to what it was
                // before placing.
                Assert.Equal(benches, _game.ServerItem(BENCH));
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
            // One road item for each of the four path tiles.
            TopUp((int)ItemIdentifier.SAND_ROAD, path.Length);
            int roads = _game.ServerItem(ItemIdentifier.SAND_ROAD);
            // The town scene's tile map and painting controller, with yellow grass, water and the sand road as paints.
            GameObject scene = new GameObject("TileMap");
            // The object is inactive while its components are added and their fields overwritten;
            // Unity defers Awake on an inactive object, so they start with this setup once it is
            // activated.
            scene.SetActive(false);
            TileMapController map = scene.AddComponent<TileMapController>();
            JsonUtility.FromJsonOverwrite("{\"_tileSize\":1}", map);
            TilePaintingController painter = scene.AddComponent<TilePaintingController>();
            // The paint lists are given as serialized fields; the ids in them are used as they
            // stand.
            JsonUtility.FromJsonOverwrite("{\"_tiles\":[{\"SourceItem\":500,\"TileTypes\":[0],\"CoveredTileType\":0},{\"SourceItem\":240,\"TileTypes\":[3],\"CoveredTileType\":3}],\"_roads\":[{\"SourceItem\":235,\"RoadType\":1}]}", painter);
            scene.SetActive(true);
            GameObject bridge = null;
            try
            {
                foreach ((int x, int y) in path)
                {
                    // Each path tile gets a scene object carrying RegisterTile at its world
                    // position; the next wait checks a tile generator exists for each.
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
                    // Moving the dragger over each tile in turn adds it to the painted path.
                    dragger.UpdateDragPosition();
                }
                // ApplyPainting is a coroutine, so it must run on the painter and is driven by the
                // frames RunUntil pumps.
                painter.StartCoroutine(painter.ApplyPainting());

                Assert.True(_game.RunUntil(() => !painter.StateSyncPending));
                Assert.All(path, t => Assert.Equal(RoadType.SAND, StoredTile(t.X, t.Y).RoadType));
                // Tile (4, 7) has path neighbours on both sides in x, so its stored connection
                // joins west and east.
                Assert.Equal(RoadConnection.WEST_EAST, StoredTile(4, 7).RoadConnection);
                // Road items are spent one per tile, four in all.
                Assert.True(_game.RunUntil(() => _game.ServerItem(ItemIdentifier.SAND_ROAD) == roads - path.Length));
                // The water tile's generator rebuilds with a bridge.
                Assert.True(_game.RunUntil(() => (bridge = GameObject.Find("Item_WoodBridge(Clone)")) != null));
                // The bridge stands at tile (6, 7).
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
            // Area 2 must still be locked, since the popup only offers areas that can be bought.
            AreaConfigData area = Config.GetAreaData(2);
            Assert.False(Town.IsAreaUnlocked(area.Id));
            ExpansionAreaPopup popup = Arrange<ExpansionAreaPopup>();
            try
            {
                PopupArgs args = new PopupArgs();
                args.IntArgs.Add(area.Id);
                bool closed = false;
                // The close callback sets the flag, which shows the popup's own close path ran.
                popup.Setup(() => closed = true, args);
                Assert.True(Shown(popup, "_areaAvailableGroup"));
                // The cost label shows the area's unlock cost value.
                Assert.Equal(area.UnlockCost.Value.ToString(), Label(popup, "_costLabel"));

                Press(popup, "_purchaseAreaButton");

                // The server's answer to the purchase: refused, the popup stays for another try; bought, it closes.
                Call(Game.GameStateActionHandler, "TargetInvokePurchaseAreaCallback", null, false);
                Assert.True(popup.gameObject.activeSelf);
                // A successful purchase closes the popup and calls the close callback.
                Call(Game.GameStateActionHandler, "TargetInvokePurchaseAreaCallback", null, true);
                Assert.False(popup.gameObject.activeSelf);
                Assert.True(closed);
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
            // The player is left with no hats or masks so the first attempts are refused; the old
            // amounts are given back in finally.
            int hats = TakeAll(PARTY_HAT), masks = TakeAll(TIKI_MASK);
            int statues = _game.ServerItem((int)ItemIdentifier.STATUE);

            // InventoryPanel.PlaceItem, then StatueDecorationPanel.OnHatSelected/OnMaskSelected: a hat or mask that the
            // player does not own is not put on, an owned one is (and comes back when the statue is collected).
            Assert.True(Player.RemoveItem(ItemIdentifier.STATUE, 1));
            // The statue item was taken from the inventory just before, as when placing from it.
            StatueItem statue = Placed<StatueItem>(() => Town.AddStatue(Player.LanroraTag, Town.GetTile(2, 3), CardinalRotationIdentifier.SOUTH));
            long uniqueId = statue.ItemStateData.UniqueId;
            // Neither the hat nor the mask is held, so both changes are refused.
            Assert.False(statue.ChangeHat(PARTY_HAT));
            Assert.False(statue.ChangeMask(TIKI_MASK));

            TopUp(PARTY_HAT, 1);
            Assert.True(statue.ChangeHat(PARTY_HAT));
            // The stored statue records the new hat once the server answers.
            Assert.True(_game.RunUntil(() => Town.GetStatue(uniqueId).CurrentHatId == PARTY_HAT));
            // Putting on the hat takes it out of the inventory.
            Assert.True(_game.RunUntil(() => _game.ServerItem(PARTY_HAT) == 0));

            PanelManager panelManager = new GameObject("PanelManager").AddComponent<PanelManager>();
            StatueLandingPanel panel = Arrange<StatueLandingPanel>();
            try
            {
                panel.ShowStatueInfo(statue);
                Press(panel, "_collectButton");

                Assert.True(_game.RunUntil(() => statue == null));
                Assert.Null(Town.GetStatue(uniqueId));
                // Collecting returns the hat and the statue, so the hat count is back to one and
                // the statue count to its value before placing.
                Assert.True(_game.RunUntil(() => _game.ServerItem(PARTY_HAT) == 1 && _game.ServerItem((int)ItemIdentifier.STATUE) == statues));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                Object.Destroy(panelManager.gameObject);
                // Gives back at least the hats and masks held before the test.
                TopUp(PARTY_HAT, hats);
                TopUp(TIKI_MASK, masks);
            }
        }

        #region Helpers

        /// <summary>
        /// Only client copies whose state has arrived; server copies in the same process are
        /// skipped.
        /// </summary>
        private static IEnumerable<BaseBuilding> ClientBuildings() => BaseBuilding.AllBuildings.Where(b => b.isClient && b.StateData != null);

        // The client copy of the item that the Town request places.
        private T Placed<T>(Action request) where T : BaseItem
        {
            // Client copies of T that already have item state, read again on each call.
            Func<IEnumerable<T>> items = () => Object.FindObjectsOfType<T>().Where(i => i.isClient && i.ItemStateData != null);
            // Ids known before the request, so the new item is the first id not in this set.
            HashSet<long> known = items().Select(i => i.ItemStateData.UniqueId).ToHashSet();
            request();
            T item = null;
            // Polls until a client item with an unknown id appears, and keeps it in item.
            Assert.True(_game.RunUntil(() => (item = items().FirstOrDefault(i => !known.Contains(i.ItemStateData.UniqueId))) != null));
            return item;
        }

        // A tile of the server's stored town, as the game reads it.
        private TileData StoredTile(int x, int y) => _game.Stored(d =>
        {
            // Single throws unless exactly one stored tile has these coordinates.
            JObject saved = d.TownList("TileMap").OfType<JObject>().Single(t => (int)t["Coordinates"]["x"] == x && (int)t["Coordinates"]["y"] == y);
            // Builds the tile from the stored type, road and connection so the asserts can read
            // them as the game does.
            return new TileData(saved["Type"].ToObject<TileType>(), x, y)
            {
                RoadType = saved["Road"].ToObject<RoadType>(),
                RoadConnection = saved["Connection"].ToObject<RoadConnection>()
            };
        });

        // Makes sure that the player holds at least that amount of an item (through PlayerDataService).
        private void TopUp(int itemId, int amount)
        {
            // The server's answers to earlier changes first, so that what is missing is counted from the stored amount.
            Assert.True(_game.RunUntil(() => Player.GetItemCount(itemId) == _game.ServerItem(itemId)));
            // Example: holding 3 and needing 5 adds 2; holding 7 adds nothing and nothing is taken
            // away.
            int missing = amount - Player.GetItemCount(itemId);
            if (missing > 0)
            {
                Player.AddItem(itemId, missing);
                // Waits until the client's count reflects the addition.
                Assert.True(_game.RunUntil(() => Player.GetItemCount(itemId) >= amount));
            }
        }

        // Takes every one of an item from the player (through PlayerDataService); returns how many they held.
        private int TakeAll(int itemId)
        {
            // The count is read from the client, which may lag behind the server's store.
            int held = Player.GetItemCount(itemId);
            if (held > 0)
            {
                Assert.True(Player.RemoveItem(itemId, held));
                // Waits for the client's count to reach zero before returning.
                Assert.True(_game.RunUntil(() => Player.GetItemCount(itemId) == 0));
            }
            return held;
        }

        // Runs the action and returns the errors that the game logged meanwhile.
        private static List<string> Errors(Action action) =>
            Logged(action).Split('\n').Where(line => line.StartsWith("Error:") || line.StartsWith("Exception:")).ToList();

        #endregion
    }
}

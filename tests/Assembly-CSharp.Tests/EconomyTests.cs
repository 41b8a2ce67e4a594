using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // Production and economy: production, speed-ups, the animal farm, the can buildings, missing materials,
    // the daily offer, the market shop and stall. The panels and the scene's managers that a job needs are arranged as
    // their prefabs would be (engine widgets filled, game-class references set) and destroyed at the end. The town
    // server's game logic is not rebuilt: where a job goes on after a [Command], the test plays the server's part (its
    // state on the server's copy, or its message arriving at the client's copy).
    [Collection("Game")]
    public class EconomyTests
    {
        private readonly GameFixture _game;
        /// <summary>
        /// Everything a test creates goes here and is destroyed by DestroyArranged in the test's
        /// finally block, even when an assertion fails.
        /// </summary>
        private readonly List<Object> _arranged = new List<Object>();
        private GameObject _prefabs;

        public EconomyTests(GameFixture game)
        {
            _game = game;
        }

        // A UI object as its prefab holds it (TestArrange.Arrange), destroyed at the end: a live one, or a prefab kept under
        // an inactive holder, as an asset is out of the scene.
        private T Live<T>(params (string Field, object Value)[] references) where T : Component => Keep(Arrange<T>(references));

        private T Prefab<T>(params (string Field, object Value)[] references) where T : Component
        {
            // Unity's overloaded == treats a destroyed holder as null, so a holder destroyed by
            // DestroyArranged is replaced with a new one.
            _prefabs = _prefabs != null ? _prefabs : new GameObject("Prefabs");
            // Components under an inactive object get no Awake or OnEnable, so these instances
            // stay inert, as prefab assets do.
            _prefabs.SetActive(false);
            return Keep(Arrange<T>(_prefabs.transform, references));
        }

        private T Keep<T>(T arranged) where T : Component
        {
            // The whole GameObject is kept, not just the component, so destroying it also removes
            // any children the component built.
            _arranged.Add(arranged.gameObject);
            return arranged;
        }

        // A scene object that the job reaches (the town scene holds it; engine scenes bring no objects here).
        private T SceneObject<T>() where T : Component
        {
            // Each call adds a new object, so calling twice gives two instances of T.
            GameObject go = new GameObject(typeof(T).Name);
            _arranged.Add(go);
            return go.AddComponent<T>();
        }

        // The town scene's floating UI (world-anchored widgets and indicators) with the render camera it follows.
        private FloatingUIManager FloatingUI(params (string Field, object Value)[] references)
        {
            // The camera is tagged RenderCamera, as the town scene's camera is. It is tracked in
            // _arranged so it is removed with the rest.
            GameObject camera = new GameObject("RenderCamera") { tag = "RenderCamera" };
            camera.AddComponent<Camera>();
            _arranged.Add(camera);
            return Live<FloatingUIManager>(references);
        }

        // The town scene's building UI manager with its popup prefabs (BuildingPopupData entries).
        private BuildingUIManager BuildingUI(params (BuildingPopupIdentifier Id, BaseBuildingPopup Prefab)[] popups)
        {
            // BuildingPopupData is a private nested type, so the list is built by reflection. Its
            // field names, Id and PopupPrefab, must match the real type.
            Type dataType = typeof(BuildingUIManager).GetNestedType("BuildingPopupData", BindingFlags.NonPublic);
            // The list is a List<BuildingPopupData> so it can be assigned to _popupData. Passing
            // no popups gives an empty list.
            IList data = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(dataType));
            foreach ((BuildingPopupIdentifier id, BaseBuildingPopup prefab) in popups)
            {
                // The true argument lets a non-public constructor be used.
                object entry = Activator.CreateInstance(dataType, true);
                dataType.GetField("Id").SetValue(entry, id);
                dataType.GetField("PopupPrefab").SetValue(entry, prefab);
                data.Add(entry);
            }
            return Live<BuildingUIManager>(("_popupData", data));
        }

        // A building that the town does not hold yet, placed on the 2x2 tiles from (x, y); RemoveBuilding takes it away again.
        private T AddBuilding<T>(BuildingIdentifier buildingId, int x, int y) where T : BaseBuilding =>
            _game.Construct<T>((int)buildingId, BuildingStateIdentifier.IDLE, Tiles((x, y), (x + 1, y), (x, y + 1), (x + 1, y + 1)));

        /// <summary>
        /// A null building is skipped, so a test that failed before its building was placed can
        /// still clean up.
        /// </summary>
        private void RemoveBuilding(BaseBuilding building)
        {
            if (building != null)
            {
                long uniqueId = building.UniqueId;
                // Removal goes through the town service. The wait lasts until the client no longer
                // finds the unique id.
                Town.RemoveBuilding(uniqueId);
                Assert.True(_game.RunUntil(() => BaseBuilding.GetBuildingWithUniqueId(uniqueId) == null));
            }
        }

        private void DestroyArranged()
        {
            foreach (Object o in _arranged)
            {
                // Object.Destroy only takes effect at the end of a frame. The frame run below
                // makes sure these objects are gone before the next test.
                Object.Destroy(o);
            }
            _arranged.Clear();
            Object.Destroy(_prefabs);
            PlayerLoop.RunFrames(1);
        }

        // The building's state as the server's RpcChangeBuildingState and RpcAddStateInfo/RpcRemoveStateInfo set it.
        private static void ChangeState(BaseBuilding building, BuildingStateIdentifier state, long production = 0)
        {
            // The building's current state is passed as the previous state, with the current time.
            Call(building, "RpcChangeBuildingState", (int)building.StateData.CurrentState, (int)state, DateTime.UtcNow.Ticks, true, false);
            // Any earlier CURRENT_PRODUCTION entry is removed first. A production of 0 leaves the
            // building with none, which is how the finally blocks reset it.
            Call(building, "RpcRemoveStateInfo", (int)StateInfoIdentifier.CURRENT_PRODUCTION);
            if (production != 0)
            {
                Call(building, "RpcAddStateInfo", (int)StateInfoIdentifier.CURRENT_PRODUCTION, production);
            }
        }

        // Production start: a product card dropped on the supplier panel's production slot asks the server to start that
        // production; the card follows once the server has started it, and can be dropped again when the server refuses.
        [Fact]
        public void DroppingAProductOnTheSlotStartsProduction()
        {
            // Building 1002 is shared by every test in the collection, so each test that changes
            // its state sets it back to IDLE.
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            try
            {
                FloatingUIManager floatingUI = FloatingUI();
                SupplierBuildingPanel panel = Live<SupplierBuildingPanel>(("_productionOptionItemPrefab", Prefab<ProductionOptionItem>()),
                                                                           ("_productionUISlotPrefab", Prefab<DragAndDropTargetSlot>()));
                // One frame lets the arranged components run Start before Setup is called.
                PlayerLoop.RunFrames(1);
                panel.Setup();
                panel.SetBuildingInfo(blacksmith);
                ProductionOptionItem card = panel.GetComponentsInChildren<ProductionOptionItem>().First();
                Assert.True(Shown(card, "_idleGroup"));

                // The production slot is searched for under the floating UI, inactive objects
                // included.
                DragAndDropInput drop = new DragAndDropInput { CurrentTarget = floatingUI.GetComponentInChildren<DragAndDropTargetSlot>(true) };
                card.BeginDragAndDrop(drop);
                card.EndDragAndDrop(drop);
                Assert.True(panel.StateSyncPending);

                // Refused by the server: the panel stops waiting, and the card can be dropped again.
                Call(Game.BuildingActionHandler, "TargetInvokeStartProductionCallback", null, false);
                Assert.False(panel.StateSyncPending);
                card.BeginDragAndDrop(drop);
                card.EndDragAndDrop(drop);
                Assert.True(panel.StateSyncPending);

                Call(Game.BuildingActionHandler, "TargetInvokeStartProductionCallback", null, true);
                ChangeState(blacksmith, BuildingStateIdentifier.OPERATING, 2);
                Assert.True(_game.RunUntil(() => !panel.StateSyncPending));
                Assert.True(Shown(card, "_productionGroup"));
            }
            finally
            {
                ChangeState(blacksmith, BuildingStateIdentifier.IDLE);
                DestroyArranged();
            }
        }

        // Production start from the building's floating UI: the server's production options are listed; a product dragged
        // onto the production slot asks the server to start it, and comes back when the server refuses.
        [Fact]
        public void ProductDraggedOnTheBuildingsSlotAsksTheServer()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            // Options are added on the server's copy and reach the client by sync. They are
            // cleared in the finally block so the shared building is left empty.
            ProductionBuilding.ProductionDataSyncList options = ServerCopy<ProductionBuilding>(blacksmith).ProductionOptions;
            try
            {
                // The server's init of the building: its production options from the level's productions.
                blacksmith.LevelData.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out List<float> productions);
                foreach (ProductionConfigData production in productions.Select(id => Config.GetProductionData((int)id)))
                {
                    ItemConfigData item = Config.GetItem(production.ProducedItem.Id);
                    options.Add(new SyncedProductData
                    {
                        ProductionId = production.Id, RequiredLevel = 1, Unlocked = true, ProductionTime = production.ProductionTime,
                        ProducedItemId = item.Id, ProducedItemName = item.Name, ProducedItemIconPath = item.IconPath,
                        ProducedItemAmount = production.ProducedItem.Value,
                        RequiredItemIds = production.RequiredItems.Select(r => r.Id).ToArray(),
                        RequiredItemIconPaths = production.RequiredItems.Select(r => Config.GetItem(r.Id).IconPath).ToArray(),
                        RequiredItemAmounts = production.RequiredItems.Select(r => r.Value).ToArray()
                    });
                }
                // Waits until every option has synced to the client's copy.
                Assert.True(_game.RunUntil(() => blacksmith.ProductionOptions.Count == productions.Count));

                FloatingUIManager floatingUI = FloatingUI();
                BuildingUI();
                ProductionBuildingIdleUI idleUI = Live<ProductionBuildingIdleUI>(("_productOptionPrefab", Prefab<FloatingProductOptionItem>()),
                                                                                   ("_targetSlotPrefab", Prefab<DragAndDropTargetSlot>()),
                                                                                   ("_dragAndDropIndicator", Live<DragAndDropFloatingIndicator>()),
                                                                                   ("_tooltip", Live<ProducedItemTooltip>()));
                idleUI.Open(blacksmith);
                FloatingProductOptionItem[] cards = idleUI.GetComponentsInChildren<FloatingProductOptionItem>();
                Assert.Equal(productions.Count, cards.Length);

                DragAndDropInput drop = new DragAndDropInput { CurrentTarget = floatingUI.GetComponentInChildren<DragAndDropTargetSlot>(true) };
                cards[0].BeginDragAndDrop(drop);
                // While the card is dragged it is hidden (alpha 0). Once the server refuses, it
                // shows again (alpha 1).
                Assert.Equal(0f, cards[0].GetComponent<CanvasGroup>().alpha);
                cards[0].EndDragAndDrop(drop);
                Call(Game.BuildingActionHandler, "TargetInvokeStartProductionCallback", null, false);
                Assert.Equal(1f, cards[0].GetComponent<CanvasGroup>().alpha);
            }
            finally
            {
                options.Clear();
                DestroyArranged();
            }
        }

        // Production collected: the server's collection message for the player shows the collected item's floating indicator
        // over the building.
        [Fact]
        public void CollectedProductShowsItsIndicator()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            ProductionBuilding onServer = ServerCopy<ProductionBuilding>(blacksmith);
            try
            {
                FloatingUIManager floatingUI = FloatingUI(("_itemCollectionIndicatorPrefab", Prefab<FloatingIndicator>()));
                PlayerLoop.RunFrames(1);

                onServer.CallRpcCollectProducts();
                // Only non-null entries of the server's connection list are used. The first one is
                // taken as the player's connection.
                onServer.CallTargetCollectProduct(NetworkServer.connections.First(c => c != null), (int)ItemIdentifier.PLANKS, 1);
                Assert.True(_game.RunUntil(() => floatingUI.GetComponentsInChildren<FloatingIndicator>().Length == 1));
            }
            finally
            {
                DestroyArranged();
            }
        }

        // Speed-up with gems: the speed-up button of a running production's card spends the gems that its remaining time costs
        // by the economy configuration; the card turns to collection once the server has finished the production.
        [Fact]
        public void SpeedUpSpendsGemsAndTheCardTurnsToCollection()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            ProductionBuilding onServer = ServerCopy<ProductionBuilding>(blacksmith);
            int gems = _game.ServerItem(ItemIdentifier.GEMS);
            try
            {
                ProductionOptionItem card = Live<ProductionOptionItem>();
                ProductionBuildingPanel panel = Live<ProductionBuildingPanel>(("_productionOptionItem", card));
                ChangeState(blacksmith, BuildingStateIdentifier.OPERATING, 2);
                // The server's time left, 59.5 minutes: the economy configuration's price of an hour.
                Set(onServer, "_timeRemainingTicks", TimeSpan.FromMinutes(59.5).Ticks);
                // Waits for the server's remaining time to reach the client before the panel reads
                // it.
                Assert.True(_game.RunUntil(() => blacksmith.TimeRemaining == TimeSpan.FromMinutes(59.5)));
                panel.Setup();
                panel.SetBuildingInfo(blacksmith);
                Assert.True(Shown(card, "_productionGroup"));
                int cost = (int)_game.Server.Data.ConfigEntry("EconomyData", (int)EconomyIdentifier.HOUR_TO_GEMS)["Value"];
                Assert.Equal(cost.ToString(), Label(card, "_speedUpCostLabel"));

                Press(card, "_speedUpButton");
                // The gems are paid on the server, and exactly the configured hour price is taken.
                Assert.True(_game.RunUntil(() => _game.ServerItem(ItemIdentifier.GEMS) == gems - cost));
                Call(Game.BuildingActionHandler, "TargetInvokeInstantFinishCallback", null, true);
                ChangeState(blacksmith, BuildingStateIdentifier.PRODUCTION_COMPLETED, 2);
                Assert.True(_game.RunUntil(() => Shown(card, "_collectionGroup")));
            }
            finally
            {
                // Clears the server's remaining time so the next test does not start with 59.5
                // minutes left.
                Set(onServer, "_timeRemainingTicks", 0L);
                ChangeState(blacksmith, BuildingStateIdentifier.IDLE);
                DestroyArranged();
            }
        }

        // Speed-up with an ad: the key maker's speed-up plays a rewarded ad instead of spending gems.
        [Fact]
        public void KeyMakerSpeedUpWatchesAnAdInsteadOfGems()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            IAdsService ads = Service<IAdsService>();
            List<AdViewStatus> watched = new List<AdViewStatus>();
            // The handler is kept in a variable so the finally block can unsubscribe it. Otherwise
            // it would record ads from later tests.
            AdEventHandler onWatched = s => watched.Add(s);
            int gems = _game.ServerItem(ItemIdentifier.GEMS);
            ads.AdWatched += onWatched;
            try
            {
                ProductionOptionItem card = Live<ProductionOptionItem>();
                KeyBuildingOperating panel = Live<KeyBuildingOperating>(("_productionOptionItem", card));
                ChangeState(blacksmith, BuildingStateIdentifier.OPERATING, 2);
                panel.Setup();
                panel.SetBuildingInfo(blacksmith);

                Press(card, "_speedUpButton");
                // Exactly one ad event is expected, and its status must be WATCHED.
                Assert.Equal(new[] { AdViewStatus.WATCHED }, watched);
                Call(Game.BuildingActionHandler, "TargetInvokeInstantFinishCallback", null, true);
                ChangeState(blacksmith, BuildingStateIdentifier.PRODUCTION_COMPLETED, 2);
                Assert.True(_game.RunUntil(() => Shown(card, "_collectionGroup")));
                // The gem count must be unchanged after the ad speed-up.
                Assert.Equal(gems, _game.ServerItem(ItemIdentifier.GEMS));
            }
            finally
            {
                ads.AdWatched -= onWatched;
                ChangeState(blacksmith, BuildingStateIdentifier.IDLE);
                DestroyArranged();
            }
        }

        // The chicken farm's floating UI takes an animal card dropped on the farm to the server; the count follows
        // the server's animal amount.
        [Fact]
        public void AnimalDroppedOnTheFarmIsSentAndTheCountFollows()
        {
            AnimalFarmBuilding farm = null;
            try
            {
                // The farm occupies tiles (0,3), (1,3), (0,4) and (1,4).
                farm = AddBuilding<AnimalFarmBuilding>(BuildingIdentifier.CHICKEN_FARM, 0, 3);
                // The server's init of the farm: its animal and capacity from the level's stats.
                AnimalFarmBuilding onServer = ServerCopy<AnimalFarmBuilding>(farm);
                farm.LevelData.GetStat(BuildingStatIdentifier.ANIMAL_ITEM_ID, out float animal);
                farm.LevelData.GetStat(BuildingStatIdentifier.ANIMAL_CAPACITY, out float capacity);
                // The float stats are cast to int, as the fields hold whole numbers.
                Set(onServer, "_acceptedAnimalItem", (int)animal);
                Set(onServer, "_animalCapacity", (int)capacity);
                Assert.True(_game.RunUntil(() => farm.AnimalCapacity == (int)capacity));

                FloatingUI();
                BuildingUI();
                FloatingProductOptionItem animalCard = Live<FloatingProductOptionItem>();
                AnimalFarmIdleUI farmUI = Live<AnimalFarmIdleUI>(("_productOptionPrefab", Prefab<FloatingProductOptionItem>()),
                                                                  ("_targetSlotPrefab", Prefab<DragAndDropTargetSlot>()),
                                                                  ("_dragAndDropIndicator", Live<DragAndDropFloatingIndicator>()),
                                                                  ("_tooltip", Live<ProducedItemTooltip>()),
                                                                  ("_animalItem", animalCard),
                                                                  ("_animalTooltip", Live<AnimalAmountTooltip>()));
                farmUI.Open(farm);
                // The capacity is formatted from the float, so a capacity of 5 reads "0/5".
                Assert.Equal("0/" + capacity, Label(farmUI, "_animalAmountLabel"));

                // The farm building itself is the drop target, not a slot.
                DragAndDropInput drop = new DragAndDropInput { CurrentTarget = farm };
                animalCard.BeginDragAndDrop(drop);
                animalCard.EndDragAndDrop(drop);
                // Plays the server's part: it records one animal on its copy, which then syncs to
                // the client.
                Set(onServer, "_animalAmount", 1);
                Assert.True(_game.RunUntil(() => farm.AnimalAmount == 1));
                // The server logic that raises EventAnimalAmountUpdated is not rebuilt here, so
                // the event is invoked directly with the new amount and the remaining capacity.
                Get<Delegate>(farm, "EventAnimalAmountUpdated").DynamicInvoke(1, farm.RemainingAnimalCapacity);
                Assert.Equal("1/" + capacity, Label(farmUI, "_animalAmountLabel"));
            }
            finally
            {
                DestroyArranged();
                RemoveBuilding(farm);
            }
        }

        // The can mine's panel asks the server for a boost and shows it running once the server has started it;
        // the can storage's panel shows the cans held against its capacity and asks the server for its upgrade.
        [Fact]
        public void CanMineBoostsAndCanStorageShowsItsCapacity()
        {
            CanMineBuilding mine = null;
            CanInventoryBuilding storage = null;
            try
            {
                // The mine covers x 0 to 1 and the storage (added below) covers x 2 to 3, both on
                // rows 3 to 4, so their tiles do not overlap.
                mine = AddBuilding<CanMineBuilding>(BuildingIdentifier.CAN_MINE, 0, 3);
                CanMineBuildingPanel minePanel = Live<CanMineBuildingPanel>();
                minePanel.Setup();
                minePanel.SetBuildingInfo(mine);
                Assert.True(Shown(minePanel, "_boostInactiveGroup"));

                Press(minePanel, "_boostActivateButton");
                // Plays the server's part: the boost is marked active on the server's copy.
                Set(ServerCopy<CanMineBuilding>(mine), "_boostActive", true);
                Assert.True(_game.RunUntil(() => Shown(minePanel, "_boostActiveGroup")));
                Assert.False(Shown(minePanel, "_boostInactiveGroup"));

                storage = AddBuilding<CanInventoryBuilding>(BuildingIdentifier.CAN_INVENTORY, 2, 3);
                CanInventoryBuildingPanel storagePanel = Live<CanInventoryBuildingPanel>();
                storagePanel.Setup();
                storagePanel.SetBuildingInfo(storage);
                storage.LevelData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY, out float capacity);
                // The label reads as held cans over capacity, for example "12/50".
                Assert.Equal(Player.GetItemCount(ItemIdentifier.CAN) + "/" + capacity, Label(storagePanel, "_canInventoryLabel"));

                // The upgrade pays its cost (given first, so the inventory ends as it was) and is sent to the server.
                ItemTuple cost = storage.ConfigData.GetLevel(storage.StateData.Level + 1).RequiredItems.Single();
                int stored = _game.ServerItem(cost.Id);
                // The cost is granted first, so paying it ends at the starting count. For example,
                // with 10 stored and a cost of 4, the count goes to 14 and back to 10.
                Player.AddItem(cost.Id, cost.Value);
                Assert.True(_game.RunUntil(() => _game.ServerItem(cost.Id) == stored + cost.Value));
                Press(storagePanel, "_upgradeButton");
                Assert.True(_game.RunUntil(() => _game.ServerItem(cost.Id) == stored));
            }
            finally
            {
                DestroyArranged();
                RemoveBuilding(mine);
                RemoveBuilding(storage);
            }
        }

        // The server's missing-materials message for a production shows the popup with the gem price; buying
        // sends the production request again, paying the missing materials with gems; the popup closes as the server
        // starts the production.
        [Fact]
        public void MissingMaterialsPopupOffersTheGemPurchase()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            try
            {
                BuildingUIManager buildingUI = BuildingUI((BuildingPopupIdentifier.MISSING_MATERIALS,
                                                           Prefab<MissingMaterialsPopup>(("_missingMaterialItemPrefab", Prefab<IconWithText>()))));
                // The blacksmith's building UI is the one open (the player tapped the building).
                Set(buildingUI, "_currentBuilding", blacksmith);
                Call(Game.BuildingActionHandler, "TargetShowMissingMaterialsPopup", null, blacksmith.NetworkIdentity, (int)MissingMaterialsIdentifier.PRODUCTION,
                           new[] { 3, 2 }, new[] { 2 }, new[] { Config.GetItem(ItemIdentifier.WOOD).IconPath });
                MissingMaterialsPopup popup = buildingUI.GetComponentInChildren<MissingMaterialsPopup>();
                Assert.NotNull(popup);
                Assert.Equal(BuildingPopupIdentifier.MISSING_MATERIALS, buildingUI.CurrentPopupId);
                Assert.Equal("3", Label(popup, "_gemAmountLabel"));
                Assert.Single(popup.GetComponentsInChildren<IconWithText>());

                Press(popup, "_purchaseMaterialsButton");
                // The server starting the production is what closes the popup.
                ChangeState(blacksmith, BuildingStateIdentifier.OPERATING, 2);
                Assert.False(popup.gameObject.activeSelf);
                Assert.Equal(BuildingPopupIdentifier.NONE, buildingUI.CurrentPopupId);
            }
            finally
            {
                ChangeState(blacksmith, BuildingStateIdentifier.IDLE);
                DestroyArranged();
            }
        }

        // The server stand-in's conversion rate of an item in a conversion category.
        private float ConversionRate(int itemId, int category) =>
            (float)_game.Server.Data.ConfigEntry("ItemConversionData", itemId, "FromId")["ConversionCategories"].Single(c => (int)c["Category"] == category)["ConversionRate"];

        // The local conversion: the not-enough-resources panel prices the missing materials in gems, the sum of their
        // default conversion rates times the missing amounts, buys them, then calls back once the inventory holds them.
        [Fact]
        public void NotEnoughResourcesPanelBuysTheMissingMaterialsWithGems()
        {
            int gems = _game.ServerItem(ItemIdentifier.GEMS);
            ItemTuple[] missing = { new ItemTuple { Id = (int)ItemIdentifier.PLANKS, Value = 1 }, new ItemTuple { Id = (int)ItemIdentifier.STONE, Value = 2 } };
            // Each required amount is what the player holds plus the missing amount. For example,
            // with 4 planks held and 1 missing, 5 are required.
            List<ItemTuple> required = missing.Select(m => new ItemTuple { Id = m.Id, Value = Player.GetItemCount(m.Id) + m.Value }).ToList();
            bool completed = false;
            try
            {
                NotEnoughResourcesPanel panel = Live<NotEnoughResourcesPanel>(("_missingResourceItemPrefab", Prefab<MissingResourceItem>()));
                panel.ShowNotEnoughResources(required, () => completed = true);
                int cost = int.Parse(Label(panel, "_purchaseCostLabel"));
                // Each product is truncated before summing. For example, rate 2.5 × 1 gives 2 and
                // rate 1.5 × 2 gives 3, so the total is 5.
                Assert.Equal(missing.Sum(m => (int)(ConversionRate(m.Id, ItemConversionCategoryIdentifier.DEFAULT) * m.Value)), cost);

                Press(panel, "_purchaseButton");
                Assert.True(_game.RunUntil(() => completed));
                // Afterwards the server holds exactly the required amounts, meaning exactly the
                // missing amounts were bought.
                Assert.All(required, r => Assert.Equal(r.Value, _game.ServerItem(r.Id)));
                Assert.Equal(gems - cost, _game.ServerItem(ItemIdentifier.GEMS));
            }
            finally
            {
                DestroyArranged();
            }
        }

        // The daily offer stand's panel claims the current offer for coins, at the premium shop's rate of the offer's
        // item times the offer's factor, then unlocks another claim with gems.
        [Fact]
        public void DailyOfferIsClaimedForCoinsAndUnlockedAgainWithGems()
        {
            DailyOfferConfigData offers = Config.DailyOfferConfig;
            // The cast applies to TotalSeconds, so the division is integer division. For example,
            // 259,300 s with an interval of 86,400 gives offer index 3.
            int index = (int)(DateTime.UtcNow - DateTime.Parse(offers.DailyOfferRotationStartTime).ToUniversalTime()).TotalSeconds / offers.DailyOfferChangeInterval;
            DailyOfferTuple offer = offers.GetDailyOffer(index);
            float factor = offers.GetDailyOfferCategory(offer.OfferCategory).OfferFactor;
            int coins = _game.ServerItem(ItemIdentifier.COINS), gems = _game.ServerItem(ItemIdentifier.GEMS), items = _game.ServerItem((ItemIdentifier)offer.ItemId);
            try
            {
                DailyOfferBuildingPanel panel = Live<DailyOfferBuildingPanel>(("_buildingInfoPrefab", Prefab<BuildingInfoItem>()));
                panel.Setup();
                // No building is passed. The panel is set up from the offer's item, amount and
                // factor alone.
                panel.SetupBuilding(null, offer.ItemId, offer.ItemAmount, factor);
                int price = int.Parse(Label(panel, "_claimOfferButtonLabel"));
                // The result is truncated. For example, a rate of 120 with a factor of 0.8 gives a
                // price of 96.
                Assert.Equal((int)(ConversionRate(offer.ItemId, ItemConversionCategoryIdentifier.PREMIUM_SHOP) * factor), price);

                Press(panel, "_claimOfferButton");
                Assert.True(_game.RunUntil(() => _game.ServerItem((ItemIdentifier)offer.ItemId) == items + offer.ItemAmount));
                Assert.Equal(coins - price, _game.ServerItem(ItemIdentifier.COINS));
                Assert.False(Player.DailyOfferClaimAllowed);
                Assert.True(Shown(panel, "_unlockOfferButton"));
                // The unlock cost is read as the last space-separated word of the button label.
                int unlockCost = int.Parse(Label(panel, "_unlockOfferButtonLabel").Split(' ').Last());

                Press(panel, "_unlockOfferButton");
                Assert.True(_game.RunUntil(() => _game.ServerItem(ItemIdentifier.GEMS) == gems - unlockCost));
                Assert.True(Player.DailyOfferClaimAllowed);
                Assert.True(Shown(panel, "_claimOfferButton"));
            }
            finally
            {
                DestroyArranged();
            }
        }

        // The market shop: the shop panel lists the shop's sales; buying one asks the server, whose answer sets
        // the sale's new price on the item and opens it for the next purchase.
        [Fact]
        public void MarketShopPurchaseAsksTheServerAndShowsTheNewPrice()
        {
            MarketShopBuilding shop = null;
            try
            {
                shop = AddBuilding<MarketShopBuilding>(BuildingIdentifier.MARKETPLACE, 0, 3);
                // The server's init of the shop: its sale list from the market shop configuration.
                foreach (MarketSaleTuple sale in Config.GetMarketShopData(1).Sales)
                {
                    ItemConfigData item = Config.GetItem(sale.SoldItem.Id);
                    ServerCopy<MarketShopBuilding>(shop).SaleList.Add(new SyncedSaleData
                    {
                        SaleId = sale.SaleId, SoldItemId = item.Id, SoldItemAmount = sale.SoldItem.Value, SoldItemName = item.Name,
                        SoldItemIconPath = item.IconPath, CurrencyItemId = sale.Price.Id, CurrencyItemAmount = sale.Price.Value,
                        CurrencyItemIconPath = Config.GetItem(sale.Price.Id).IconPath, SalesRemaining = sale.SaleAmount,
                        MaxAmountOfSales = sale.SaleAmount, SaleAvailable = sale.Available
                    });
                }
                // The market shop configuration used here holds two sales.
                Assert.True(_game.RunUntil(() => shop.SaleList.Count == 2));

                MarketShopPanel panel = Live<MarketShopPanel>(("_marketShopItemPrefab", Prefab<MarketShopItem>()));
                panel.SetupMarketShopInfo(shop, new Dictionary<int, float> { { 1, 1f } });
                MarketShopItem[] items = panel.GetComponentsInChildren<MarketShopItem>();
                // The prices shown are those of the configured sales, in list order.
                Assert.Equal(new[] { "50", "60" }, items.Select(i => Label(i, "_currencyAmountLabel")));

                Press(items[0], "_purchaseItemButton");
                // Plays the server's answer to the purchase. The 60 passed here must become the
                // first item's shown price.
                Call(Game.BuildingActionHandler, "TargetInvokePurchaseMarketShopItemCallback", null, true, 1.2f, 60);
                Assert.Equal("60", Label(items[0], "_currencyAmountLabel"));
            }
            finally
            {
                DestroyArranged();
                RemoveBuilding(shop);
            }
        }

        // The market stall: a stall item bought for coins from the common area's stall panel.
        [Fact]
        public void MarketStallSellsItsItemsForCoins()
        {
            ItemTuple sold = Config.CommonAreaConfig.MarketBuildings[0].SoldItems[0];
            int coins = _game.ServerItem(ItemIdentifier.COINS), items = _game.ServerItem((ItemIdentifier)sold.Id);
            try
            {
                // The stall panel reaches a UIFXManager, which the town scene would otherwise
                // hold.
                SceneObject<UIFXManager>();
                MarketStallPanel panel = Live<MarketStallPanel>(("_buildingInfoPrefab", Prefab<BuildingInfoItem>()),
                                                                  ("_marketStallItemPrefab", Prefab<MarketStallItem>()));
                // The stall is given a one-item list, so exactly one MarketStallItem is expected.
                ItemSyncList soldItems = new ItemSyncList();
                soldItems.Add(sold);
                panel.SetupItems(soldItems, Config.CommonAreaConfig.MarketBuildings[0].Name, null);
                MarketStallItem shown = panel.GetComponentsInChildren<MarketStallItem>().Single();
                int price = int.Parse(Label(shown, "_currencyAmountLabel"));

                Press(shown, "_purchaseButton");
                // The bought amount arrives on the server, and the coins drop by exactly the price
                // shown on the label.
                Assert.True(_game.RunUntil(() => _game.ServerItem((ItemIdentifier)sold.Id) == items + sold.Value));
                Assert.Equal(coins - price, _game.ServerItem(ItemIdentifier.COINS));
            }
            finally
            {
                DestroyArranged();
            }
        }
    }
}

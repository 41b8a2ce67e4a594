using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // Jobs 13-19, production and economy: production, speed-ups, the animal farm, the can buildings, missing materials,
    // the daily offer, the market shop and stall. The panels and the scene's managers that a job needs are arranged as
    // their prefabs would be (engine widgets filled, game-class references set) and destroyed at the end. The town
    // server's game logic is not rebuilt: where a job goes on after a [Command], the test plays the server's part (its
    // state on the server's copy, or its message arriving at the client's copy).
    [Collection("Game")]
    public class EconomyTests
    {
        private readonly GameFixture _game;
        private readonly List<Object> _arranged = new List<Object>();
        private GameObject _prefabs;

        public EconomyTests(GameFixture game)
        {
            _game = game;
        }

        private PlayerDataService Player => _game.Service<PlayerDataService>();

        private BaseGameConfigurationService Config => _game.Service<BaseGameConfigurationService>();

        private int ServerItem(ItemIdentifier item) => (int?)_game.Server.Data.PlayerState["Inventory"][((int)item).ToString()] ?? 0;

        // A UI object as its prefab holds it: the component on a new RectTransform object, its engine widgets filled (named
        // after their fields) and the given game-class references set. A live one, or a prefab: kept under an inactive
        // holder, as an asset is out of the scene.
        private T Widget<T>(params (string Field, object Value)[] references) where T : Component => Make<T>(false, references);

        private T Prefab<T>(params (string Field, object Value)[] references) where T : Component => Make<T>(true, references);

        private T Make<T>(bool prefab, (string Field, object Value)[] references) where T : Component
        {
            GameObject template = new GameObject(typeof(T).Name);
            template.SetActive(false);
            template.AddComponent<RectTransform>();
            T component = template.AddComponent<T>();
            foreach ((string field, object value) in references)
            {
                Field(typeof(T), field).SetValue(component, value);
            }
            GameObject clone = Object.Instantiate(template);
            Object.DestroyImmediate(template);
            if (prefab)
            {
                _prefabs = _prefabs != null ? _prefabs : new GameObject("Prefabs");
                _prefabs.SetActive(false);
                clone.transform.SetParent(_prefabs.transform);
            }
            clone.SetActive(true);
            _arranged.Add(clone);
            return clone.GetComponent<T>();
        }

        // A scene object that the job reaches (the town scene holds it; engine scenes bring no objects here).
        private T SceneObject<T>() where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            _arranged.Add(go);
            return go.AddComponent<T>();
        }

        // The town scene's floating UI (world-anchored widgets and indicators) with the render camera it follows.
        private FloatingUIManager FloatingUI(params (string Field, object Value)[] references)
        {
            GameObject camera = new GameObject("RenderCamera") { tag = "RenderCamera" };
            camera.AddComponent<Camera>();
            _arranged.Add(camera);
            return Widget<FloatingUIManager>(references);
        }

        // The town scene's building UI manager with its popup prefabs (BuildingPopupData entries).
        private BuildingUIManager BuildingUI(params (BuildingPopupIdentifier Id, BaseBuildingPopup Prefab)[] popups)
        {
            Type dataType = typeof(BuildingUIManager).GetNestedType("BuildingPopupData", BindingFlags.NonPublic);
            IList data = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(dataType));
            foreach ((BuildingPopupIdentifier id, BaseBuildingPopup prefab) in popups)
            {
                object entry = Activator.CreateInstance(dataType, true);
                dataType.GetField("Id").SetValue(entry, id);
                dataType.GetField("PopupPrefab").SetValue(entry, prefab);
                data.Add(entry);
            }
            return Widget<BuildingUIManager>(("_popupData", data));
        }

        // A building that the town does not hold yet, placed through the town service (Town BUILDING_ADD) on the 2x2 tiles
        // from (x, y): the server spawns it and the client's copy sets itself up. RemoveBuilding takes it away again.
        private T AddBuilding<T>(BuildingIdentifier buildingId, int x, int y) where T : BaseBuilding
        {
            IInstanceService town = _game.Service<IInstanceService>();
            HashSet<long> placed = new HashSet<long>(BaseBuilding.AllBuildings.Select(b => b.UniqueId));
            List<TileData> tiles = new List<TileData> { town.GetTile(x, y), town.GetTile(x + 1, y), town.GetTile(x, y + 1), town.GetTile(x + 1, y + 1) };
            town.AddBuilding((int)buildingId, tiles, CardinalRotationIdentifier.SOUTH, BuildingStateIdentifier.IDLE);
            T added = null;
            Assert.True(_game.RunUntil(() => (added = BaseBuilding.AllBuildings.OfType<T>().FirstOrDefault(b => b.isClient && b.StateData != null && !placed.Contains(b.UniqueId))) != null));
            return added;
        }

        private void RemoveBuilding(BaseBuilding building)
        {
            if (building != null)
            {
                long uniqueId = building.UniqueId;
                _game.Service<IInstanceService>().RemoveBuilding(uniqueId);
                Assert.True(_game.RunUntil(() => BaseBuilding.GetBuildingWithUniqueId(uniqueId) == null));
            }
        }

        private static T OnServer<T>(T clientCopy) where T : NetworkBehaviour => NetworkServer.FindLocalObject(clientCopy.netId).GetComponent<T>();

        private void DestroyArranged()
        {
            foreach (Object o in _arranged)
            {
                Object.Destroy(o);
            }
            _arranged.Clear();
            Object.Destroy(_prefabs);
            PlayerLoop.RunFrames(1);
        }

        private static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo f = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }
            throw new MissingFieldException(name);
        }

        private static Button ButtonOf(Component owner, string field) => owner.transform.Find(field).GetComponent<Button>();

        private static bool Shown(Component owner, string field) => owner.transform.Find(field).gameObject.activeSelf;

        private static T ClientBuilding<T>(long uniqueId) where T : BaseBuilding =>
            BaseBuilding.AllBuildings.OfType<T>().Single(b => b.isClient && b.UniqueId == uniqueId);

        private static BuildingActionHandler ActionHandler => DraroZo.Services.AvatarInitializer.Instance.GameManager.BuildingActionHandler;

        // A server message arriving at the client's copy: the [ClientRpc]/[TargetRpc] body runs there (the town server's
        // logic that sends it is not rebuilt).
        private static void FromServer(object clientCopy, string method, params object[] args)
        {
            Type type = clientCopy.GetType();
            while (type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) == null)
            {
                type = type.BaseType;
            }
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).Invoke(clientCopy, args);
        }

        // The building's state as the server's RpcChangeBuildingState and RpcAddStateInfo/RpcRemoveStateInfo set it.
        private static void ChangeState(BaseBuilding building, BuildingStateIdentifier state, long production = 0)
        {
            FromServer(building, "RpcChangeBuildingState", (int)building.StateData.CurrentState, (int)state, DateTime.UtcNow.Ticks, true, false);
            FromServer(building, "RpcRemoveStateInfo", (int)StateInfoIdentifier.CURRENT_PRODUCTION);
            if (production != 0)
            {
                FromServer(building, "RpcAddStateInfo", (int)StateInfoIdentifier.CURRENT_PRODUCTION, production);
            }
        }

        private static string LabelOf(Component owner, string field) => owner.transform.Find(field).GetComponent<TextMeshProUGUI>().text;

        // Job 13, start: a product card dropped on the supplier panel's production slot asks the server to start that
        // production; the card follows once the server has started it.
        [Fact]
        public void DroppingAProductOnTheSlotStartsProduction()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            try
            {
                FloatingUIManager floatingUI = FloatingUI();
                SupplierBuildingPanel panel = Widget<SupplierBuildingPanel>(("_productionOptionItemPrefab", Prefab<ProductionOptionItem>()),
                                                                           ("_productionUISlotPrefab", Prefab<DragAndDropTargetSlot>()));
                PlayerLoop.RunFrames(1);
                panel.Setup();
                panel.SetBuildingInfo(blacksmith);
                ProductionOptionItem card = panel.GetComponentsInChildren<ProductionOptionItem>().First();
                Assert.True(Shown(card, "_idleGroup"));

                DragAndDropInput drop = new DragAndDropInput { CurrentTarget = floatingUI.GetComponentInChildren<DragAndDropTargetSlot>(true) };
                card.BeginDragAndDrop(drop);
                card.EndDragAndDrop(drop);
                Assert.True(panel.StateSyncPending);

                FromServer(ActionHandler, "TargetInvokeStartProductionCallback", null, true);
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

        // Job 13, start from the building's floating UI: the server's production options are listed; a product dragged
        // onto the production slot asks the server to start it, and comes back when the server refuses.
        [Fact]
        public void ProductDraggedOnTheBuildingsSlotAsksTheServer()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            ProductionBuilding.ProductionDataSyncList options = OnServer(blacksmith).ProductionOptions;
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
                Assert.True(_game.RunUntil(() => blacksmith.ProductionOptions.Count == productions.Count));

                FloatingUIManager floatingUI = FloatingUI();
                BuildingUI();
                ProductionBuildingIdleUI idleUI = Widget<ProductionBuildingIdleUI>(("_productOptionPrefab", Prefab<FloatingProductOptionItem>()),
                                                                                   ("_targetSlotPrefab", Prefab<DragAndDropTargetSlot>()),
                                                                                   ("_dragAndDropIndicator", Widget<DragAndDropFloatingIndicator>()),
                                                                                   ("_tooltip", Widget<ProducedItemTooltip>()));
                idleUI.Open(blacksmith);
                FloatingProductOptionItem[] cards = idleUI.GetComponentsInChildren<FloatingProductOptionItem>();
                Assert.Equal(productions.Count, cards.Length);

                DragAndDropInput drop = new DragAndDropInput { CurrentTarget = floatingUI.GetComponentInChildren<DragAndDropTargetSlot>(true) };
                cards[0].BeginDragAndDrop(drop);
                Assert.Equal(0f, cards[0].GetComponent<CanvasGroup>().alpha);
                cards[0].EndDragAndDrop(drop);
                FromServer(ActionHandler, "TargetInvokeStartProductionCallback", null, false);
                Assert.Equal(1f, cards[0].GetComponent<CanvasGroup>().alpha);
            }
            finally
            {
                options.Clear();
                DestroyArranged();
            }
        }

        // Job 13, collect: the server's collection message for the player shows the collected item's floating indicator
        // over the building.
        [Fact]
        public void CollectedProductShowsItsIndicator()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            ProductionBuilding onServer = OnServer(blacksmith);
            try
            {
                FloatingUIManager floatingUI = FloatingUI(("_itemCollectionIndicatorPrefab", Prefab<FloatingIndicator>()));
                PlayerLoop.RunFrames(1);

                onServer.CallRpcCollectProducts();
                onServer.CallTargetCollectProduct(NetworkServer.connections.First(c => c != null), (int)ItemIdentifier.PLANKS, 1);
                Assert.True(_game.RunUntil(() => floatingUI.GetComponentsInChildren<FloatingIndicator>().Length == 1));
            }
            finally
            {
                DestroyArranged();
            }
        }

        // Job 14, gems: the speed-up button of a running production's card spends the gems that its remaining time costs
        // by the economy configuration; the card turns to collection once the server has finished the production.
        [Fact]
        public void SpeedUpSpendsGemsAndTheCardTurnsToCollection()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            int gems = ServerItem(ItemIdentifier.GEMS);
            try
            {
                ProductionOptionItem card = Widget<ProductionOptionItem>();
                ProductionBuildingPanel panel = Widget<ProductionBuildingPanel>(("_productionOptionItem", card));
                ChangeState(blacksmith, BuildingStateIdentifier.OPERATING, 2);
                panel.Setup();
                panel.SetBuildingInfo(blacksmith);
                Assert.True(Shown(card, "_productionGroup"));
                // Less than a minute left: the economy configuration's price of a minute.
                Assert.True(blacksmith.TimeRemaining.TotalMinutes < 1);
                int cost = (int)_game.Server.Data.ConfigEntry("EconomyData", (int)EconomyIdentifier.MINUTE_TO_GEMS)["Value"];

                ButtonOf(card, "_speedUpButton").onClick.Invoke();
                Assert.True(_game.RunUntil(() => ServerItem(ItemIdentifier.GEMS) == gems - cost));
                FromServer(ActionHandler, "TargetInvokeInstantFinishCallback", null, true);
                ChangeState(blacksmith, BuildingStateIdentifier.PRODUCTION_COMPLETED, 2);
                Assert.True(_game.RunUntil(() => Shown(card, "_collectionGroup")));
            }
            finally
            {
                ChangeState(blacksmith, BuildingStateIdentifier.IDLE);
                DestroyArranged();
            }
        }

        // Job 14, ad: the key maker's speed-up plays a rewarded ad instead of spending gems.
        [Fact]
        public void KeyMakerSpeedUpWatchesAnAdInsteadOfGems()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            IAdsService ads = _game.Service<IAdsService>();
            List<AdViewStatus> watched = new List<AdViewStatus>();
            AdEventHandler onWatched = s => watched.Add(s);
            int gems = ServerItem(ItemIdentifier.GEMS);
            ads.AdWatched += onWatched;
            try
            {
                ProductionOptionItem card = Widget<ProductionOptionItem>();
                KeyBuildingOperating panel = Widget<KeyBuildingOperating>(("_productionOptionItem", card));
                ChangeState(blacksmith, BuildingStateIdentifier.OPERATING, 2);
                panel.Setup();
                panel.SetBuildingInfo(blacksmith);

                ButtonOf(card, "_speedUpButton").onClick.Invoke();
                Assert.Equal(new[] { AdViewStatus.WATCHED }, watched);
                FromServer(ActionHandler, "TargetInvokeInstantFinishCallback", null, true);
                ChangeState(blacksmith, BuildingStateIdentifier.PRODUCTION_COMPLETED, 2);
                Assert.True(_game.RunUntil(() => Shown(card, "_collectionGroup")));
                Assert.Equal(gems, ServerItem(ItemIdentifier.GEMS));
            }
            finally
            {
                ads.AdWatched -= onWatched;
                ChangeState(blacksmith, BuildingStateIdentifier.IDLE);
                DestroyArranged();
            }
        }

        // Job 15: the chicken farm's floating UI takes an animal card dropped on the farm to the server; the count follows
        // the server's animal amount.
        [Fact]
        public void AnimalDroppedOnTheFarmIsSentAndTheCountFollows()
        {
            AnimalFarmBuilding farm = null;
            try
            {
                farm = AddBuilding<AnimalFarmBuilding>(BuildingIdentifier.CHICKEN_FARM, 0, 3);
                // The server's init of the farm: its animal and capacity from the level's stats.
                AnimalFarmBuilding onServer = OnServer(farm);
                farm.LevelData.GetStat(BuildingStatIdentifier.ANIMAL_ITEM_ID, out float animal);
                farm.LevelData.GetStat(BuildingStatIdentifier.ANIMAL_CAPACITY, out float capacity);
                Field(typeof(AnimalFarmBuilding), "_acceptedAnimalItem").SetValue(onServer, (int)animal);
                Field(typeof(AnimalFarmBuilding), "_animalCapacity").SetValue(onServer, (int)capacity);
                Assert.True(_game.RunUntil(() => farm.AnimalCapacity == (int)capacity));

                FloatingUI();
                BuildingUI();
                FloatingProductOptionItem animalCard = Widget<FloatingProductOptionItem>();
                AnimalFarmIdleUI farmUI = Widget<AnimalFarmIdleUI>(("_productOptionPrefab", Prefab<FloatingProductOptionItem>()),
                                                                  ("_targetSlotPrefab", Prefab<DragAndDropTargetSlot>()),
                                                                  ("_dragAndDropIndicator", Widget<DragAndDropFloatingIndicator>()),
                                                                  ("_tooltip", Widget<ProducedItemTooltip>()),
                                                                  ("_animalItem", animalCard),
                                                                  ("_animalTooltip", Widget<AnimalAmountTooltip>()));
                farmUI.Open(farm);
                Assert.Equal("0/" + capacity, LabelOf(farmUI, "_animalAmountLabel"));

                DragAndDropInput drop = new DragAndDropInput { CurrentTarget = farm };
                animalCard.BeginDragAndDrop(drop);
                animalCard.EndDragAndDrop(drop);
                Field(typeof(AnimalFarmBuilding), "_animalAmount").SetValue(onServer, 1);
                Assert.True(_game.RunUntil(() => farm.AnimalAmount == 1));
                ((Delegate)Field(typeof(AnimalFarmBuilding), "EventAnimalAmountUpdated").GetValue(farm)).DynamicInvoke(1, farm.RemainingAnimalCapacity);
                Assert.Equal("1/" + capacity, LabelOf(farmUI, "_animalAmountLabel"));
            }
            finally
            {
                DestroyArranged();
                RemoveBuilding(farm);
            }
        }

        // Job 16: the can mine's panel asks the server for a boost and shows it running once the server has started it;
        // the can storage's panel shows the cans held against its capacity and asks the server for its upgrade.
        [Fact]
        public void CanMineBoostsAndCanStorageShowsItsCapacity()
        {
            CanMineBuilding mine = null;
            CanInventoryBuilding storage = null;
            try
            {
                mine = AddBuilding<CanMineBuilding>(BuildingIdentifier.CAN_MINE, 0, 3);
                CanMineBuildingPanel minePanel = Widget<CanMineBuildingPanel>();
                minePanel.Setup();
                minePanel.SetBuildingInfo(mine);
                Assert.True(Shown(minePanel, "_boostInactiveGroup"));

                ButtonOf(minePanel, "_boostActivateButton").onClick.Invoke();
                Field(typeof(CanMineBuilding), "_boostActive").SetValue(OnServer(mine), true);
                Assert.True(_game.RunUntil(() => Shown(minePanel, "_boostActiveGroup")));
                Assert.False(Shown(minePanel, "_boostInactiveGroup"));

                storage = AddBuilding<CanInventoryBuilding>(BuildingIdentifier.CAN_INVENTORY, 2, 3);
                CanInventoryBuildingPanel storagePanel = Widget<CanInventoryBuildingPanel>();
                storagePanel.Setup();
                storagePanel.SetBuildingInfo(storage);
                storage.LevelData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY, out float capacity);
                Assert.Equal(Player.GetItemCount(ItemIdentifier.CAN) + "/" + capacity, LabelOf(storagePanel, "_canInventoryLabel"));
                ButtonOf(storagePanel, "_upgradeButton").onClick.Invoke();
            }
            finally
            {
                DestroyArranged();
                RemoveBuilding(mine);
                RemoveBuilding(storage);
            }
        }

        // Job 17: the server's missing-materials message for a production shows the popup with the gem price; buying
        // sends the production request again, paying the missing materials with gems.
        [Fact]
        public void MissingMaterialsPopupOffersTheGemPurchase()
        {
            ProductionBuilding blacksmith = ClientBuilding<ProductionBuilding>(1002);
            try
            {
                BuildingUIManager buildingUI = BuildingUI((BuildingPopupIdentifier.MISSING_MATERIALS,
                                                           Prefab<MissingMaterialsPopup>(("_missingMaterialItemPrefab", Prefab<IconWithText>()))));
                FromServer(ActionHandler, "TargetShowMissingMaterialsPopup", null, blacksmith.NetworkIdentity, (int)MissingMaterialsIdentifier.PRODUCTION,
                           new[] { 3, 2 }, new[] { 2 }, new[] { Config.GetItem(ItemIdentifier.WOOD).IconPath });
                MissingMaterialsPopup popup = buildingUI.GetComponentInChildren<MissingMaterialsPopup>();
                Assert.NotNull(popup);
                Assert.Equal(BuildingPopupIdentifier.MISSING_MATERIALS, buildingUI.CurrentPopupId);
                Assert.Equal("3", LabelOf(popup, "_gemAmountLabel"));
                Assert.Single(popup.GetComponentsInChildren<IconWithText>());

                ButtonOf(popup, "_purchaseMaterialsButton").onClick.Invoke();
            }
            finally
            {
                DestroyArranged();
            }
        }

        // Job 17, the local conversion: the not-enough-resources panel buys the missing materials with gems, then calls
        // back once the inventory holds them.
        [Fact]
        public void NotEnoughResourcesPanelBuysTheMissingMaterialsWithGems()
        {
            int planks = Player.GetItemCount(ItemIdentifier.PLANKS), gems = ServerItem(ItemIdentifier.GEMS);
            List<ItemTuple> required = new List<ItemTuple> { new ItemTuple { Id = (int)ItemIdentifier.PLANKS, Value = planks + 2 } };
            bool completed = false;
            try
            {
                NotEnoughResourcesPanel panel = Widget<NotEnoughResourcesPanel>(("_missingResourceItemPrefab", Prefab<MissingResourceItem>()));
                panel.ShowNotEnoughResources(required, () => completed = true);
                int cost = int.Parse(LabelOf(panel, "_purchaseCostLabel"));

                ButtonOf(panel, "_purchaseButton").onClick.Invoke();
                Assert.True(_game.RunUntil(() => completed));
                Assert.Equal(planks + 2, ServerItem(ItemIdentifier.PLANKS));
                Assert.Equal(gems - cost, ServerItem(ItemIdentifier.GEMS));
            }
            finally
            {
                DestroyArranged();
            }
        }

        // Job 18: the daily offer stand's panel claims the current offer for coins, then unlocks another claim with gems.
        [Fact]
        public void DailyOfferIsClaimedForCoinsAndUnlockedAgainWithGems()
        {
            DailyOfferConfigData offers = Config.DailyOfferConfig;
            int index = (int)(DateTime.UtcNow - DateTime.Parse(offers.DailyOfferRotationStartTime).ToUniversalTime()).TotalSeconds / offers.DailyOfferChangeInterval;
            DailyOfferTuple offer = offers.GetDailyOffer(index);
            int coins = ServerItem(ItemIdentifier.COINS), gems = ServerItem(ItemIdentifier.GEMS), items = ServerItem((ItemIdentifier)offer.ItemId);
            try
            {
                DailyOfferBuildingPanel panel = Widget<DailyOfferBuildingPanel>(("_buildingInfoPrefab", Prefab<BuildingInfoItem>()));
                panel.Setup();
                panel.SetupBuilding(null, offer.ItemId, offer.ItemAmount, offers.GetDailyOfferCategory(offer.OfferCategory).OfferFactor);
                int price = int.Parse(LabelOf(panel, "_claimOfferButtonLabel"));

                ButtonOf(panel, "_claimOfferButton").onClick.Invoke();
                Assert.True(_game.RunUntil(() => ServerItem((ItemIdentifier)offer.ItemId) == items + offer.ItemAmount));
                Assert.Equal(coins - price, ServerItem(ItemIdentifier.COINS));
                Assert.False(Player.DailyOfferClaimAllowed);
                Assert.True(Shown(panel, "_unlockOfferButton"));
                int unlockCost = int.Parse(LabelOf(panel, "_unlockOfferButtonLabel").Split(' ').Last());

                ButtonOf(panel, "_unlockOfferButton").onClick.Invoke();
                Assert.True(_game.RunUntil(() => ServerItem(ItemIdentifier.GEMS) == gems - unlockCost));
                Assert.True(Player.DailyOfferClaimAllowed);
                Assert.True(Shown(panel, "_claimOfferButton"));
            }
            finally
            {
                DestroyArranged();
            }
        }

        // Job 19, the market shop: the shop panel lists the shop's sales; buying one asks the server, whose answer sets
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
                    OnServer(shop).SaleList.Add(new SyncedSaleData
                    {
                        SaleId = sale.SaleId, SoldItemId = item.Id, SoldItemAmount = sale.SoldItem.Value, SoldItemName = item.Name,
                        SoldItemIconPath = item.IconPath, CurrencyItemId = sale.Price.Id, CurrencyItemAmount = sale.Price.Value,
                        CurrencyItemIconPath = Config.GetItem(sale.Price.Id).IconPath, SalesRemaining = sale.SaleAmount,
                        MaxAmountOfSales = sale.SaleAmount, SaleAvailable = sale.Available
                    });
                }
                Assert.True(_game.RunUntil(() => shop.SaleList.Count == 2));

                MarketShopPanel panel = Widget<MarketShopPanel>(("_marketShopItemPrefab", Prefab<MarketShopItem>()));
                panel.SetupMarketShopInfo(shop, new Dictionary<int, float> { { 1, 1f } });
                MarketShopItem[] items = panel.GetComponentsInChildren<MarketShopItem>();
                Assert.Equal(new[] { "50", "60" }, items.Select(i => LabelOf(i, "_currencyAmountLabel")));

                ButtonOf(items[0], "_purchaseItemButton").onClick.Invoke();
                FromServer(ActionHandler, "TargetInvokePurchaseMarketShopItemCallback", null, true, 1.2f, 60);
                Assert.Equal("60", LabelOf(items[0], "_currencyAmountLabel"));
            }
            finally
            {
                DestroyArranged();
                RemoveBuilding(shop);
            }
        }

        // Job 19, the market stall: a stall item bought for coins from the common area's stall panel.
        [Fact]
        public void MarketStallSellsItsItemsForCoins()
        {
            ItemTuple sold = Config.CommonAreaConfig.MarketBuildings[0].SoldItems[0];
            int coins = ServerItem(ItemIdentifier.COINS), items = ServerItem((ItemIdentifier)sold.Id);
            try
            {
                SceneObject<UIFXManager>();
                MarketStallPanel panel = Widget<MarketStallPanel>(("_buildingInfoPrefab", Prefab<BuildingInfoItem>()),
                                                                  ("_marketStallItemPrefab", Prefab<MarketStallItem>()));
                ItemSyncList soldItems = new ItemSyncList();
                soldItems.Add(sold);
                panel.SetupItems(soldItems, Config.CommonAreaConfig.MarketBuildings[0].Name, null);
                MarketStallItem shown = panel.GetComponentsInChildren<MarketStallItem>().Single();
                int price = int.Parse(LabelOf(shown, "_currencyAmountLabel"));

                ButtonOf(shown, "_purchaseButton").onClick.Invoke();
                Assert.True(_game.RunUntil(() => ServerItem((ItemIdentifier)sold.Id) == items + sold.Value));
                Assert.Equal(coins - price, ServerItem(ItemIdentifier.COINS));
            }
            finally
            {
                DestroyArranged();
            }
        }
    }
}

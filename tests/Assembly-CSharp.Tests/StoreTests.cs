using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // Jobs 39-43: the flea market (sell, remove, collect; buy), the store (virtual, IAP, ad, gacha box), notifications and analytics.
    [Collection("Game")]
    public class StoreTests
    {
        private const long FleaMarketId = 1004;

        private readonly GameFixture _game;

        public StoreTests(GameFixture game)
        {
            _game = game;
        }

        private PlayerDataService Player => _game.Service<PlayerDataService>();

        private IInstanceService Town => _game.Service<IInstanceService>();

        private StoreService Store => _game.Service<StoreService>();

        private int ServerItem(int itemId) => (int?)_game.Server.Data.PlayerState["Inventory"][itemId.ToString()] ?? 0;

        // The item's amount, once the client's inventory and the server's agree on it.
        private bool Has(ItemIdentifier item, int amount) => Has((int)item, amount);

        private bool Has(int itemId, int amount) => ServerItem(itemId) == amount && Player.GetItemCount(itemId) == amount;

        private JObject ServerSaleSlot(long slotId) => _game.Server.Data.FindInTown("SaleSlots", slotId);

        private static FleaMarketBuilding FleaMarket() =>
            BaseBuilding.AllBuildings.OfType<FleaMarketBuilding>().First(b => b.isClient && b.UniqueId == FleaMarketId);

        private static FleaMarketSaleSlot Slot(int slotId) =>
            FleaMarket().GetComponentsInChildren<FleaMarketSaleSlot>().First(s => s.SlotId == slotId);

        // A panel as its prefab would be: the component on a new object, its engine widgets filled by the instantiation and
        // its references to the game's own classes set from the given values.
        private static T Panel<T>(params (string Field, object Value)[] references) where T : Component
        {
            GameObject template = new GameObject(typeof(T).Name);
            template.SetActive(false);
            template.AddComponent<RectTransform>();
            T component = template.AddComponent<T>();
            foreach ((string field, object value) in references)
            {
                Member(typeof(T), field).SetValue(component, value);
            }
            GameObject clone = Object.Instantiate(template);
            Object.DestroyImmediate(template);
            clone.SetActive(true);
            return clone.GetComponent<T>();
        }

        private static void Press(Component panel, string buttonField) =>
            ((Button)Member(panel.GetType(), buttonField).GetValue(panel)).onClick.Invoke();

        private static void Call(object target, string method, params object[] args)
        {
            Type type = target.GetType();
            while (type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) == null)
            {
                type = type.BaseType;
            }
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).Invoke(target, args);
        }

        private static FieldInfo Member(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        // Goes to another town (or home) and waits until the player is in it.
        private void Travel(Action go)
        {
            Assert.True(_game.RunUntil(() => Object.FindObjectOfType<LoadingScreenHandler>() == null));
            go();
            Assert.True(_game.RunUntil(() => Object.FindObjectOfType<LoadingScreenHandler>() != null));
            Assert.True(_game.RunUntil(() => Object.FindObjectOfType<LoadingScreenHandler>() == null && _game.Host.InTown
                                             && Object.FindObjectOfType<PlayerSpawner>()?.Player != null));
        }

        // Buys a store product the way the store panel's buttons do, and waits for the store's answer.
        private PurchaseResult? Buy(PurchaseTypeIdentifier type, int productId)
        {
            PurchaseResult? result = null;
            StoreService.PurchaseEventHandler done = (id, r) => result = r;
            Store.PurchaseComplete += done;
            try
            {
                Store.Purchase(type, productId);
                _game.RunUntil(() => result.HasValue);
                return result;
            }
            finally
            {
                Store.PurchaseComplete -= done;
            }
        }

        // What the game prints (Debug.Log) while the action runs.
        private static string Logged(Action action)
        {
            System.IO.TextWriter console = Console.Out;
            System.IO.StringWriter log = new System.IO.StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        // Job 39: put half of the wood on sale at the flea market, then take it off sale again.
        [Fact]
        public void SellingPutsItemsOnSaleAndRemovingGivesThemBack()
        {
            FleaMarketSaleSlot slot = Slot(2);
            int wood = Player.GetItemCount(ItemIdentifier.WOOD);
            int onSale = wood / 2;

            FleaMarketSetupSalePanel setup = Panel<FleaMarketSetupSalePanel>();
            setup.SetupBuildingAndSlot(FleaMarket(), slot);
            Call(setup, "OnInventoryItemPressed", (int)ItemIdentifier.WOOD);
            string log = Logged(() => Press(setup, "_confirmSaleButton"));

            Assert.True(_game.RunUntil(() => Town.GetSaleSlot(2)?.SlotState == SaleSlotStateIdentifier.ON_SALE && Has(ItemIdentifier.WOOD, wood - onSale)));
            Assert.Equal(onSale, (int)ServerSaleSlot(2)["ItemAmount"]);
            Assert.Equal(onSale * 5, Town.GetSaleSlot(2).Price);
            Assert.Equal(FleaMarketId, Town.GetSaleSlot(2).BuildingId);
            Assert.Matches("DDNA -- event .*\"eventName\":\"fleaMarketSale\".*\"saleStatus\":\"putOnSale\"", log);

            FleaMarketRemoveFromSalePanel remove = Panel<FleaMarketRemoveFromSalePanel>();
            remove.SetupBuildingAndSlot(FleaMarket(), slot);
            Press(remove, "_removeFromSaleButton");

            Assert.True(_game.RunUntil(() => Town.GetSaleSlot(2) == null && Has(ItemIdentifier.WOOD, wood)));
            Assert.Null(ServerSaleSlot(2));
            Object.Destroy(setup.gameObject);
            Object.Destroy(remove.gameObject);
        }

        // Job 39: the owner advertises a slot on sale from the global chat's list of own adverts (where the slot panel's
        // advertise button leads); the advert goes out with the next chat message, for 5 gems.
        [Fact]
        public void AdvertisingASlotPostsItInTheGlobalChat()
        {
            FleaMarketSaleSlot slot = Slot(3);
            slot.SetItemOnSale((int)ItemIdentifier.BERRIES, 1, 4);
            Assert.True(_game.RunUntil(() => Town.GetSaleSlot(3)?.SlotState == SaleSlotStateIdentifier.ON_SALE));
            int gems = Player.GetItemCount(ItemIdentifier.GEMS);
            ChatService chat = _game.Service<ChatService>();
            int posted = chat.GetGlobalMessages().Count;

            ChatAdvertOwnItem advertItem = Panel<ChatAdvertOwnItem>();
            ChatAdvertsContainer adverts = Panel<ChatAdvertsContainer>(("_chatAdvertOwnItemPrefab", advertItem));
            ChatBubbleItem bubble = Panel<ChatBubbleItem>(("_contentItems", new BaseBubbleContentItem[0]));
            PendingChatItem pending = Panel<PendingChatItem>();
            AvatarScrollRect scroll = Panel<AvatarScrollRect>();
            GlobalChatroomPanel chatroom = Panel<GlobalChatroomPanel>(("_pendingChatItem", pending), ("_advertsContainer", adverts),
                                                                      ("_chatScrollRect", scroll), ("_localChatBubbleItemPrefab", bubble));
            chatroom.ChangeContent(ChatContentIdentifier.ADVERTS);
            chatroom.UpdateChatAdvertPanel(true);
            Press(adverts.GetComponentsInChildren<ChatAdvertOwnItem>().First(item => ((SaleSlotStateData)Member(typeof(ChatAdvertOwnItem), "_saleSlotStateData").GetValue(item)).UniqueId == 3),
                  "_advertiseItemButton");
            Call(chatroom, "TrySendMessage");

            Assert.True(_game.RunUntil(() => Has(ItemIdentifier.GEMS, gems - 5) && chat.GetGlobalMessages().Count > posted));
            ChatAdvertPayloadData advert = JsonConvert.DeserializeObject<ChatAdvertPayloadData>(chat.GetGlobalMessages().Last().Payload);
            Assert.Equal((int)ItemIdentifier.BERRIES, advert.ItemId);
            Assert.Equal(4, advert.Price);
            Assert.True(Town.GetAllSaleSlots(true).First(s => s.UniqueId == 3).IsAdvertised);

            slot.RemoveItem();
            Assert.True(_game.RunUntil(() => Town.GetSaleSlot(3) == null));
            foreach (Component ui in new Component[] { chatroom, adverts, advertItem, bubble, pending, scroll })
            {
                Object.Destroy(ui.gameObject);
            }
        }

        // Job 39: a friend bought the berries on slot 1 while the owner was away (town data); the owner collects the price.
        [Fact]
        public void CollectingASoldSlotPaysItsPriceAndEmptiesIt()
        {
            FleaMarketSaleSlot slot = Slot(1);
            Assert.Equal(SaleSlotStateIdentifier.WAITING_FOR_COLLECTION, slot.SlotData.SlotState);
            int coins = Player.GetItemCount(ItemIdentifier.COINS);

            FleaMarketItemSoldOwnPanel sold = Panel<FleaMarketItemSoldOwnPanel>();
            sold.SetupBuildingAndSlot(FleaMarket(), slot);
            Press(sold, "_collectButton");

            Assert.True(_game.RunUntil(() => Town.GetSaleSlot(1) == null && Has(ItemIdentifier.COINS, coins + 30)));
            Assert.Null(ServerSaleSlot(1));
            Object.Destroy(sold.gameObject);
        }

        // Job 40: in Sarah's town (GameServer/Data/visits.json) her flea market sells 3 eggs for 45 coins; the player buys them.
        [Fact]
        public void BuyingAtSarahsFleaMarketTradesCoinsForTheItems()
        {
            int coins = Player.GetItemCount(ItemIdentifier.COINS);
            int eggs = Player.GetItemCount(ItemIdentifier.EGG);
            Travel(Town.ChangeToNPCInstance);
            try
            {
                FleaMarketBuilding market = BaseBuilding.AllBuildings.OfType<FleaMarketBuilding>().First(b => b.isClient && b.UniqueId == 903);
                FleaMarketSaleSlot slot = market.GetComponentsInChildren<FleaMarketSaleSlot>().First(s => s.SlotId == 1);
                Assert.Equal(SaleSlotStateIdentifier.ON_SALE, slot.SlotData.SlotState);

                FleaMarketItemOnSaleFriendPanel buy = Panel<FleaMarketItemOnSaleFriendPanel>();
                buy.SetupBuildingAndSlot(market, slot);
                Press(buy, "_buyItemButton");

                Assert.True(_game.RunUntil(() => Town.GetSaleSlot(1)?.SlotState == SaleSlotStateIdentifier.WAITING_FOR_COLLECTION
                                                 && Has(ItemIdentifier.COINS, coins - 45) && Has(ItemIdentifier.EGG, eggs + 3)));
                Assert.Equal(Player.LanroraTag, Town.GetSaleSlot(1).PurchasingPlayer.LanroraTag);
                JObject stored = (JObject)_game.Server.Data.Visits["SARAH#1000"]["TownData"]["SaleSlots"][0];
                Assert.Equal(SaleSlotStateIdentifier.WAITING_FOR_COLLECTION, stored["SlotState"].ToObject<SaleSlotStateIdentifier>());
                Assert.Equal(Player.LanroraTag, (string)stored["PurchasingPlayer"]["LanroraTag"]);
                Object.Destroy(buy.gameObject);
            }
            finally
            {
                Travel(Town.ChangeToHomeInstance);
            }
        }

        // Job 41: the bag of coins (product 1) costs 10 gems and brings 500 coins.
        [Fact]
        public void VirtualPurchaseTradesGemsForCoins()
        {
            int gems = Player.GetItemCount(ItemIdentifier.GEMS);
            int coins = Player.GetItemCount(ItemIdentifier.COINS);

            Assert.Equal(PurchaseResult.SUCCESSFUL, Buy(PurchaseTypeIdentifier.VIRTUAL, 1));

            Assert.True(_game.RunUntil(() => Has(ItemIdentifier.GEMS, gems - 10) && Has(ItemIdentifier.COINS, coins + 500)));
        }

        // Job 41: the mystery box (product 4) costs 20 gems and is opened at once into the inventory.
        [Fact]
        public void GachaBoxPurchaseOpensTheBoxIntoTheInventory()
        {
            var before = Player.GetInventory().ToDictionary(p => p.Key, p => p.Value);
            List<ItemTuple> received = null;
            PlayerDataService.GachaBoxEventHandler opened = (box, items) => received = items;
            PlayerDataService.GachaBoxReceived += opened;
            try
            {
                Assert.Equal(PurchaseResult.SUCCESSFUL, Buy(PurchaseTypeIdentifier.VIRTUAL, 4));
            }
            finally
            {
                PlayerDataService.GachaBoxReceived -= opened;
            }

            Assert.Contains(received, item => item.Id == (int)ItemIdentifier.COINS && item.Value >= 50 && item.Value <= 100);
            foreach (int id in received.Select(item => item.Id).Append(2).Distinct())
            {
                int expected = before.GetValueOrDefault(id) + received.Where(item => item.Id == id).Sum(item => item.Value) - (id == 2 ? 20 : 0);
                Assert.True(_game.RunUntil(() => Has(id, expected)), "item " + id);
            }
        }

        // Job 41: the free coins (product 3) come after a rewarded ad is watched to its end.
        [Fact]
        public void AdRewardGivesCoinsOnceTheAdIsWatched()
        {
            int coins = Player.GetItemCount(ItemIdentifier.COINS);

            Store.Purchase(PurchaseTypeIdentifier.AD, 3);

            Assert.True(_game.RunUntil(() => Has(ItemIdentifier.COINS, coins + 50)));
        }

        // Job 41 and section C: the gems pack (product 2) is an in-app purchase. Unpaid, it fails; paid by the test's own call,
        // the server's receipt validation refuses it; on a mobile platform the local receipt validator refuses it first.
        [Fact]
        public void InAppPurchaseIsNotGranted()
        {
            int gems = Player.GetItemCount(ItemIdentifier.GEMS);
            Assert.Equal(ServiceStatus.ONLINE, Store.Status);

            Assert.Equal(PurchaseResult.FAILED, Buy(PurchaseTypeIdentifier.IAP, 2));

            UnityEngine.Purchasing.StandardPurchasingModule.TestPayNextPurchase = true;
            Assert.Equal(PurchaseResult.FAILED, Buy(PurchaseTypeIdentifier.IAP, 2));

            RuntimePlatform platform = Application.platform;
            Application.platform = RuntimePlatform.Android;
            try
            {
                UnityEngine.Purchasing.StandardPurchasingModule.TestPayNextPurchase = true;
                Assert.Equal(PurchaseResult.FAILED, Buy(PurchaseTypeIdentifier.IAP, 2));
            }
            finally
            {
                Application.platform = platform;
            }

            PlayerLoop.RunFrames(30);
            Assert.True(Has(ItemIdentifier.GEMS, gems));
        }

        // Job 42: a friend's client sends an internal notification over PubNub; the game receives it, keeps it when the app
        // pauses (and schedules the local notifications), and clears the scheduled ones when it resumes.
        [Fact]
        public void InternalNotificationFromAFriendIsReceivedAndKeptOnPause()
        {
            INotificationService notifications = _game.Service<INotificationService>();
            NotificationDataTuple received = null;
            NotificationEventHandler handler = n => received = n;
            notifications.NotificationReceived += handler;
            PlayerProfile friend = new PlayerProfile { Name = "Kai", LanroraTag = "eu-west-1:00000000-0000-4000-8000-000000000002" };
            NotificationDataTuple sent = new NotificationDataTuple(friend.LanroraTag, DateTime.UtcNow, NotificationCategory.INTERNAL,
                                                                   NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED, null);
            try
            {
                PubNubMessaging.Core.Pubnub friendsClient = new PubNubMessaging.Core.Pubnub(GameConfig.PubnubPublishKey, GameConfig.PubnubSubscribeKey, "", "", true);
                friendsClient.Publish<string>(DraroZo.Services.Utils.MessageUtils.GenerateChannelName(ChannelIdentifier.INTERNAL_NOTIFICATIONS, Player.LanroraTag),
                                              new InternalNotificationData { PlayerProfile = friend, SerializedNotification = JsonConvert.SerializeObject(sent) }, _ => { }, _ => { });
                Assert.True(_game.RunUntil(() => received != null));
            }
            finally
            {
                notifications.NotificationReceived -= handler;
            }
            Assert.Equal(sent.UniqueId, received.UniqueId);
            Assert.Equal(NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED, received.ContentId);
            Assert.Contains(notifications.GetReceivedNotifications(NotificationCategory.INTERNAL), n => n.UniqueId == sent.UniqueId);

            PlayerLoop.ApplicationPause(true);
            Assert.Contains(sent.UniqueId.ToString(), PlayerPrefs.GetString("Notifications"));
            Assert.True(PlayerPrefs.HasKey("ScheduledNotifications"));
            PlayerLoop.ApplicationPause(false);
            Assert.False(PlayerPrefs.HasKey("ScheduledNotifications"));
        }

        // Job 43: game events go to DeltaDNA; the end of a rewarded ad goes to AppsFlyer too.
        [Fact]
        public void AnalyticsEventsReachDeltaDnaAndAppsFlyer()
        {
            string log = Logged(() =>
            {
                _game.Service<GameEventService>().RecordTownVisit("home", Player.LanroraTag);
                ((UnityAdsService)_game.Service<IAdsService>()).RecordAdEnded(AdViewStatus.WATCHED);
            });

            Assert.Matches("DDNA -- event .*\"eventName\":\"visitTown\".*\"townOwnerId\":\"" + Player.LanroraTag, log);
            Assert.Matches("DDNA -- event .*\"eventName\":\"adEnd\".*\"adViewStatus\":\"WATCHED\"", log);
            Assert.Matches("AppsFlyer -- trackRichEvent adEnd .*WATCHED", log);
        }
    }
}

/*
 * Drives the game's store and trade features end to end through the shared GameFixture: it taps
 * buildings through the InputController, presses panel buttons by their private field names, and
 * calls private methods by name. It then waits with RunUntil until the client and the fixture's
 * server agree on inventories and sale slots. xUnit's "Game" collection gives all these tests one
 * fixture and runs them one after another, so each test undoes what it changes. Panels, purchase
 * handlers, event handlers, travel and the mocked platform are released in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Services;
using DraroZo.Services.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // The flea market (sell, remove, collect; buy), the store (virtual, IAP, ad, gacha box), notifications and analytics.
    [Collection("Game")]
    public class StoreTests
    {
        /// <summary>
        /// Building id of the home town's flea market, as ClientBuilding looks it up. The visited
        /// town's market uses 903 instead.
        /// </summary>
        private const long FleaMarketId = 1004;

        private readonly GameFixture _game;

        public StoreTests(GameFixture game)
        {
            _game = game;
        }

        private StoreService Store => Service<StoreService>();

        // The item's amount, once the client's inventory and the server's agree on it.
        private bool Has(ItemIdentifier item, int amount) => Has((int)item, amount);

        /// <summary>
        /// Both sides must hold the same amount. A count that has changed only on the client, or
        /// only on the server, keeps a RunUntil waiting.
        /// </summary>
        private bool Has(int itemId, int amount) => _game.ServerItem(itemId) == amount && Player.GetItemCount(itemId) == amount;

        /// <summary>
        /// The town's SaleSlots entry on the fixture's server with that id. The tests expect null
        /// once a slot is emptied.
        /// </summary>
        private JObject ServerSaleSlot(long slotId) => _game.Server.Data.FindInTown("SaleSlots", slotId);

        private static FleaMarketBuilding FleaMarket() => ClientBuilding<FleaMarketBuilding>(FleaMarketId);

        /// <summary>
        /// First throws when the market has no slot with that id, so a wrong id fails the test at
        /// once.
        /// </summary>
        private static FleaMarketSaleSlot Slot(int slotId) =>
            FleaMarket().GetComponentsInChildren<FleaMarketSaleSlot>().First(s => s.SlotId == slotId);

        // The town scene's panel manager with the flea market's panels (their prefabs), and the input controller that takes the
        // player's taps; the action runs with them, then they go.
        private static void WithFleaMarketPanels(Action<PanelManager, InputController> action)
        {
            // Only these six flea market panels are registered, so any other panel a tap might
            // open is not available here.
            PanelManager panels = AddPanelManager(
                (PanelViewIdentifier.FLEA_MARKET_SETUP_SALE, "Prefabs/UI/Panels/FleaMarketSetupSalePanel"), (PanelViewIdentifier.FLEA_MARKET_ITEM_ON_SALE_OWN, "Prefabs/UI/Panels/FleaMarketItemOnSaleOwnPanel"),
                (PanelViewIdentifier.FLEA_MARKET_REMOVE_FROM_SALE, "Prefabs/UI/Panels/FleaMarketRemoveFromSalePanel"), (PanelViewIdentifier.FLEA_MARKET_ITEM_SOLD_OWN, "Prefabs/UI/Panels/FleaMarketItemSoldOwnPanel"),
                (PanelViewIdentifier.FLEA_MARKET_ITEM_ON_SALE_FRIEND, "Prefabs/UI/Panels/FleaMarketItemOnSaleFriendPanel"), (PanelViewIdentifier.FLEA_MARKET_ITEM_SOLD_FRIEND, "Prefabs/UI/Panels/FleaMarketItemSoldFriendPanel"));
            InputController input = Arrange<InputController>();
            // One frame passes before the action, so the new panel manager and input controller
            // have run once before any tap.
            PlayerLoop.RunFrames(1);
            try
            {
                action(panels, input);
            }
            finally
            {
                // These run even when an assertion fails, so later tests in the collection do not
                // inherit stray UI or input.
                Object.Destroy(input.gameObject);
                DestroyPanels(panels);
            }
        }

        // Buys a store product the way the store panel's buttons do, and waits for the store's answer.
        private PurchaseResult? Buy(PurchaseTypeIdentifier type, int productId)
        {
            PurchaseResult? result = null;
            // The product id passed to the handler is ignored; any completion sets the result.
            StoreService.PurchaseEventHandler done = (id, r) => result = r;
            Store.PurchaseComplete += done;
            try
            {
                Store.Purchase(type, productId);
                // If RunUntil gives up, result is still null, and the caller's Assert.Equal
                // against a PurchaseResult fails.
                _game.RunUntil(() => result.HasValue);
                return result;
            }
            finally
            {
                // Unsubscribing stops later purchases from writing into this test's closure.
                Store.PurchaseComplete -= done;
            }
        }

        // The owner taps an empty slot of the flea market, puts half of the wood on sale, then takes it off sale again;
        // the same with its only tile eraser.
        [Fact]
        public void SellingPutsItemsOnSaleAndRemovingGivesThemBack()
        {
            int wood = Player.GetItemCount(ItemIdentifier.WOOD);
            // Integer halving: with 7 wood, 3 go on sale and 4 stay in the inventory.
            int onSale = wood / 2;
            WithFleaMarketPanels((panels, input) =>
            {
                input.HandleInteraction(Slot(2));
                FleaMarketSetupSalePanel setup = Assert.IsType<FleaMarketSetupSalePanel>(panels.CurrentPanel);
                // The private handler is called with the item id as the inventory list's press
                // would call it.
                Call(setup, "OnInventoryItemPressed", (int)ItemIdentifier.WOOD);
                // Logged keeps the log output from the confirm press, so the analytics event can
                // be matched below.
                string log = Logged(() => Press(setup, "_confirmSaleButton"));

                // Both conditions are awaited together, because the slot state and the inventory
                // change can arrive in either order.
                Assert.True(_game.RunUntil(() => Town.GetSaleSlot(2)?.SlotState == SaleSlotStateIdentifier.ON_SALE && Has(ItemIdentifier.WOOD, wood - onSale)));
                Assert.Equal(onSale, (int)ServerSaleSlot(2)["ItemAmount"]);
                // The price is 5 per item: 3 wood on sale gives 15.
                Assert.Equal(onSale * 5, Town.GetSaleSlot(2).Price);
                Assert.Equal(FleaMarketId, Town.GetSaleSlot(2).BuildingId);
                Assert.Matches("DDNA -- event .*\"eventName\":\"fleaMarketSale\".*\"saleStatus\":\"putOnSale\"", log);

                // The own-sale panel's remove button only opens a confirmation panel; the second
                // press on that panel takes the item off sale.
                Press(Assert.IsType<FleaMarketItemOnSaleOwnPanel>(panels.CurrentPanel), "_removeFromSaleButton");
                Press(Assert.IsType<FleaMarketRemoveFromSalePanel>(panels.CurrentPanel), "_removeFromSaleButton");

                Assert.True(_game.RunUntil(() => Town.GetSaleSlot(2) == null && Has(ItemIdentifier.WOOD, wood)));
                Assert.Null(ServerSaleSlot(2));
                // After removal the setup panel is current again, which is why the setup variable
                // is reused below.
                Assert.Equal(PanelViewIdentifier.FLEA_MARKET_SETUP_SALE, panels.CurrentPanelId);

                // The only tile eraser the player has: the sale holds that one, not none.
                Assert.True(Has(ItemIdentifier.TILE_ERASER, 1));
                Call(setup, "OnInventoryItemPressed", (int)ItemIdentifier.TILE_ERASER);
                Press(setup, "_confirmSaleButton");
                // Selling the whole stack leaves a count of 0 on both client and server.
                Assert.True(_game.RunUntil(() => Town.GetSaleSlot(2)?.SlotState == SaleSlotStateIdentifier.ON_SALE && Has(ItemIdentifier.TILE_ERASER, 0)));
                Assert.Equal(1, (int)ServerSaleSlot(2)["ItemAmount"]);
                Press(Assert.IsType<FleaMarketItemOnSaleOwnPanel>(panels.CurrentPanel), "_removeFromSaleButton");
                Press(Assert.IsType<FleaMarketRemoveFromSalePanel>(panels.CurrentPanel), "_removeFromSaleButton");
                Assert.True(_game.RunUntil(() => Town.GetSaleSlot(2) == null && Has(ItemIdentifier.TILE_ERASER, 1)));
            });
        }

        // The owner advertises a slot on sale from the global chat's list of own adverts (where the slot panel's
        // advertise button leads); the advert goes out with the next chat message, for 5 gems.
        [Fact]
        public void AdvertisingASlotPostsItInTheGlobalChat()
        {
            FleaMarketSaleSlot slot = Slot(3);
            // One berry at a price of 4, which the advert's payload repeats below.
            slot.SetItemOnSale((int)ItemIdentifier.BERRIES, 1, 4);
            Assert.True(_game.RunUntil(() => Town.GetSaleSlot(3)?.SlotState == SaleSlotStateIdentifier.ON_SALE));
            int gems = Player.GetItemCount(ItemIdentifier.GEMS);
            ChatService chat = Service<ChatService>();
            // Baseline count, so a new message can be recognised without knowing the chat's
            // previous content.
            int posted = chat.GetGlobalMessages().Count;

            // The chat UI is built from arranged components, with the named private fields filled
            // by the given objects.
            ChatAdvertOwnItem advertItem = Arrange<ChatAdvertOwnItem>();
            ChatAdvertsContainer adverts = Arrange<ChatAdvertsContainer>(("_chatAdvertOwnItemPrefab", advertItem));
            ChatBubbleItem bubble = Arrange<ChatBubbleItem>(("_contentItems", new BaseBubbleContentItem[0]));
            PendingChatItem pending = Arrange<PendingChatItem>();
            AvatarScrollRect scroll = Arrange<AvatarScrollRect>();
            GlobalChatroomPanel chatroom = Arrange<GlobalChatroomPanel>(("_pendingChatItem", pending), ("_advertsContainer", adverts),
                                                                      ("_chatScrollRect", scroll), ("_localChatBubbleItemPrefab", bubble));
            chatroom.ChangeContent(ChatContentIdentifier.ADVERTS);
            chatroom.UpdateChatAdvertPanel(true);
            // The own-advert entry is picked by the sale slot id in its private state data, so
            // other adverts in the list are ignored.
            Press(adverts.GetComponentsInChildren<ChatAdvertOwnItem>().First(item => Get<SaleSlotStateData>(item, "_saleSlotStateData").UniqueId == 3),
                  "_advertiseItemButton");
            // The advert is sent only with this message, which the private send method posts.
            Call(chatroom, "TrySendMessage");

            // The advert costs 5 gems, checked on both client and server.
            Assert.True(_game.RunUntil(() => Has(ItemIdentifier.GEMS, gems - 5) && chat.GetGlobalMessages().Count > posted));
            ChatAdvertPayloadData advert = JsonConvert.DeserializeObject<ChatAdvertPayloadData>(chat.GetGlobalMessages().Last().Payload);
            Assert.Equal((int)ItemIdentifier.BERRIES, advert.ItemId);
            Assert.Equal(4, advert.Price);
            Assert.True(Town.GetAllSaleSlots(true).First(s => s.UniqueId == 3).IsAdvertised);

            // The slot is emptied again so later tests find slot 3 free.
            slot.RemoveItem();
            Assert.True(_game.RunUntil(() => Town.GetSaleSlot(3) == null));
            foreach (Component ui in new Component[] { chatroom, adverts, advertItem, bubble, pending, scroll })
            {
                Object.Destroy(ui.gameObject);
            }
        }

        // A friend bought the berries on slot 1 while the owner was away (town data); the owner collects the price.
        [Fact]
        public void CollectingASoldSlotPaysItsPriceAndEmptiesIt()
        {
            FleaMarketSaleSlot slot = Slot(1);
            // The slot comes from the fixture's town data already sold, so there is nothing to set
            // up.
            Assert.Equal(SaleSlotStateIdentifier.WAITING_FOR_COLLECTION, slot.SlotData.SlotState);
            int coins = Player.GetItemCount(ItemIdentifier.COINS);

            WithFleaMarketPanels((panels, input) =>
            {
                input.HandleInteraction(slot);
                Press(Assert.IsType<FleaMarketItemSoldOwnPanel>(panels.CurrentPanel), "_collectButton");

                // The stored sale was worth 30 coins, which collecting adds to the balance.
                Assert.True(_game.RunUntil(() => Town.GetSaleSlot(1) == null && Has(ItemIdentifier.COINS, coins + 30)));
                Assert.Null(ServerSaleSlot(1));
            });
        }

        // In Sarah's town (GameServer/Data/visits.json) her flea market sells 3 eggs for 45 coins; the player taps the slot
        // and buys them.
        [Fact]
        public void BuyingAtSarahsFleaMarketTradesCoinsForTheItems()
        {
            int coins = Player.GetItemCount(ItemIdentifier.COINS);
            int eggs = Player.GetItemCount(ItemIdentifier.EGG);
            // Travel loads the other town. The finally block travels home whatever happens, so
            // later tests run in the home town.
            _game.Travel(Town.ChangeToNPCInstance);
            try
            {
                FleaMarketBuilding market = ClientBuilding<FleaMarketBuilding>(903);
                FleaMarketSaleSlot slot = market.GetComponentsInChildren<FleaMarketSaleSlot>().First(s => s.SlotId == 1);
                Assert.Equal(SaleSlotStateIdentifier.ON_SALE, slot.SlotData.SlotState);

                WithFleaMarketPanels((panels, input) =>
                {
                    input.HandleInteraction(slot);
                    Press(Assert.IsType<FleaMarketItemOnSaleFriendPanel>(panels.CurrentPanel), "_buyItemButton");

                    // The slot goes to waiting-for-collection for the seller, and the buyer's
                    // coins and eggs change by the sale's 45 and 3.
                    Assert.True(_game.RunUntil(() => Town.GetSaleSlot(1)?.SlotState == SaleSlotStateIdentifier.WAITING_FOR_COLLECTION
                                                     && Has(ItemIdentifier.COINS, coins - 45) && Has(ItemIdentifier.EGG, eggs + 3)));
                    Assert.Equal(PanelViewIdentifier.FLEA_MARKET_ITEM_SOLD_FRIEND, panels.CurrentPanelId);
                });
                // The local player is recorded as the buyer on the client.
                Assert.Equal(Player.LanroraTag, Town.GetSaleSlot(1).PurchasingPlayer.LanroraTag);
                // The same change is saved in the server's stored data for the visited town, under
                // its first sale slot.
                JObject stored = (JObject)_game.Server.Data.Visits["SARAH#1000"]["TownData"]["SaleSlots"][0];
                Assert.Equal(SaleSlotStateIdentifier.WAITING_FOR_COLLECTION, stored["SlotState"].ToObject<SaleSlotStateIdentifier>());
                Assert.Equal(Player.LanroraTag, (string)stored["PurchasingPlayer"]["LanroraTag"]);
            }
            finally
            {
                _game.Travel(Town.ChangeToHomeInstance);
            }
        }

        // The bag of coins (product 1) costs 10 gems and brings 500 coins.
        [Fact]
        public void VirtualPurchaseTradesGemsForCoins()
        {
            int gems = Player.GetItemCount(ItemIdentifier.GEMS);
            int coins = Player.GetItemCount(ItemIdentifier.COINS);

            // Product 1 is bought with the virtual currency through the same path as the store
            // panel's buttons.
            Assert.Equal(PurchaseResult.SUCCESSFUL, Buy(PurchaseTypeIdentifier.VIRTUAL, 1));

            Assert.True(_game.RunUntil(() => Has(ItemIdentifier.GEMS, gems - 10) && Has(ItemIdentifier.COINS, coins + 500)));
        }

        // The mystery box (product 4) costs 20 gems and is opened at once into the inventory.
        [Fact]
        public void GachaBoxPurchaseOpensTheBoxIntoTheInventory()
        {
            // A copy of the counts before the purchase; the live inventory changes once the box
            // opens.
            var before = Player.GetInventory().ToDictionary(p => p.Key, p => p.Value);
            List<ItemTuple> received = null;
            // The event reports the box's contents, which the checks below compare against the
            // inventory.
            PlayerDataService.GachaBoxEventHandler opened = (box, items) => received = items;
            PlayerDataService.GachaBoxReceived += opened;
            try
            {
                Assert.Equal(PurchaseResult.SUCCESSFUL, Buy(PurchaseTypeIdentifier.VIRTUAL, 4));
            }
            finally
            {
                // Removed before the asserts, so a failing assert cannot leave the handler
                // attached.
                PlayerDataService.GachaBoxReceived -= opened;
            }

            // The coins in the box are random, between 50 and 100.
            Assert.Contains(received, item => item.Id == (int)ItemIdentifier.COINS && item.Value >= 50 && item.Value <= 100);
            // Item 2 is always checked, because it pays the box's price, and Distinct keeps an id
            // that appears twice in the box from being checked twice.
            foreach (int id in received.Select(item => item.Id).Append(2).Distinct())
            {
                // Expected count: what the player had, plus all of that id from the box, minus 20
                // for item 2. With 100 of item 2 and none in the box, the check waits for 80; an
                // item that was new starts from 0.
                int expected = before.GetValueOrDefault(id) + received.Where(item => item.Id == id).Sum(item => item.Value) - (id == 2 ? 20 : 0);
                Assert.True(_game.RunUntil(() => Has(id, expected)), "item " + id);
            }
        }

        // The free coins (product 3) come after a rewarded ad is watched to its end.
        [Fact]
        public void AdRewardGivesCoinsOnceTheAdIsWatched()
        {
            int coins = Player.GetItemCount(ItemIdentifier.COINS);

            // Called directly instead of through Buy, so the test waits on the coins rather than
            // on a PurchaseResult.
            Store.Purchase(PurchaseTypeIdentifier.AD, 3);

            Assert.True(_game.RunUntil(() => Has(ItemIdentifier.COINS, coins + 50)));
        }

        // The gems pack (product 2) is an in-app purchase. Unpaid, it fails; paid by the test's own call,
        // the server's receipt validation refuses it; on a mobile platform the local receipt validator refuses it first.
        [Fact]
        public void InAppPurchaseIsNotGranted()
        {
            int gems = Player.GetItemCount(ItemIdentifier.GEMS);
            // The store must be online, so the failures below come from the purchase itself and
            // not from an unavailable store.
            Assert.Equal(ServiceStatus.ONLINE, Store.Status);

            // Nothing is paid in this first attempt.
            Assert.Equal(PurchaseResult.FAILED, Buy(PurchaseTypeIdentifier.IAP, 2));

            // The flag is set again before each paid attempt.
            UnityEngine.Purchasing.StandardPurchasingModule.TestPayNextPurchase = true;
            Assert.Equal(PurchaseResult.FAILED, Buy(PurchaseTypeIdentifier.IAP, 2));

            // The platform is changed to Android for the mobile path and restored in finally, so
            // later tests see the real platform.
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

            // Thirty frames leave time for a late grant to appear before checking that the gems
            // did not change.
            PlayerLoop.RunFrames(30);
            Assert.True(Has(ItemIdentifier.GEMS, gems));
        }

        // A friend's client sends an internal notification over PubNub; the game receives it, keeps it when the app
        // pauses (and schedules the local notifications), and clears the scheduled ones when it resumes.
        [Fact]
        public void InternalNotificationFromAFriendIsReceivedAndKeptOnPause()
        {
            INotificationService notifications = Service<INotificationService>();
            NotificationDataTuple received = null;
            NotificationEventHandler handler = n => received = n;
            notifications.NotificationReceived += handler;
            // A made-up friend whose tag is the notification's sender.
            PlayerProfile friend = new PlayerProfile { Name = "Kai", LanroraTag = "eu-west-1:00000000-0000-4000-8000-000000000002" };
            NotificationDataTuple sent = new NotificationDataTuple(friend.LanroraTag, DateTime.UtcNow, NotificationCategory.INTERNAL,
                                                                   NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED, null);
            try
            {
                // A second PubNub client with the game's keys stands in for the friend and
                // publishes to the player's internal notifications channel.
                PubNubMessaging.Core.Pubnub friendsClient = new PubNubMessaging.Core.Pubnub(GameConfig.PubnubPublishKey, GameConfig.PubnubSubscribeKey, "", "", true);
                friendsClient.Publish<string>(DraroZo.Services.Utils.MessageUtils.GenerateChannelName(ChannelIdentifier.INTERNAL_NOTIFICATIONS, Player.LanroraTag),
                                              new InternalNotificationData { PlayerProfile = friend, SerializedNotification = JsonConvert.SerializeObject(sent) }, _ => { }, _ => { });
                Assert.True(_game.RunUntil(() => received != null));
            }
            finally
            {
                notifications.NotificationReceived -= handler;
            }
            // The unique id survives the JSON round trip, so the received notification is the one
            // sent.
            Assert.Equal(sent.UniqueId, received.UniqueId);
            Assert.Equal(NotificationContentIdentifier.FRIEND_REQUEST_RECEIVED, received.ContentId);
            Assert.Contains(notifications.GetReceivedNotifications(NotificationCategory.INTERNAL), n => n.UniqueId == sent.UniqueId);

            // Pausing writes the received notifications to PlayerPrefs and stores the scheduled
            // ones; resuming deletes the scheduled key.
            PlayerLoop.ApplicationPause(true);
            Assert.Contains(sent.UniqueId.ToString(), PlayerPrefs.GetString("Notifications"));
            Assert.True(PlayerPrefs.HasKey("ScheduledNotifications"));
            PlayerLoop.ApplicationPause(false);
            Assert.False(PlayerPrefs.HasKey("ScheduledNotifications"));
        }

        // Game events go to DeltaDNA; the end of a rewarded ad goes to AppsFlyer too.
        [Fact]
        public void AnalyticsEventsReachDeltaDnaAndAppsFlyer()
        {
            // All three calls run inside Logged, so the log lines they produce can be matched
            // below.
            string log = Logged(() =>
            {
                Service<GameEventService>().RecordTownVisit("home", Player.LanroraTag);
                ((UnityAdsService)Service<IAdsService>()).RecordAdEnded(AdViewStatus.WATCHED);
                ((DraroZo.Services.Client.Internal.IAnalyticsService)Field(typeof(GameEventService), "_analyticsService").GetValue(Service<GameEventService>()))
                    .Log("battleTime", new Dictionary<string, string> { { "duration", "1.5" } }, false);
            });

            // Each event is checked by its DeltaDNA log line and key parameters, not by exact
            // text.
            Assert.Matches("DDNA -- event .*\"eventName\":\"visitTown\".*\"townOwnerId\":\"" + Player.LanroraTag, log);
            Assert.Matches("DDNA -- event .*\"eventName\":\"adEnd\".*\"adViewStatus\":\"WATCHED\"", log);
            Assert.Matches("AppsFlyer -- trackRichEvent adEnd .*WATCHED", log);
            // A decimal number is sent as a number, not read as a date.
            Assert.Contains("\"eventName\":\"battleTime\",\"eventParams\":{\"duration\":1.5}", log);
        }
    }
}

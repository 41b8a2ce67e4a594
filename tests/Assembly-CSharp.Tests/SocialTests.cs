/*
 * Exercises the social features against the running game and the shared "Game" fixture's server
 * data. Other players act through their own PubNub clients or through messages the server sends.
 * Chat facts build chatroom panels around a bubble template made in code, then check both what
 * another player's client hears and what appears in the panel. Friend, follow, visit and gift
 * facts act through real panels or services, then wait with _game.RunUntil until the client and
 * the stored data both show the result. Moves between instances go through _game.Travel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Server;
using DraroZo.Services.Client;
using DraroZo.Services.Shared.Identifiers;
using DraroZo.Services.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubNubMessaging.Core;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // Social and chat: town chat bubbles, the chatrooms over PubNub, the Sarah bot, friends and Facebook,
    // follows, presence and the feed, visiting other towns, and gifts. The other players are the server stand-in's
    // (GameServer/Data friends.json and visits.json): Kai (a friend with a town), Mia and Noa (asking to be friends), Ole
    // (asked by the player).
    [Collection("Game")]
    public class SocialTests
    {
        /// <summary>
        /// LanroraTags of the fixture's other players; every lookup of those players below uses
        /// these as keys.
        /// </summary>
        private const string Kai = "eu-west-1:00000000-0000-4000-8000-000000000002";
        private const string Mia = "eu-west-1:00000000-0000-4000-8000-000000000003";
        private const string Noa = "eu-west-1:00000000-0000-4000-8000-000000000005";
        private const string Ole = "eu-west-1:00000000-0000-4000-8000-000000000004";
        /// <summary>
        /// The item id used as the berry item in the gift facts.
        /// </summary>
        private const int Berries = 201;

        private readonly GameFixture _game;

        public SocialTests(GameFixture game)
        {
            _game = game;
        }

        // A chat bubble prefab with one content item (an inactive template that the chatroom instantiates).
        private static ChatBubbleItem BubblePrefab<TContent>() where TContent : BaseBubbleContentItem
        {
            // Kept inactive: Unity does not wake components on an inactive object, so the template
            // itself never runs.
            GameObject template = new GameObject("ChatBubble");
            template.SetActive(false);
            ChatBubbleItem bubble = template.AddComponent<ChatBubbleItem>();
            GameObject content = new GameObject(typeof(TContent).Name);
            content.transform.SetParent(template.transform);
            // The bubble's private _contentItems holds the single content item, a child of the
            // template.
            Set(bubble, "_contentItems", new BaseBubbleContentItem[] { content.AddComponent<TContent>() });
            return bubble;
        }

        /// <summary>
        /// The caller's references come first, then the four every chatroom here needs. The same
        /// template serves as both the local and the remote bubble.
        /// </summary>
        private static T Chatroom<T>(ChatBubbleItem bubble, params (string Field, object Value)[] references) where T : ChatroomPanel =>
            Arrange<T>(references.Concat(new (string, object)[]
            {
                ("_pendingChatItem", Arrange<PendingChatItem>()), ("_chatScrollRect", Arrange<AvatarScrollRect>()),
                ("_localChatBubbleItemPrefab", bubble), ("_remoteChatBubbleItemPrefab", bubble)
            }).ToArray());

        // Another player's PubNub client, as the game's MessagingService makes one.
        private static Pubnub OtherPlayersPubnub(string lanroraTag) =>
            new Pubnub(GameConfig.PubnubPublishKey, GameConfig.PubnubSubscribeKey, string.Empty, string.Empty, true) { SessionUUID = lanroraTag };

        /// <summary>
        /// The payload is stored as a JSON string inside the message, so a receiver deserializes
        /// twice: first the message, then its payload.
        /// </summary>
        private static ChatMessageData Message(PlayerProfile sender, ChatMessagePayloadData payload, ChatPayloadType type = ChatPayloadType.MESSAGE) =>
            new ChatMessageData { PlayerProfile = sender, PayloadType = (int)type, Payload = JsonConvert.SerializeObject(payload) };

        #region Town chat bubbles

        [Fact]
        public void TownChatEmojiAndTextShowInTheLocalPlayersBubble()
        {
            UNETPlayer player = LocalPlayer;
            GameObject bubble = player.transform.Find("ChatBubble").gameObject;
            Assert.False(bubble.activeSelf);

            // Emoji 1, which shows the Emoji_Smile sprite.
            Service<ChatService>().SendTownChatMessage(1);

            // The bubble shows at once, with no frame run.
            Assert.True(bubble.activeSelf);
            Assert.True(Shown(player, "ChatBubble/Emoji"));
            Assert.Equal("Emoji_Smile", Widget<Image>(player, "ChatBubble/Emoji").sprite.name);
            // The bubble hides itself after a while; RunUntil waits for that before the text
            // message is sent.
            Assert.True(_game.RunUntil(() => !bubble.activeSelf));

            Service<ChatService>().SendTownChatMessage("hello town");

            Assert.True(bubble.activeSelf);
            Assert.Equal("hello town", Label(player, "ChatBubble/Label"));
        }

        #endregion

        #region Chatrooms

        [Fact]
        public void GlobalChatReachesOtherPlayersAndTheirAnswersArrive()
        {
            ChatService chat = Service<ChatService>();
            // The general chat's public channel, which both the game and Kai's client use.
            string channel = MessageUtils.GenerateChannelName(ChannelIdentifier.PUBLIC_CHAT, GameConfig.GeneralChatName);
            List<string> heardByKai = new List<string>();
            Pubnub kai = OtherPlayersPubnub(Kai);
            // Kai's subscribe callback gets the raw string, so the check below looks for the
            // message id inside it.
            kai.Subscribe<string>(channel, heardByKai.Add, c => { }, e => { });
            List<ChatMessageData> received = new List<ChatMessageData>();
            // Subscribe returns true on success, and received collects each message the game
            // delivers.
            Assert.True(chat.SubscribeToGlobalChannel(received.Add, r => { }, h => { }, (c, i, con, p) => { }));
            try
            {
                ChatMessageData mine = Message(Player.Profile, new ChatMessagePayloadData { SenderProfile = Player.Profile, Message = "hello town" });
                chat.SendGlobalMessage(mine);
                Assert.True(_game.RunUntil(() => heardByKai.Any(m => m.Contains(mine.MessageId))));

                PlayerProfile kaiProfile = new PlayerProfile("Kai", 1, 1, string.Empty) { LanroraTag = Kai };
                ChatMessageData answer = Message(kaiProfile, new ChatMessagePayloadData { SenderProfile = kaiProfile, Message = "hi Pip" });
                // Kai's answer goes out on the same channel. The game must deliver it and keep it
                // in its global messages.
                kai.Publish<string>(channel, answer, r => { }, e => { });
                Assert.True(_game.RunUntil(() => received.Any(m => m.MessageId == answer.MessageId)));
                Assert.Contains(chat.GetGlobalMessages(), m => m.MessageId == answer.MessageId);
            }
            finally
            {
                // Both subscriptions are dropped, so later facts are not fed from this channel.
                chat.UnsubscribeFromGlobalChannel(received.Add, r => { }, h => { }, (c, i, con, p) => { });
                kai.Unsubscribe<string>(channel, r => { }, r => { }, r => { }, e => { });
            }
        }

        [Fact]
        public void PrivateChatroomSendsAGiftAndOpensTheFriendsGift()
        {
            // Kai as the friends service has him, which the private channel and the panel need.
            PlayerProfile kaiProfile = Service<IFriendsService>().GetFriend(Kai);
            string channel = MessageUtils.GenerateChannelName(ChannelIdentifier.PRIVATE_CHAT, Player.LanroraTag, Kai);
            List<ChatGiftPayloadData> heardByKai = new List<ChatGiftPayloadData>();
            Pubnub kai = OtherPlayersPubnub(Kai);
            // The raw string is a JSON array whose first element is the chat message; its Payload
            // is then parsed as gift data.
            kai.Subscribe<string>(channel, m => heardByKai.Add(JsonConvert.DeserializeObject<ChatGiftPayloadData>(
                JsonConvert.DeserializeObject<ChatMessageData>(JArray.Parse(m)[0].ToString()).Payload)), c => { }, e => { });
            // Expected counts, starting from 10 berries. After the first send there are 9. Picking
            // another berry and then opening Kai's three gives 11, which is 10 - 1 - 1 + 3 with
            // the picked berry already counted out. The second send leaves 11.
            int berries = Player.GetItemCount(Berries);

            ChatBubbleItem bubble = BubblePrefab<GiftBubbleContentItem>();
            PrivateChatroomPanel panel = Chatroom<PrivateChatroomPanel>(bubble);
            try
            {
                panel.Setup();
                panel.SwitchChannel(kaiProfile);

                // A berry from the gift inventory, then the send button.
                Call(panel, "OnGiftInventoryItemPressed", Berries);
                Press(panel, "_sendMessageButton");
                // Kai must hear one berry, and the player's count must drop by one.
                Assert.True(_game.RunUntil(() => heardByKai.Any(g => g.Gift.Id == Berries && g.Gift.Value == 1) && Player.GetItemCount(Berries) == berries - 1));

                // Kai's gift arrives in a bubble; its open button adds it to the inventory and tells Kai it was opened.
                ChatMessageData fromKai = Message(kaiProfile, new ChatGiftPayloadData
                {
                    SenderProfile = kaiProfile,
                    RecipientsProfile = Player.Profile,
                    Gift = new ItemTuple { Id = Berries, Value = 3 },
                    HasBeenOpened = false
                }, ChatPayloadType.GIFT);
                // Kai's unopened gift of three berries, published on the private channel.
                kai.Publish<string>(channel, fromKai, r => { }, e => { });
                GiftBubbleContentItem received = null;
                // The received gift is the first bubble whose amount label reads "x3".
                Assert.True(_game.RunUntil(() => (received = panel.GetComponentsInChildren<GiftBubbleContentItem>().FirstOrDefault(g => Label(g, "_giftItemAmountLabel") == "x3")) != null));
                // A berry picked for the next gift before opening it stays picked, and goes with the send button.
                Call(panel, "OnGiftInventoryItemPressed", Berries);
                Press(received, "_openGiftButton");

                // Kai hears the opened gift of three, and the count ends at berries + 1, as traced
                // above.
                Assert.True(_game.RunUntil(() => heardByKai.Any(g => g.Gift.Value == 3 && g.HasBeenOpened) && Player.GetItemCount(Berries) == berries + 1));
                Press(panel, "_sendMessageButton");
                // Two one-berry gifts heard in all: the first send, and the berry picked before
                // opening.
                Assert.True(_game.RunUntil(() => heardByKai.Count(g => g.Gift.Id == Berries && g.Gift.Value == 1) == 2));
                Assert.Equal(berries + 1, Player.GetItemCount(Berries));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                Object.Destroy(bubble.gameObject);
                // Kai's client leaves the private channel.
                kai.Unsubscribe<string>(channel, r => { }, r => { }, r => { }, e => { });
            }
        }

        #endregion

        #region The Sarah bot

        [Fact]
        public void SarahAnswersInTheBotChatroomAndTheChatIsCached()
        {
            ChatBubbleItem bubble = BubblePrefab<TextBubbleContentItem>();
            // The input field is arranged separately and handed to the panel as _inputField, so
            // the fact can type into it.
            AvatarInputFieldTMPro input = Arrange<AvatarInputFieldTMPro>();
            BotChatroomPanel panel = Chatroom<BotChatroomPanel>(bubble, ("_inputField", input));
            try
            {
                panel.Setup();
                input.text = "hello Sarah";
                Press(panel, "_sendMessageButton");

                const string answer = "Hello! How is your town coming along?";
                // Sarah's reply is found by its exact text among the text bubbles.
                Assert.True(_game.RunUntil(() => panel.GetComponentsInChildren<TextBubbleContentItem>().Any(t => Label(t, "_messageLabel") == answer)));
                Assert.Contains(panel.GetComponentsInChildren<TextBubbleContentItem>(), t => Label(t, "_messageLabel") == "hello Sarah");
                // The bot chat sits in PlayerPrefs under BotMessages as a JSON list of chat
                // messages, with the answer inside a message's payload string.
                List<ChatMessageData> cached = JsonConvert.DeserializeObject<List<ChatMessageData>>(PlayerPrefs.GetString("BotMessages"));
                Assert.Contains(cached, m => m.PlayerProfile.LanroraTag == "Sarah#1" && m.Payload.Contains(answer));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                Object.Destroy(input.gameObject);
                Object.Destroy(bubble.gameObject);
            }
        }

        #endregion

        #region Friends and Facebook

        [Fact]
        public void FriendRequestsAreAcceptedDeclinedCancelledAndSent()
        {
            IFriendsService friends = Service<IFriendsService>();
            Assert.NotNull(friends.GetFriend(Kai));
            // Single throws unless each expected request is present exactly once, so this fact
            // needs the fixture's starting data.
            PlayerProfile mia = friends.GetIncomingFriendRequests().Single(p => p.LanroraTag == Mia);
            PlayerProfile noa = friends.GetIncomingFriendRequests().Single(p => p.LanroraTag == Noa);
            PlayerProfile ole = friends.GetOutgoingFriendRequests().Single(p => p.LanroraTag == Ole);
            // Ria is not in the fixture data; only the new request to her is expected.
            PlayerProfile ria = new PlayerProfile("Ria", 1, 1, string.Empty) { LanroraTag = "eu-west-1:00000000-0000-4000-8000-000000000006" };

            // The four requests are made without waiting between them, then checked together.
            friends.AcceptFriendRequest(mia);
            friends.DeclineFriendRequest(noa);
            friends.CancelFriendRequest(ole);
            friends.SendFriendRequest(ria);

            Assert.True(_game.RunUntil(() => friends.GetFriend(Mia) != null && !friends.IsRequestPending(Noa) && !friends.IsRequestPending(Ole) && friends.IsRequestPending(ria.LanroraTag)));
            // The stored data has Mia among the friends and no incoming requests left. Ole's
            // outgoing request is gone, and Ria's is the only one.
            Assert.True(_game.Stored(d => d.Friends.Any(p => p.UserId == Mia) && d.IncomingRequests.Count == 0));
            Assert.True(_game.Stored(d => d.OutgoingRequests.Select(p => p.UserId).SequenceEqual(new[] { ria.LanroraTag })));

            // The list as the server has it now.
            bool updated = false;
            FriendListEventHandler onUpdate = list => updated = true;
            friends.FriendListUpdated += onUpdate;
            // A fresh fetch from the server; the flag is set by the first FriendListUpdated event
            // after it.
            friends.FetchFriends();
            Assert.True(_game.RunUntil(() => updated));
            friends.FriendListUpdated -= onUpdate;
            // Sorted by tag, so Kai's tag comes before Mia's.
            Assert.Equal(new[] { Kai, Mia }, friends.GetAllFriends().Select(p => p.LanroraTag).OrderBy(t => t));
        }

        [Fact]
        public void ConnectFacebookButtonEndsAtTheCancelledSignIn()
        {
            ConnectSocialPlatformButton button = Arrange<ConnectSocialPlatformButton>();
            try
            {
                // Setup succeeds, and the button starts out unconnected.
                Assert.True(button.Setup());
                Assert.Equal("Connect", Label(button, "_connectionButtonLabel"));

                // The sign-in ends cancelled, so Facebook stays unconnected and the label stays
                // "Connect".
                Press(button, "_connectionButton");

                Assert.False(Service<SocialService>().IsSocialPlatformConnected(SocialPlatformIdentifier.FACEBOOK));
                Assert.Equal("Connect", Label(button, "_connectionButtonLabel"));
            }
            finally
            {
                Object.Destroy(button.gameObject);
            }
        }

        #endregion

        #region Follows, presence and the feed

        [Fact]
        public void FollowingAFriendFeedsItsComingOnlineUntilUnfollowed()
        {
            PlayerRelationshipService relationships = Service<PlayerRelationshipService>();
            IPlayerPresenceService presence = Service<IPlayerPresenceService>();
            List<string> feed = new List<string>();
            FeedService.FeedMessageHandler onFeed = feed.Add;
            Service<FeedService>().FeedMessageReceived += onFeed;
            PlayerInfoDropdown dropdown = Arrange<PlayerInfoDropdown>();
            try
            {
                // The dropdown is set up for Kai, with a callback that does nothing.
                dropdown.Setup(Service<IFriendsService>().GetFriend(Kai), p => { });
                // The follow is confirmed by the server before IsFollowingPlayer turns true.
                Press(dropdown, "_followButton");

                Assert.True(_game.RunUntil(() => relationships.IsFollowingPlayer(Kai)));
                Assert.Equal("Unfollow", Label(dropdown, "_followButtonLabel"));
                Assert.Contains("Started following Kai", feed);
                Assert.True(_game.Stored(d => d.FollowedPlayers.Any(p => (string)p["LanroraTag"] == Kai)));

                // Kai enters the town: the server's presence message.
                JObject kai = _game.Stored(d => d.KnownProfile(Kai));
                // Kai's stored profile is marked online, then sent to every client as a
                // one-element compact JSON array under ONLINE_PLAYERS.
                kai["IsOnline"] = true;
                NetworkServer.SendToAll((short)AvatarMessageCode.Presence,
                    new ActionPayloadEventMessage((int)PresenceUpdateIdentifier.ONLINE_PLAYERS, new JArray(kai).ToString(Formatting.None)));
                // A followed friend coming online adds a feed line and marks Kai as present.
                Assert.True(_game.RunUntil(() => feed.Contains("Kai came online!")));
                Assert.True(presence.IsPlayerOnline(Kai));
                Assert.Contains(presence.GetPresentPlayers(), p => p.LanroraTag == Kai);

                // The same button now unfollows.
                Press(dropdown, "_followButton");
                Assert.True(_game.RunUntil(() => !relationships.IsFollowingPlayer(Kai)));
                Assert.Equal("Follow", Label(dropdown, "_followButtonLabel"));
                Assert.Contains("Stopped following Kai", feed);
            }
            finally
            {
                Service<FeedService>().FeedMessageReceived -= onFeed;
                Object.Destroy(dropdown.gameObject);
            }
        }

        #endregion

        #region Visiting

        [Fact]
        public void VisitingAFriendsTownAndReturningHome()
        {
            // The UniqueId of the first stored building in the player's home town. It must be
            // absent while visiting and present again at home.
            long home = _game.Stored(d => (long)d.Town["Buildings"][0]["UniqueId"]);
            FriendProfileItem item = Arrange<FriendProfileItem>();
            Assert.True(item.Setup(Service<IFriendsService>().GetFriend(Kai)));

            // The visit button is pressed inside _game.Travel; afterwards Kai's town is the
            // current instance.
            _game.Travel(() => Press(item, "_visitFriendButton"));

            Assert.Equal(InstanceType.PLAYER, Town.CurrentInstanceType);
            Assert.Equal(PermissionsType.VISIT, Town.CurrentPermissions);
            Assert.Equal(Kai, Town.OwnerProfile.LanroraTag);
            Assert.Null(Town.GetBuilding(home));
            // 901 is the UniqueId of a building in Kai's town data, which shows only while
            // visiting.
            Assert.Contains(Object.FindObjectsOfType<BaseBuilding>(), b => b.StateData != null && b.StateData.UniqueId == 901);

            _game.Travel(Town.ChangeToHomeInstance);

            Assert.Equal(InstanceType.HOME, Town.CurrentInstanceType);
            // OWN is tested as a flag, so other permission bits may also be set at home.
            Assert.Equal(PermissionsType.OWN, Town.CurrentPermissions & PermissionsType.OWN);
            Assert.Equal(Player.LanroraTag, Town.OwnerProfile.LanroraTag);
            Assert.NotNull(Town.GetBuilding(home));
            Assert.Contains(Object.FindObjectsOfType<BaseBuilding>(), b => b.StateData != null && b.StateData.UniqueId == home);
        }

        [Fact]
        public void CommonAreaAndNpcTownAreAnnouncedAsWhatTheyAre()
        {
            List<InstanceType> announced = new List<InstanceType>();
            // Records the target of each change as it begins. The event is static, so the handler
            // is removed in finally.
            LevelInstanceService.InstanceChangeEventHandler onChange = (from, to) => announced.Add(to);
            LevelInstanceService.InstanceChangeBegan += onChange;
            try
            {
                _game.Travel(() => Town.ChangeInstance("common"));
                Assert.Equal(InstanceType.COMMON, Town.CurrentInstanceType);
                _game.Travel(Town.ChangeToNPCInstance);
                Assert.Equal(InstanceType.NPC, Town.CurrentInstanceType);
                _game.Travel(Town.ChangeToHomeInstance);
                Assert.Equal(InstanceType.HOME, Town.CurrentInstanceType);
            }
            finally
            {
                LevelInstanceService.InstanceChangeBegan -= onChange;
            }
            // Exactly one announcement per move, in order.
            Assert.Equal(new[] { InstanceType.COMMON, InstanceType.NPC, InstanceType.HOME }, announced);
        }

        #endregion

        #region Gifts

        [Fact]
        public void GiftPlacedInAFriendsTownLeavesTheInventoryAndStaysThere()
        {
            int berries = Player.GetItemCount(Berries);
            // Kai's town, entered by using his tag as the instance name.
            _game.Travel(() => Town.ChangeInstance(Kai));
            // The town scene's tile map and panel manager; PlaceGiftPanel as the inventory's GIFT button opens it.
            GameObject scene = new GameObject("TileMap");
            // Kept inactive while _tileSize is written, so the map wakes with a tile size of 1.
            // JsonUtility fills the private serialized field from the JSON.
            scene.SetActive(false);
            TileMapController map = scene.AddComponent<TileMapController>();
            JsonUtility.FromJsonOverwrite("{\"_tileSize\":1}", map);
            scene.SetActive(true);
            PanelManager panels = AddPanelManager();
            PlaceGiftPanel panel = Arrange<PlaceGiftPanel>();
            try
            {
                // Kai's home takes the tile (1, 1): the panel places nothing there. On the free tile (3, 0) it places the gift.
                panel.SetupGiftInfo(null, Berries, map.GetWorldPos(1, 1));
                // This press is on Kai's home tile: nothing is placed, and no berry leaves the
                // inventory.
                Press(panel, "_placeGiftButton");
                panel.SetupGiftInfo(null, Berries, map.GetWorldPos(3, 0));
                // This press is on the free tile and places the gift.
                Press(panel, "_placeGiftButton");

                // One client-side gift object, and exactly one berry gone, which shows the first
                // press placed nothing.
                Assert.True(_game.RunUntil(() => Object.FindObjectsOfType<GiftItem>().Any(g => g.isClient) && Player.GetItemCount(Berries) == berries - 1));
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                DestroyPanels(panels);
                Object.Destroy(scene);
                // Back home before the stored data is checked.
                _game.Travel(Town.ChangeToHomeInstance);
            }
            // The stored visit data for Kai's town holds exactly one gift: the one this player
            // placed on (3, 0).
            JObject placed = _game.Stored(d => (JObject)d.Visits[Kai]["TownData"]["Gifts"].Single());
            Assert.Equal(Player.LanroraTag, (string)placed["PlacerId"]);
            Assert.Equal(Berries, (int)placed["ItemId"]);
            Assert.Equal((3, 0), ((int)placed["TileCoordinate"]["x"], (int)placed["TileCoordinate"]["y"]));
            // The gift object placed in Kai's town does not appear in the home town.
            Assert.Empty(Object.FindObjectsOfType<GiftItem>());
        }

        [Fact]
        public void GiftFromAFriendIsOpenedAndCollected()
        {
            int berries = Player.GetItemCount(Berries);
            // The stored gift count in the player's own town before the gift is added.
            int gifts = _game.Stored(d => d.Town["Gifts"].Count());

            // Kai's client places the gift on a free tile of the player's town.
            Town.AddGift(Berries, 2, "Kai", 1, Kai, "for you", Town.GetTile(3, 3));
            // The server has stored the new gift. Its id is taken as the UniqueId of the last
            // stored gift.
            Assert.True(_game.RunUntil(() => _game.Stored(d => d.Town["Gifts"].Count()) == gifts + 1));
            long id = _game.Stored(d => (long)d.Town["Gifts"].Last()["UniqueId"]);
            GiftItem box = null;
            // Both the town's record and a client-side gift object must exist before the panel is
            // shown.
            Assert.True(_game.RunUntil(() => Town.GetGift(id) != null && (box = Object.FindObjectsOfType<GiftItem>().FirstOrDefault(g => g.isClient)) != null));
            Assert.Equal(Kai, Town.GetGift(id).PlacerId);

            // OpenGiftPanel's open button (as the gift box shows it), then the collect button of the CollectGiftPanel that it opens.
            PanelManager panels = AddPanelManager((PanelViewIdentifier.COLLECT_GIFT, "Prefabs/UI/Panels/CollectGiftPanel"));
            OpenGiftPanel panel = Arrange<OpenGiftPanel>();
            try
            {
                panel.ShowGiftInfo(Town.GetGift(id), box);
                Assert.Equal("Kai", Label(panel, "_giftSenderNameLabel"));
                Press(panel, "_openGiftButton");
                // Opening goes through the server, and the gift's IsOpen turns true when the
                // answer arrives.
                Assert.True(_game.RunUntil(() => Town.GetGift(id).IsOpen));
                CollectGiftPanel collect = Assert.IsType<CollectGiftPanel>(panels.CurrentPanel);
                Assert.Equal("for you", Label(collect, "_giftMessageLabel"));
                Press(collect, "_collectGiftButton");
            }
            finally
            {
                Object.Destroy(panel.gameObject);
                DestroyPanels(panels);
            }

            // Collecting gives the 2 berries and removes the gift from the town.
            Assert.True(_game.RunUntil(() => Player.GetItemCount(Berries) == berries + 2 && Town.GetGift(id) == null));
            Assert.Equal(gifts, _game.Stored(d => d.Town["Gifts"].Count()));
            // Unity's == reports a destroyed GiftItem as null, so this waits for the box to be
            // destroyed.
            Assert.True(_game.RunUntil(() => box == null));
        }

        #endregion
    }
}

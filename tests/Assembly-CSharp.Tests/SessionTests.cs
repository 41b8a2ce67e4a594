/*
 * Drives the running game from xUnit facts, checking connection upkeep, movement, settings,
 * profile edits, the debug panel, a raw game request and the cache. Most facts act through the
 * real UI or services. They then poll with _game.RunUntil until both the client state and the
 * server's stored data show the effect; the stored data is read through _game.Stored. Many facts
 * put back what they change in finally blocks, because later facts run in the same game. OnServer
 * temporarily wraps a NetworkServer handler so a fact can count or decode what the client sends,
 * while the server still handles every message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Server;
using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Shared;
using DraroZo.Services.Shared.Core;
using DraroZo.Services.Shared.Identifiers;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static DraroZo.Tests.TestArrange;

namespace DraroZo.Tests
{
    // Staying connected, reconnecting and quitting; walking and interacting; settings and profile; the debug panel and the
    // HUD; a game request through the live UNET link, and the services' cache.
    [Collection("Game")]
    public class SessionTests
    {
        /// <summary>
        /// Compared with the first packed value of a Command message, which the tap fact decodes as
        /// the command's hash.
        /// </summary>
        private const int CmdInteractHash = 1383040311; // UNETPlayer.kCmdCmdInteract

        /// <summary>
        /// The game host and server the facts drive, injected by xUnit. Facts in one xUnit
        /// collection run one at a time, which lets them share it.
        /// </summary>
        private readonly GameFixture _game;

        public SessionTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// Looked up again on every use, so after a rejoin it still returns whichever
        /// ServerProxyService the ServiceManager holds.
        /// </summary>
        private ServerProxyService Proxy => Internal<ServerProxyService>();

        // In the home town with the player spawned and the loading screen gone (the boot's fixture returns as the town
        // loads, before the loading screen has faded out; a rejoin while it fades would not reload the scene).
        private bool Settled => _game.Host.InTown && !Service<SceneControlService>().LoadingLevel && LocalPlayer != null && Proxy.SessionActive;

        // The core and internal services have no public getter on ServiceManager.
        private T Internal<T>() => (T)typeof(ServiceManager).GetMethod("GetService", BindingFlags.Instance | BindingFlags.NonPublic)
                                                          .MakeGenericMethod(typeof(T)).Invoke(AvatarInitializer.Instance.ServiceManager, null);

        // Shows the test each message that reaches one of the server's handlers, until disposed.
        private static System.IDisposable OnServer(short msgType, System.Action<NetworkMessage> seen)
        {
            // The handler registered now is captured, so the wrapper can forward to it and Dispose
            // can put it back. Wrappers nested on the same message type must be disposed innermost
            // first, or a wrapper stays installed.
            NetworkMessageDelegate handler = NetworkServer.handlers[msgType];
            NetworkServer.handlers[msgType] = msg =>
            {
                seen(msg);
                // The observer may have read from the message. Rewinding lets the server's own
                // handler read it from the start, which the tap fact's decoding of Command
                // messages relies on.
                msg.reader.SeekZero();
                handler(msg);
            };
            return new Undo(() => NetworkServer.handlers[msgType] = handler);
        }

        /// <summary>
        /// Runs the given action on each Dispose call; this is how OnServer's using blocks put the
        /// original handler back.
        /// </summary>
        private sealed class Undo : System.IDisposable
        {
            private readonly System.Action _undo;

            public Undo(System.Action undo)
            {
                _undo = undo;
            }

            public void Dispose() => _undo();
        }

        #region Stay connected, reconnect, quit

        [Fact]
        public void ResumeChecksTheLatencyOverTheSameLink()
        {
            // Kept to show at the end that a pause and resume keeps the same connection rather
            // than reconnecting.
            NetworkConnection link = Proxy.ClientConnection;
            IMultiplayerService multiplayer = Service<IMultiplayerService>();
            float latency = multiplayer.Latency;
            int checks = 0;
            // Counts LatencyCheck messages the server receives from here on, while the server
            // still handles each one.
            using (OnServer((short)AvatarMessageCode.LatencyCheck, msg => checks++))
            {
                // Well into a second: a sent time without its milliseconds would add hundreds of them to the latency.
                Assert.True(_game.RunUntil(() => System.DateTime.UtcNow.Millisecond is >= 300 and < 900));
                System.DateTime resumed = System.DateTime.UtcNow;
                // A pause followed by a resume is expected to send a new latency check, which the
                // counter and the changed Latency below both confirm.
                PlayerLoop.ApplicationPause(true);
                PlayerLoop.ApplicationPause(false);

                // Both must hold: a check reached the server, and its answer came back and changed
                // Latency from the value read before the pause.
                Assert.True(_game.RunUntil(() => checks > 0 && multiplayer.Latency != latency));
                // The in-process round trip: no longer than the time since the resume.
                Assert.InRange(multiplayer.Latency, 0, (float)(System.DateTime.UtcNow - resumed).TotalMilliseconds);
            }
            // The same connection object and a still-active session show that resuming did not
            // tear the link down.
            Assert.Same(link, Proxy.ClientConnection);
            Assert.True(Proxy.SessionActive);
        }

        [Fact]
        public void ReconnectButtonRejoinsTheSessionAndReloadsTheHomeTown()
        {
            // Starts from a settled town, so the rejoin below is a real reload, as the Settled
            // comment explains.
            Assert.True(_game.RunUntil(() => Settled));
            // Stored sessions before the rejoin; a reconnect must add exactly one.
            int sessions = _game.Stored(d => d.Sessions.Count);
            UNETPlayer before = LocalPlayer;
            // A LoadingScreenHandler made from its prefab, pointed at the live proxy, with its
            // reconnect dialog open.
            LoadingScreenHandler screen = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/LoadingScreenHandler")).GetComponent<LoadingScreenHandler>();
            screen.SetProxyService(Proxy);
            screen.ToggleReconnectDialog(true);

            int keepAlives = 0;
            // Counts KeepAlive messages at the server, taken below as evidence that the new
            // session is exchanging messages.
            using (OnServer((short)AvatarMessageCode.KeepAlive, msg => keepAlives++))
            {
                Press(screen, "ReconnectDialog/ReconnectButton");

                // The press ends the session at once, before any frame runs.
                Assert.False(Proxy.SessionActive);
                // First the scene must leave the home town, so the later Settled check cannot pass
                // on the old scene.
                Assert.True(_game.RunUntil(() => SceneManager.GetActiveScene().name != _game.Server.Data.SceneName));
                // Then the home town is back, with a new player and a live session that has sent
                // at least one keep-alive.
                Assert.True(_game.RunUntil(() => Settled && keepAlives > 0));
            }
            Assert.Equal(sessions + 1, _game.Stored(d => d.Sessions.Count));
            // A new UNETPlayer instance, and the one this client owns.
            Assert.NotSame(before, LocalPlayer);
            Assert.True(LocalPlayer.IsLocalPlayer);
            Assert.Equal(ServiceStatus.ONLINE, Service<SceneControlService>().Status);
        }

        // The quit itself (CloseAppPopup's confirm button -> Application.Quit -> AvatarInitializer.OnApplicationQuit ->
        // ServiceManager.HandleApplicationQuit) is not run in this shared game: MessagingService's part of it leaves the
        // chat channels for good, which no later test could get back. This is the server proxy's part of it.
        [Fact]
        public void QuitClosesTheServerLinkAndGoingOnlineAgainRejoinsTheHomeTown()
        {
            Assert.True(_game.RunUntil(() => Settled));
            ServerProxyService proxy = Proxy;
            // The player's network id, used after the quit to ask the server whether it still has
            // that object.
            NetworkInstanceId player = LocalPlayer.netId;

            // The proxy goes offline and drops its connection at once. The server's removal of the
            // player object takes frames, so only that check needs RunUntil.
            proxy.OnApplicationQuit();

            Assert.Equal(ServiceStatus.OFFLINE, proxy.Status);
            Assert.Null(proxy.ClientConnection);
            Assert.True(_game.RunUntil(() => NetworkServer.FindLocalObject(player) == null));

            // Reconnects with the same proxy instance; Settled then also requires a new local
            // player.
            proxy.GoOnline();

            Assert.True(_game.RunUntil(() => Settled));
            Assert.Equal(ServiceStatus.ONLINE, proxy.Status);
        }

        #endregion

        #region Walk around and interact

        [Fact]
        public void TapOnAWorldObjectInteractsThroughTheServerAndMoveOrdersWalkThePlayerOnBothSides()
        {
            UNETPlayer player = LocalPlayer;
            InputController input = Arrange<InputController>();
            PlayerLoop.RunFrames(1);
            // The first client-side networked object carrying a BaseBuilding. The town needs at
            // least one, or First throws.
            BaseBuilding building = ClientScene.objects.Values.Select(o => o.GetComponent<BaseBuilding>()).First(b => b != null);
            List<(int hash, uint netId, uint target)> commands = new List<(int, uint, uint)>();
            // C# evaluates tuple elements left to right, so each Command is read in order: a
            // packed hash, the sender's network id, then a packed value compared below with the
            // building's net id. OnServer rewinds the reader afterwards.
            using (OnServer(MsgType.Command, msg => commands.Add(((int)msg.reader.ReadPackedUInt32(), msg.reader.ReadNetworkId().Value, msg.reader.ReadPackedUInt32()))))
            {
                input.HandleInteraction(building);

                // Passes only if the server saw CmdInteract from this player for exactly that
                // building.
                Assert.True(_game.RunUntil(() => commands.Contains((CmdInteractHash, player.netId.Value, building.netId.Value))));
            }
            Object.Destroy(input.gameObject);

            // A point 3 units along x and 2 units back along z from where the player stands, with
            // y unchanged.
            Vector3 destination = player.transform.position + new Vector3(3f, 0f, -2f);
            // The server's object for the same player, so the walk can be checked on both sides of
            // the link.
            UNETPlayer serverCopy = ServerCopy<UNETPlayer>(player);
            player.MoveTo(destination);

            // Both the client's copy and the server's copy must come within 0.1 units of the
            // destination.
            Assert.True(_game.RunUntil(() => Vector3.Distance(player.transform.position, destination) < 0.1f
                                             && Vector3.Distance(serverCopy.transform.position, destination) < 0.1f));
        }

        #endregion

        #region Settings

        [Fact]
        public void SettingsPanelTogglesTheSoundAndTheGraphicsQuality()
        {
            GameManager manager = Game;
            bool muted = manager.AudioController.IsMuted;
            QualitySettingIdentifier quality = manager.QualitySettingsController.CurrentQualitySetting;
            // The opposite of the current setting: LOW_SPEC becomes HIGH_SPEC, and any other
            // setting becomes LOW_SPEC.
            QualitySettingIdentifier switched = quality == QualitySettingIdentifier.LOW_SPEC ? QualitySettingIdentifier.HIGH_SPEC : QualitySettingIdentifier.LOW_SPEC;
            PlayerSettingsPanel panel = Arrange<PlayerSettingsPanel>();
            panel.Setup();
            try
            {
                // One press of each toggle; every assertion below is the expected result of a
                // single flip.
                Press(panel, "_toggleSoundsButton");
                Press(panel, "_toggleGraphicsQualityButton");

                Assert.Equal(!muted, manager.AudioController.IsMuted);
                // If sound started muted, one press unmutes it, stores SoundOn as 1 and shows
                // "Sounds On". Otherwise it stores 0 and shows "Sounds Off".
                Assert.Equal(muted ? 1 : 0, PlayerPrefs.GetInt(PlayerPrefKeys.SoundOn));
                Assert.Equal(muted ? "Sounds On" : "Sounds Off", Label(panel, "_toggleSoundsButtonLabel"));
                Assert.Equal(switched, manager.QualitySettingsController.CurrentQualitySetting);
                Assert.Equal((int)switched, PlayerPrefs.GetInt("GraphicsQuality"));
                // The frame rate follows the quality: 60 for HIGH_SPEC, 30 for LOW_SPEC.
                Assert.Equal(switched == QualitySettingIdentifier.HIGH_SPEC ? 60 : 30, Application.targetFrameRate);
                Assert.Equal(switched == QualitySettingIdentifier.HIGH_SPEC ? "Graphics High" : "Graphics Low",
                             Label(panel, "_toggleGraphicsQualityButtonLabel"));
            }
            finally
            {
                // Put back through the controllers rather than by pressing the buttons again, so
                // the starting values return whatever state the assertions left.
                manager.AudioController.SetMute(muted);
                manager.QualitySettingsController.SetQualitySetting(quality);
                Object.Destroy(panel.gameObject);
            }
        }

        #endregion

        #region Profile, refund notice

        [Fact]
        public void ProfileEditsGoToTheServerAndComeBackToThePlayerAndThePanel()
        {
            PlayerDataService pds = Player;
            string name = pds.PlayerName;
            string quote = pds.PersonalQuote;
            int avatar = pds.AvatarId;
            int customization = pds.CustomizationId;
            // Each new value differs from the current one. The name swaps between two choices, and
            // the avatar is 2 if it is 1 and 1 otherwise.
            string newName = name == "Nova" ? "Lumen" : "Nova";
            int newAvatar = avatar == 1 ? 2 : 1;
            List<CustomizationData> customizations = Config.GetAllCustomizations();
            // The customization after the current one in config order, wrapping round. With four
            // customizations and the current one at index 3, (3 + 1) % 4 picks index 0. If the
            // current id is absent, FindIndex gives -1, so index 0 is picked too. The right arrow
            // below is expected to land on it.
            int nextCustomization = customizations[(customizations.FindIndex(c => c.CustomizationId == customization) + 1) % customizations.Count].CustomizationId;
            PanelManager panels = Arrange<PanelManager>();
            PlayerProfilePanel profile = Arrange<PlayerProfilePanel>();
            CharacterSelectionPanel characters = Arrange<CharacterSelectionPanel>();
            foreach (SkinnedMeshRenderer character in characters.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                character.sharedMaterial = new Material(Shader.Find("Standard")); // as the panel's prefab has them
            }
            characters.Setup();
            try
            {
                // The name and quote fields are edited by firing their onEndEdit events, the
                // callback a finished edit raises.
                Widget<TMP_InputField>(profile, "_playerNameInputField").onEndEdit.Invoke(newName);
                Widget<TMP_InputField>(profile, "_playerQuoteInputField").onEndEdit.Invoke("Carpe diem");
                pds.ChangeAvatarId(newAvatar); // the profile panel's avatar group, whose options come from its prefab
                // One step right, then select; the expected choice is nextCustomization computed
                // above.
                Press(characters, "_rightArrowButton");
                Press(characters, "_selectButton");

                // All four edits have gone to the server and come back into PlayerDataService.
                Assert.True(_game.RunUntil(() => pds.PlayerName == newName && pds.PersonalQuote == "Carpe diem" && pds.AvatarId == newAvatar
                                                 && pds.CustomizationId == nextCustomization));
                Assert.Equal(newName, Widget<TMP_InputField>(profile, "_playerNameInputField").text);
                Assert.Equal("Carpe diem", Widget<TMP_InputField>(profile, "_playerQuoteInputField").text);
                // The name is accepted, so the rejection label stays hidden.
                Assert.False(Shown(profile, "_invalidPlayerNameLabel"));
                // The server's stored profile holds the same four values, read in a single Stored
                // call.
                Assert.Equal((newName, "Carpe diem", newAvatar, nextCustomization),
                             _game.Stored(d => ((string)d.Profile["Name"], (string)d.Profile["PersonalQuote"], (int)d.Profile["AvatarId"], (int)d.Profile["CustomizationId"])));
            }
            finally
            {
                // Restored through PlayerDataService, so the server's copy goes back too. The wait
                // covers only the name and the customization.
                pds.ChangePlayername(name);
                pds.ChangePersonalQuote(quote);
                pds.ChangeAvatarId(avatar);
                pds.ChangeCustomization(customization);
                _game.RunUntil(() => pds.PlayerName == name && pds.CustomizationId == customization);
                Object.Destroy(characters.gameObject);
                Object.Destroy(profile.gameObject);
                Object.Destroy(panels.gameObject);
            }
        }

        [Fact]
        public void OnboardingNameDialogShowsTheServersRejectionAndTakesTheNextName()
        {
            string name = Player.PlayerName;
            // Swaps between two names, so the new name always differs from the current one.
            string newName = name == "Zephyr" ? "Quill" : "Zephyr";
            PanelManager panels = Arrange<PanelManager>();
            OnboardingUsernameDialog dialog = Arrange<OnboardingUsernameDialog>();
            InputField field = Widget<InputField>(dialog, "_inputTextField");
            TextMeshProUGUI invalid = Widget<TextMeshProUGUI>(dialog, "_invalidPlayerNameLabel");
            bool done = false;
            // The callback marks the dialog as finished and is expected to run only once a name is
            // accepted.
            dialog.Activate(() => done = true);
            try
            {
                // A one-letter name, which the server rejects as TOO_SHORT.
                field.text = "X";
                dialog.ChangeUsername();

                // The rejection comes from the server, so the label shows only after some frames.
                Assert.True(_game.RunUntil(() => invalid.gameObject.activeSelf));
                Assert.Equal(UIUtils.GetPlayerNameErrorMessage(PlayerNameChangeResultIdentifier.TOO_SHORT), invalid.text);
                // On rejection the field reverts to the current name, and the player's name is
                // unchanged.
                Assert.Equal(name, field.text);
                Assert.Equal(name, Player.PlayerName);
                Assert.False(done);

                field.text = newName;
                dialog.ChangeUsername();

                Assert.True(_game.RunUntil(() => done));
                Assert.Equal(newName, Player.PlayerName);
                Assert.False(invalid.gameObject.activeSelf);
            }
            finally
            {
                Player.ChangePlayername(name);
                _game.RunUntil(() => Player.PlayerName == name);
                Object.Destroy(dialog.gameObject);
                Object.Destroy(panels.gameObject);
            }
        }

        [Fact]
        public void ConfirmingTheRefundNoticeHidesItForGoodAndGrantsTheGems()
        {
            // The gem count before the confirm; the confirm must add exactly 150.
            int gems = Player.GetItemCount(ItemIdentifier.GEMS);
            PanelManager panels = Arrange<PanelManager>();
            RefundInfoPanel notice = Arrange<RefundInfoPanel>();
            notice.Setup();
            PlayerPrefs.SetInt("ShowRefundInfo", 1); // as the merge from a version before 1.14 leaves it
            try
            {
                Press(notice, "_confirmButton");

                // The press clears the pref at once. The gems need the server's answer, hence
                // RunUntil.
                Assert.Equal(0, PlayerPrefs.GetInt("ShowRefundInfo"));
                Assert.True(_game.RunUntil(() => Player.GetItemCount(ItemIdentifier.GEMS) == gems + 150));
                // The server's own gem count agrees with the client.
                Assert.Equal(gems + 150, _game.ServerItem(ItemIdentifier.GEMS));
            }
            finally
            {
                Object.Destroy(notice.gameObject);
                Object.Destroy(panels.gameObject);
            }
        }

        #endregion

        #region Debug panel and HUD

        [Fact]
        public void DebugPanelSetsAnItemAmountSkipsToTheNextLevelAndTogglesTheDebugHud()
        {
            PlayerDataService pds = Player;
            int wood = pds.GetItemCount(ItemIdentifier.WOOD);
            int level = pds.PlayerLevel;
            PanelManager panels = Arrange<PanelManager>();
            DebugPanel debug = Arrange<DebugPanel>();
            debug.Setup();
            try
            {
                Dropdown items = Widget<Dropdown>(debug, "_itemSelectDropdown");
                // Wood is selected by setting the dropdown's value. The amount field then shows
                // the current wood count, as the next assertion checks.
                items.value = items.options.FindIndex(o => o.text == "Wood");
                InputField amount = Widget<InputField>(debug, "_itemAmountInput");
                Assert.Equal(wood.ToString(), amount.text);
                // Seven more than now, so the set is a visible change. The level target is one
                // above the current level.
                amount.text = (wood + 7).ToString();
                Press(debug, "_setItemAmountButton");
                Widget<InputField>(debug, "_targetPlayerLevelInput").text = (level + 1).ToString();
                Press(debug, "_skipToLevelButton");

                // Both debug requests pass through the server before the player's data changes.
                Assert.True(_game.RunUntil(() => pds.GetItemCount(ItemIdentifier.WOOD) == wood + 7 && pds.PlayerLevel == level + 1));
                // In the stored state, the inventory is keyed by the item id as a string, and the
                // level sits in the profile.
                Assert.Equal((wood + 7, level + 1), _game.Stored(d => ((int)d.PlayerState["Inventory"][((int)ItemIdentifier.WOOD).ToString()], (int)d.Profile["PlayerLevel"])));

                Press(debug, "_toggleDebugHUDButton");
                // Two frames let the HUD fill its text after it is turned on.
                PlayerLoop.RunFrames(2);
                DebugHUD hud = panels.GetComponentInChildren<DebugHUD>();
                Assert.Equal(1, PlayerPrefs.GetInt("DebugHUD"));
                Assert.Contains("Latency", hud.GetComponentInChildren<TextMeshProUGUI>().text);
                Assert.Equal("Debug HUD Enabled", Label(debug, "_toggleDebugHUDButtonLabel"));

                Press(debug, "_toggleDebugHUDButton");
                // A second press hides the HUD again and stores 0.
                Assert.False(hud.gameObject.activeSelf);
                Assert.Equal(0, PlayerPrefs.GetInt("DebugHUD"));
            }
            finally
            {
                // Adds the difference back, which is negative after the set: with 10 wood at the
                // start and 17 now, AddItem gets -7.
                pds.AddItem(ItemIdentifier.WOOD, wood - pds.GetItemCount(ItemIdentifier.WOOD));
                pds.SkipToLevel(level);
                _game.RunUntil(() => pds.GetItemCount(ItemIdentifier.WOOD) == wood && pds.PlayerLevel == level);
                Object.Destroy(debug.gameObject);
                Object.Destroy(panels.gameObject);
            }
        }

        [Fact]
        public void SkipTutorialCompletesTheOnboardingUnderARandomNameAndReturnsHome()
        {
            // The skip ends in a change of instance, so the town must be settled before the press.
            Assert.True(_game.RunUntil(() => Settled));
            BaseGameConfigurationService config = Config;
            List<int> quests = config.GetAllOnboardingQuests().Select(q => q.Id).ToList();
            string name = Player.PlayerName;
            // A deep copy, so the completed list can be put back unchanged after the skip has
            // rewritten the stored one.
            JToken completed = _game.Stored(d => d.PlayerState["CompletedOnboardingQuests"].DeepClone());
            DebugPanel debug = Arrange<DebugPanel>();
            debug.Setup();

            Press(debug, "_skipTutorialButton");

            Assert.True(_game.RunUntil(() => !Proxy.SessionActive)); // ChangeToHomeInstance, once the quests are all complete
            string randomName = Player.PlayerName;
            // The random name must be a configured name followed by an integer, such as "Fox"
            // followed by "42". A bare configured name fails, because TryParse rejects the empty
            // suffix.
            Assert.Contains(config.RandomPlayerNames, n => randomName.StartsWith(n) && int.TryParse(randomName.Substring(n.Length), out _));
            Assert.All(quests, id => Assert.True(Player.IsOnboardingQuestComplete((OnboardingQuestIdentifier)id)));
            Assert.Equal(randomName, _game.Stored(d => (string)d.Profile["Name"]));
            // Every onboarding quest id is in the server's completed list.
            Assert.Empty(quests.Except(_game.Stored(d => d.PlayerState["CompletedOnboardingQuests"].Values<int>().ToList())));

            // The stored player as it was, which the home town's session brings back.
            lock (_game.Server.Data.Sync)
            {
                // Written under Data.Sync, so the edit does not interleave with other code that
                // takes that lock.
                _game.Server.Data.Profile["Name"] = name;
                _game.Server.Data.PlayerState["CompletedOnboardingQuests"] = completed;
            }
            // The home town's rejoin loads the restored name from the server.
            Assert.True(_game.RunUntil(() => Settled));
            Assert.Equal(name, Player.PlayerName);
        }

        #endregion

        #region A game request over the live link; the services' cache

        [Fact]
        public void GameStateRequestReachesTheServersHandlerAsSentAndItsAnswerUpdatesThePlayer()
        {
            string quote = Player.PersonalQuote;
            // Non-ASCII letters, quotes and braces, which must survive the message's serialization
            // and the server's JSON storage unchanged.
            const string sent = "Ünïcode \"quoted\" ✓ {json}";
            try
            {
                // Sent straight through the proxy rather than through PlayerDataService, so only
                // the message encoding and the server's handler are exercised.
                Proxy.SendMessage(QosType.ReliableFragmented, AvatarMessageCode.GameStateUpdateReadStatic,
                    new GameStateUpdateRequestMessage((int)GameStateUpdateIdentifiers.PERSONAL_QUOTE,
                        new Dictionary<GameStateParameterIdentifier, object> { { GameStateParameterIdentifier.VALUE, sent } }));

                // The server's answer is what updates the player's quote.
                Assert.True(_game.RunUntil(() => Player.PersonalQuote == sent));
                Assert.Equal(sent, _game.Stored(d => (string)d.Profile["PersonalQuote"]));
            }
            finally
            {
                Player.ChangePersonalQuote(quote);
                _game.RunUntil(() => Player.PersonalQuote == quote);
            }
        }

        [Fact]
        public void ServicesCacheTheirDataThroughTheCacheServiceWhichClearsItsKeys()
        {
            // The cache service has no public getter, so it is fetched through Internal.
            ICacheService cache = Internal<ICacheService>();
            // Removed first, so the read after the resume shows the key was written again.
            cache.DeleteFromCache("Notifications");
            bool cleared = false;
            CacheEventHandler onCleared = () => cleared = true;
            cache.CacheCleared += onCleared;

            // A pause then a resume, after which the Notifications entry is expected back in the
            // cache.
            PlayerLoop.ApplicationPause(true);
            PlayerLoop.ApplicationPause(false);

            Assert.NotNull(cache.ReadFromCache<List<NotificationDataTuple>>("Notifications"));
            Assert.True(cache.WriteToCache("PlayerProfile", Player.Profile));
            // A written profile reads back with the same tag.
            Assert.Equal(Player.Profile.LanroraTag, cache.ReadFromCache<PlayerProfile>("PlayerProfile").LanroraTag);

            // CacheCleared must be raised during this call, since the flag is checked without
            // running frames, and both keys must be gone.
            cache.ClearCache();
            cache.CacheCleared -= onCleared;

            Assert.True(cleared);
            Assert.Null(cache.ReadFromCache<PlayerProfile>("PlayerProfile"));
            Assert.Null(cache.ReadFromCache<List<NotificationDataTuple>>("Notifications"));
        }

        #endregion
    }
}

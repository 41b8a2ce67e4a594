using System;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Avatar.Events;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // NPCs, minions, battle and minigames: chat with an NPC (and the Sarah fake player), the minions' attack on
    // the town, the common-area battle waves, the fishing minigame and the bonfire.
    [Collection("Game")]
    public class NpcTests
    {
        private readonly GameFixture _game;

        public NpcTests(GameFixture game)
        {
            _game = game;
        }

        // A serialized array of a script's [Serializable] entries, as the scene holds it: here one entry with these values.
        private static void SetOne(object target, string field, params (string Name, object Value)[] values)
        {
            // The element type of the array field.
            Type type = Field(target.GetType(), field).FieldType.GetElementType();
            // true lets a non-public constructor be used.
            object entry = Activator.CreateInstance(type, true);
            foreach ((string name, object value) in values)
            {
                // Each name must match a public field of the entry type.
                type.GetField(name).SetValue(entry, value);
            }
            Array array = Array.CreateInstance(type, 1);
            array.SetValue(entry, 0);
            Set(target, field, array);
        }

        // The town scene's click blocker (a scene object): one FULL_SCREEN blocker with its button.
        private static ClickBlockerController AddClickBlocker()
        {
            GameObject go = new GameObject("ClickBlockerController");
            // Kept inactive while its array is set, so the controller only wakes once the blocker
            // set is there.
            go.SetActive(false);
            ClickBlockerController controller = go.AddComponent<ClickBlockerController>();
            GameObject blocker = new GameObject("FullScreen");
            blocker.transform.SetParent(go.transform);
            SetOne(controller, "_clickBlockerSets", ("Id", ClickBlockerIdentifier.FULL_SCREEN),
                   ("ClickBlockerGroup", blocker.AddComponent<RectTransform>()), ("Button", blocker.AddComponent<Button>()));
            go.SetActive(true);
            return controller;
        }

        [Fact]
        public void ChatWithAnNpcRunsFromStartToEnd()
        {
            NPC kiyu = ClientObject<NPC>(n => n.CharacterIdentifier == CharacterIdentifier.KIYU);
            // The session's data must give Kiyu an active quest.
            Assert.True(kiyu.HasBehaviour(NPCBehaviourIdentifier.QUEST_ACTIVE));
            ClickBlockerController blocker = AddClickBlocker();
            try
            {
                bool ended = false;
                NPCChatController chat = Game.NPCChatController;
                chat.StartChat(kiyu, 1, () => ended = true);

                // The server's answers: the chat begins, the player's tap goes on, a line, the end.
                NPCChatController serverChat = ServerCopy<NPCChatController>(chat);
                // The server copy sends each target call to this client, as the server would.
                serverChat.CallTargetHandleChatBegun(ToClient, ServerCopy<NetworkIdentity>(kiyu));
                Assert.True(_game.RunUntil(() => chat.NPCChatActive));
                GameObject fullScreen = blocker.transform.Find("FullScreen").gameObject;
                // The full-screen blocker stays up for the whole chat and goes when it ends.
                Assert.True(fullScreen.activeSelf);

                serverChat.CallTargetHandleChatUpdated(ToClient, "Hello there");
                Assert.True(_game.RunUntil(() => Label(kiyu, "ChatBubble/Label") == "Hello there"));

                serverChat.CallTargetHandleChatEnded(ToClient);
                Assert.True(_game.RunUntil(() => ended));
                Assert.False(chat.NPCChatActive);
                Assert.False(fullScreen.activeSelf);
            }
            finally
            {
                Object.Destroy(blocker.gameObject);
            }
        }

        [Fact]
        public void TappingSarahShowsHerAsAPlayer()
        {
            PanelManager panels = new GameObject("PanelManager").AddComponent<PanelManager>();
            SetOne(panels, "_popups", ("Id", PopupIdentifier.SOCIAL_INTERACTION), ("PrefabPath", "Prefabs/UI/Popups/SocialInteractionPopup"),
                   ("Type", PanelTypeIdentifier.OVERLAY));
            UNETPlayer player = LocalPlayer;
            CharacterIdentifier interacted = CharacterIdentifier.NONE;
            NPC.NPCEventHandler onInteracted = id => interacted = id;
            // The event is static and the session outlives this test, so the handler is removed in
            // the finally.
            NPC.InteractedWithNPC += onInteracted;
            // Sarah visits the town: the server adds her (here on the town request that adds an NPC).
            Vector3 at = player.transform.position + new Vector3(2f, 0f, 0f);
            Town.AddNPC((int)CharacterIdentifier.SARAH, new SerializableVector3(at.x, at.y, at.z));
            FakePlayerNPC sarah = null;
            try
            {
                Assert.True(_game.RunUntil(() => (sarah = ClientObject<FakePlayerNPC>()) != null));
                Assert.True(sarah.HasBehaviour(NPCBehaviourIdentifier.PATROLLING));
                // The tap (its server part is the server's), then the server's answer to the tapping player.
                player.SetInteractionTarget(sarah, Town.CurrentPermissions);
                // The client side of the tap, then the server's answer sent through the server
                // copy.
                ServerCopy<NPC>(sarah).CallTargetInteract(ToClient);
                Assert.True(_game.RunUntil(() => interacted == CharacterIdentifier.SARAH));
                SocialInteractionPopup popup = Object.FindObjectOfType<SocialInteractionPopup>();
                Assert.Equal("Sarah", Label(popup, "Name"));
                Assert.True(Shown(popup, "Visit"));
            }
            finally
            {
                NPC.InteractedWithNPC -= onInteracted;
                if (sarah != null)
                {
                    Town.RemoveNPC(sarah.UniqueId);
                    // Waits until the destroyed client object compares equal to null.
                    _game.RunUntil(() => sarah == null);
                }
                Object.Destroy(panels.gameObject);
                foreach (SocialInteractionPopup popup in Object.FindObjectsOfType<SocialInteractionPopup>())
                {
                    Object.Destroy(popup.gameObject);
                }
            }
        }

        [Fact]
        public void MinionsAttackingTheTownAreFoughtOff()
        {
            PanelManager panels = new GameObject("PanelManager").AddComponent<PanelManager>();
            int began = 0, ended = 0;
            BaseMinion minion = null, died = null;
            PlayerTownBattleEventHandler.BattleEventHandler onBegan = () => began++, onEnded = () => ended++;
            BaseMinion.MinionEventHandler onAdded = (id, m) => minion = m, onDied = (id, m) => died = m;
            PlayerTownBattleEventHandler.PlayerTownBattleBegan += onBegan;
            PlayerTownBattleEventHandler.PlayerTownBattleEnded += onEnded;
            BaseMinion.MinionAdded += onAdded;
            BaseMinion.MinionDied += onDied;
            try
            {
                PlayerTownBattleEventHandler battle = ClientObject<PlayerTownBattleEventHandler>();
                // The client-side call is made directly; the handlers run at once, so the count is
                // checked without waiting.
                Call(battle, "RpcBattleBegan");
                Assert.Equal(1, began);
                TextMeshProUGUI toast = Object.FindObjectOfType<Toast>().GetComponentInChildren<TextMeshProUGUI>();
                Assert.Equal(PlayerTownBattleEventHandler.EVENT_NOTIFICATION_MESSAGE, toast.text);

                // A minion enters the town (the request that onboarding sends): the server spawns it.
                UNETPlayer player = LocalPlayer;
                Vector3 at = player.transform.position + new Vector3(3f, 0f, 1f);
                // A minion placed 3 units to the side of the player and 1 unit ahead of it.
                Town.AddMinion((int)CharacterIdentifier.ENEMY_1, new SerializableVector3(at.x, at.y, at.z));
                Assert.True(_game.RunUntil(() => minion != null));
                long uniqueId = minion.UniqueId;
                Assert.NotNull(Town.GetMinion(uniqueId));

                // The player's tap on the minion: walk up to it and strike (the hit is the server's).
                NavMeshAgent agent = player.GetComponent<UnityEngine.AI.NavMeshAgent>();
                player.Attack(minion);
                Assert.True(agent.hasPath);
                Assert.True(_game.RunUntil(() => !agent.hasPath));
                // The walk ends within 1.75 units of the minion's attack target.
                Assert.True(Vector3.Distance(player.transform.position, minion.AttackTarget.position) <= 1.75f);

                // The server: the minion dies and is removed, the battle ends.
                Call(minion, "RpcMinionDied");
                Assert.Same(minion, died);
                Town.RemoveMinion(uniqueId);
                // Removed on both sides: the client object is gone and the town no longer lists
                // it.
                Assert.True(_game.RunUntil(() => minion == null && Town.GetMinion(uniqueId) == null));
                Call(battle, "RpcBattleEnded");
                Assert.Equal(1, ended);
            }
            finally
            {
                PlayerTownBattleEventHandler.PlayerTownBattleBegan -= onBegan;
                PlayerTownBattleEventHandler.PlayerTownBattleEnded -= onEnded;
                BaseMinion.MinionAdded -= onAdded;
                BaseMinion.MinionDied -= onDied;
                Object.Destroy(panels.gameObject);
            }
        }

        [Fact]
        public void CommonAreaBattleBringsItsWavesAndPaysItsLoot()
        {
            // The battle ground is in the common instance; the finally travels back, so the next
            // test starts in the home town.
            _game.Travel(() => Town.ChangeInstance("common"));
            // The common area's battle ground: its manager with the eight spawn points and the entry and exit triggers (scene
            // objects), and the panels with the battle overlay.
            PanelManager panels = AddPanelManager((PanelViewIdentifier.BATTLE_SCORE, "Prefabs/UI/Panels/BattleResultsPanel"));
            BattleOverlayHandler overlay = Arrange<BattleOverlayHandler>(panels.transform);
            UNETPlayer local = LocalPlayer;
            GameObject ground = new GameObject("BattleGround");
            BattleManager battle = ground.AddComponent<BattleManager>();
            Transform[] spawnPoints = new Transform[8];
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                spawnPoints[i] = new GameObject("SpawnPoint").transform;
                spawnPoints[i].SetParent(ground.transform);
                // The points sit at x offsets 4 to 11 and z offset 4 from the player; point 1,
                // where ENEMY_2 appears, is at +(5, 0, 4).
                spawnPoints[i].position = local.transform.position + new Vector3(4f + i, 0f, 4f);
            }
            Set(battle, "_spawnPoints", spawnPoints);
            BattleTrigger entry = new GameObject("Entry").AddComponent<BattleTrigger>();
            BattleTrigger exit = new GameObject("Exit").AddComponent<BattleTrigger>();
            Set(entry, "_isEntryTrigger", true);
            entry.transform.SetParent(ground.transform);
            exit.transform.SetParent(ground.transform);
            int coins = Player.GetItemCount(ItemIdentifier.COINS);
            Func<int> storedMinions = () => _game.Stored(d => d.TownList("Minions").Count);
            int minions = storedMinions();
            try
            {
                // One frame lets the new components start before the trigger is called.
                UnityEngine.PlayerLoop.RunFrames(1);
                // The player walks through the entry (physics calls the trigger).
                Call(entry, "OnTriggerEnter", local.GetComponent<Collider>());
                Assert.True(battle.BattleModeEnabled);
                Assert.Equal(100, local.HealthController.HP);

                // The first wave's two enemies: the server spawns them at their spawn points, the manager tracks both.
                Dictionary<CharacterIdentifier, NPC> enemies = Get<Dictionary<CharacterIdentifier, NPC>>(battle, "_enemyLookup");
                Assert.True(_game.RunUntil(() => enemies.Count == 2));
                // The server stores both spawned enemies as minions of the instance.
                Assert.Equal(minions + 2, storedMinions());
                Assert.Equal(spawnPoints[1].position, enemies[CharacterIdentifier.ENEMY_2].transform.position);

                // A coin dropped beside the player flies to it and is collected.
                BattleCollectableItem loot = new GameObject("Loot").AddComponent<BattleCollectableItem>();
                loot.transform.position = local.transform.position + new Vector3(1f, 0f, 0f);
                // Collected loot destroys its own object.
                Assert.True(_game.RunUntil(() => loot == null));

                // The server's part: both enemies die and are removed. The next wave is announced and asked for.
                foreach (NPC enemy in enemies.Values.ToList())
                {
                    Call(enemy, "RpcMinionDied");
                    Town.RemoveMinion(enemy.UniqueId);
                }
                // Each death removes the enemy from the manager's lookup.
                Assert.Empty(enemies);
                Assert.Equal("ENEMY WAVE: 2", Label(overlay, "_battleInfoText"));

                Call(exit, "OnTriggerEnter", local.GetComponent<Collider>());
                Assert.False(battle.BattleModeEnabled);
                // Leaving pays the single coin collected, on the client and in the server's
                // inventory.
                Assert.True(_game.RunUntil(() => Player.GetItemCount(ItemIdentifier.COINS) == coins + 1));
                Assert.Equal(coins + 1, _game.ServerItem(ItemIdentifier.COINS));
                BattleResultsPanel results = (BattleResultsPanel)panels.CurrentPanel;
                Assert.Equal("Gold collected: 1", Label(results, "Loot"));
                Assert.Equal("Enemies killed: 2", Label(results, "KillCount"));
                Assert.True(Shown(results, "Won"));
                // The second wave's enemies arrive after the battle, and stay out of it.
                Assert.True(_game.RunUntil(() => storedMinions() == minions + 2));
                Assert.Empty(enemies);

                // Walking in again and out while the new first wave stands kills none of it.
                Call(entry, "OnTriggerEnter", local.GetComponent<Collider>());
                Assert.True(_game.RunUntil(() => enemies.Count == 2));
                Call(exit, "OnTriggerEnter", local.GetComponent<Collider>());
                Assert.Empty(enemies);
                // The second visit's results count only kills made during it.
                Assert.Equal("Enemies killed: 0", Label((BattleResultsPanel)panels.CurrentPanel, "KillCount"));
            }
            finally
            {
                Object.Destroy(ground);
                Object.Destroy(panels.gameObject);
                foreach (BasePanel panel in Object.FindObjectsOfType<BasePanel>())
                {
                    Object.Destroy(panel.gameObject);
                }
                // Every minion of the instance is removed and the stored count is awaited, so the
                // common area is left as it was found.
                Town.GetAllMinions().ForEach(minion => Town.RemoveMinion(minion.UniqueId));
                _game.RunUntil(() => storedMinions() == minions);
                _game.Travel(Town.ChangeToHomeInstance);
            }
        }

        [Fact]
        public void FishingRunsFromTheSpotToTheCatchAndOut()
        {
            // What the scene holds around the pond: panels, input, camera, the tagged fishing UI and the networked pond with
            // its spot (a prefab here), which the server spawns.
            PanelManager panels = new GameObject("PanelManager").AddComponent<PanelManager>();
            InputController input = new GameObject("InputController").AddComponent<InputController>();
            CameraManager cameras = new GameObject("Camera", typeof(Camera)).AddComponent<CameraManager>();
            LureUIItem lures = new GameObject("Lures").AddComponent<LureUIItem>();
            FishingMinigameUI ui = Arrange<FishingMinigameUI>(("_lureUIItem", lures));
            GameObject uiObject = ui.gameObject;
            uiObject.tag = "FishingUI";
            GameObject pondObject = new GameObject("Pond");
            // Inactive while its fields are set and while it is registered as the prefab, so
            // neither the template nor its copies wake half-configured.
            pondObject.SetActive(false);
            FishingMinigame pond = pondObject.AddComponent<FishingMinigame>();
            FishingMinigameSpot spot = new GameObject("Spot").AddComponent<FishingMinigameSpot>();
            spot.transform.SetParent(pondObject.transform);
            Set(pond, "_identifier", "Pond");
            Set(pond, "MinigameIdentifier", MinigameIdentifier.FISHING);
            Set(pond, "_minigameUITag", "FishingUI");
            Set(pond, "_minigamePlayerSpots", new List<MinigameSpot> { spot });
            Set(pond, "_minigameTutorialPopupList", new List<PopupIdentifier> { PopupIdentifier.FISHING_TUTORIAL_LURE });
            // Registering the template lets the client build its own copy when the server spawns
            // one.
            ClientScene.RegisterPrefab(pondObject);
            GameObject serverPond = Object.Instantiate(pondObject);
            serverPond.SetActive(true);
            NetworkServer.Spawn(serverPond);
            // With the key gone, entering counts as the first time and sets it to 1.
            PlayerPrefs.DeleteKey("FishingMinigameTutorialSeen");
            UNETPlayer player = LocalPlayer;
            NetworkConnection toClient = ClientScene.readyConnection;
            try
            {
                // From here on, pond and spot are the client's copies.
                Assert.True(_game.RunUntil(() => (pond = ClientObject<FishingMinigame>()) != null));
                spot = pond.GetComponentInChildren<FishingMinigameSpot>();

                // The server's fish list puts a fish in the pond: its object swims to the fish's target, and goes with it.
                Fish fish = null;
                pond.GetComponent<FishHandler>().FishAdded += f => fish = f;
                FishSyncList serverFishes = Get<FishSyncList>(serverPond.GetComponent<FishHandler>(), "_syncedFishes");
                serverFishes.Add(new SyncedFish { UniqueId = 1, Type = (int)FishType.COMMON, State = (int)FishState.SWIMMING, Target = new Vector2(0, 2) });
                Assert.True(_game.RunUntil(() => fish != null));
                Transform fishObject = fish.CurrentGameObject.transform;
                // Here the fish's target (0, 2) ends at the world position (0, -1.5, 2).
                Assert.True(_game.RunUntil(() => fishObject.position == new Vector3(0, -1.5f, 2)));
                serverFishes.RemoveAt(0);
                // Removing the fish from the synced list destroys its object on the client.
                Assert.True(_game.RunUntil(() => fishObject == null));

                // The tap on the spot asks the server to enter; the server lets the player in.
                player.SetInteractionTarget(spot, Town.CurrentPermissions);
                Call(pond, "TargetEnterMinigame", toClient, player.NetworkIdentity, 0);
                Assert.True(uiObject.activeSelf);
                Assert.True(ui.ExitButton.gameObject.activeSelf);
                Assert.Equal(1, PlayerPrefs.GetInt("FishingMinigameTutorialSeen"));

                // A fish bites: the catch indicator shows, the player taps it in time and the catch goes to the server.
                Call(pond, "TargetFishHooked", toClient, 0, 5f, pond.transform.position, false);
                GameObject indicator = Get<GameObject>(ui, "_catchIndicatorParent");
                Assert.True(_game.RunUntil(() => indicator.activeSelf));
                Get<Button>(ui, "_catchIndicator").onClick.Invoke();
                // The tap in time hides the indicator at once, and the player stays in the
                // minigame.
                Assert.False(indicator.activeSelf);
                Assert.True(ui.ExitButton.gameObject.activeSelf);

                // The exit button leaves the minigame.
                ui.ExitButton.onClick.Invoke();
                Assert.False(uiObject.activeSelf);
            }
            finally
            {
                foreach (Component c in new Component[] { panels, input, cameras, ui, lures })
                {
                    Object.Destroy(c.gameObject);
                }
                // Destroys the spawned server pond together with its client copy; the inactive
                // template is destroyed on its own.
                NetworkServer.Destroy(serverPond);
                Object.Destroy(pondObject);
            }
        }

        [Fact]
        public void TappingTheBonfireStirsIt()
        {
            PanelManager panels = new GameObject("PanelManager").AddComponent<PanelManager>();
            BonFire bonfire = Arrange<BonFire>();
            try
            {
                LocalPlayer.SetInteractionTarget(bonfire, Town.CurrentPermissions);
                // The tap sets the animator's "Tap" flag and starts the star particles in the same
                // call.
                Assert.True(Get<Animator>(bonfire, "_animator").GetBool("Tap"));
                Assert.True(Get<ParticleSystem>(bonfire, "_starParticles").isPlaying);
            }
            finally
            {
                Object.Destroy(panels.gameObject);
                Object.Destroy(bonfire.gameObject);
            }
        }
    }
}

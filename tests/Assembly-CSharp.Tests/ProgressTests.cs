using System;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Server;
using DraroZo.Services.Shared;
using DraroZo.Services.Shared.Identifiers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // Harvesting, loot, quests and progression: berry bushes, mining and bombs, loot, onboarding steps, NPC
    // quests, the quest board, level-ups with their rewards, milestones and feature unlocks.
    [Collection("Game")]
    public class ProgressTests
    {
        private readonly GameFixture _game;

        public ProgressTests(GameFixture game)
        {
            _game = game;
        }

        // The player taps a berry bush, walks to it and picks its berries (the server's collect message).
        [Fact]
        public void PickingABerryBushAddsItsBerries()
        {
            BerryBushHarvestable bush = ClientObject<BerryBushHarvestable>();
            int berries = Player.GetItemCount((int)bush.CollectedItemId);
            LocalPlayer.SetInteractionTarget(bush, Town.CurrentPermissions);
            // The collect message is only sent once the player stands at the bush, so the walk has
            // to end within half a unit of its interaction point first.
            Assert.True(_game.RunUntil(() => Vector3.Distance(LocalPlayer.transform.position, bush.GetInteractionPoint()) < 0.5f));

            // The server's message stands for one berry, so the count is expected to rise by
            // exactly one.
            Call(bush, "TargetCollectCollectable", null, (int)bush.CollectedItemId, false, 1);
            Assert.True(_game.RunUntil(() => Player.GetItemCount((int)bush.CollectedItemId) == berries + 1));
            // The server's stored count has to agree with the client's, not only the client's
            // inventory.
            Assert.Equal(berries + 1, _game.ServerItem((int)bush.CollectedItemId));
        }

        // Harvesting, the tool branch: the bush harvested with its tool (dropped on it) uses the tool up and ends the harvest.
        [Fact]
        public void HarvestingABerryBushWithItsToolUsesTheTool()
        {
            BerryBushHarvestable bush = ClientObject<BerryBushHarvestable>();
            int tools = Player.GetItemCount(bush.RequiredToolId);
            bush.Harvest();
            // One harvest takes RequiredToolAmount tools on both sides: with 5 shovels and an
            // amount of 1, both counts end at 4.
            Assert.True(_game.RunUntil(() => Player.GetItemCount(bush.RequiredToolId) == tools - bush.RequiredToolAmount));
            Assert.Equal(tools - bush.RequiredToolAmount, _game.ServerItem(bush.RequiredToolId));
            // An ended harvest clears the player's target, and that is the last thing to happen.
            Assert.True(_game.RunUntil(() => LocalPlayer.TargetHarvestable == null));
        }

        // A rock mined with a shovel takes a hit for each of its stones, then uses the tool up.
        [Fact]
        public void MiningARockUsesTheToolOnceItIsEmptied()
        {
            MiningHarvestable rock = ClientObject<MiningHarvestable>();
            int tools = Player.GetItemCount(rock.RequiredToolId);
            rock.Harvest();
            Assert.True(_game.RunUntil(() => Player.GetItemCount(rock.RequiredToolId) == tools - rock.RequiredToolAmount));
            Assert.Equal(tools - rock.RequiredToolAmount, _game.ServerItem(rock.RequiredToolId));
            // The tool is only used up once every stone has been taken, so the rock must read
            // empty by then.
            Assert.Equal(0, rock.CurrentAmountOfCollectables);
            Assert.True(_game.RunUntil(() => LocalPlayer.TargetHarvestable == null));
        }

        // Bombs: a bomb placed in the town (the server's part: the town's new harvestable, then its object) counts
        // down on its timer; it explodes once its time has passed and, the explosion played, leaves the town.
        [Fact]
        public void APlacedBombExplodesOnceItsTimeHasPassedAndLeavesTheTown()
        {
            GameObject serverBomb = Object.Instantiate(Resources.Load<GameObject>("NetworkedPrefabs/Harvestables/Bomb"));
            // Placed three seconds less than its explosion delay ago.
            float delay = Get<float>(serverBomb.GetComponent<BombItem>(), "_explosionDelay");
            // The start time is set back by the delay less three seconds. With a 10 second delay
            // it reads 7 seconds ago, which leaves 3 seconds on the timer, long enough for the
            // label to still count seconds a few frames in.
            HarvestableStateData state = new HarvestableStateData(_game.Server.Data.NextUniqueId(), 3, 1, PermissionsType.VISIT, new SerializableVector2i(6, 6))
            {
                CurrentState = HarvestableStateIdentifier.HARVESTABLE, CurrentStateStartTime = DateTime.UtcNow.AddSeconds(3 - delay)
            };
            // The state is stored in the server's town list so that the explosion can remove it
            // from there, which is checked at the end.
            _game.Server.Data.TownList("Harvestables").Add(JObject.FromObject(state));
            ToClient.Send((short)AvatarMessageCode.Town, new TownDataUpdateEventMessage((int)InstanceActionIdentifier.HARVESTABLE_UPDATE, JsonConvert.SerializeObject(state)));
            // Init comes before Spawn so the spawned object carries this state. The client copy is
            // found by its UniqueId.
            serverBomb.GetComponent<BombItem>().Init(state);
            NetworkServer.Spawn(serverBomb);
            try
            {
                BombItem bomb = null;
                // The assignment inside the condition keeps the client bomb once it has appeared.
                Assert.True(_game.RunUntil(() => (bomb = ClientObject<BombItem>(b => b.StateData?.UniqueId == state.UniqueId)) != null));
                Animator animator = Get<Animator>(bomb, "_animator");
                // A few frames in, with seconds still left, the bomb must not be exploding yet.
                PlayerLoop.RunFrames(3);
                Assert.False(animator.GetBool("Explode"));
                Assert.EndsWith("sec", Label(bomb.GetComponentInChildren<BombFloatingUIItem>(), "_timerLabel"));
                Assert.True(_game.RunUntil(() => animator.GetBool("Explode")));

                // The event at the end of the explosion clip is raised by hand; the bomb leaves
                // the town only after it.
                bomb.GetComponentInChildren<AnimationEventHandler>().CallEvent(AnimationEventIdentifier.BOMB_EXPLOSION_END);
                // Once the bomb is destroyed, the bomb variable compares equal to null by Unity's
                // object equality.
                Assert.True(_game.RunUntil(() => Town.GetHarvestable(state.UniqueId) == null && bomb == null));
                Assert.Null(_game.Server.Data.FindInTown("Harvestables", state.UniqueId));
            }
            finally
            {
                // This runs even when an assertion fails, so no server bomb is left for later
                // tests.
                NetworkServer.Destroy(serverBomb);
            }
        }

        // A coin dropped in the town lies there to be tapped, and is gone from the town once picked up.
        [Fact]
        public void DroppedLootIsSpawnedAndPickedUp()
        {
            Town.AddLoot(1, 10, new SerializableVector3(4, 0, 4), new SerializableVector3(4, 0, 5), null);
            Assert.True(_game.RunUntil(() => ClientObject<LootItem>() != null));
            LootItem coin = ClientObject<LootItem>();
            // The newest entry of the server's Loot list is this coin's id.
            long uniqueId = (long)_game.Server.Data.TownList("Loot").Last()["UniqueId"];
            Assert.NotNull(Town.GetLoot(uniqueId));
            // The coin lies at the second position passed to AddLoot, not the first.
            Assert.Equal(new Vector3(4, 0, 5), coin.transform.position);

            LocalPlayer.SetInteractionTarget(coin, Town.CurrentPermissions);
            // The target is set before the removal, so the coin is removed while the player is
            // heading for it.
            Town.RemoveLoot(uniqueId);
            Assert.True(_game.RunUntil(() => Town.GetLoot(uniqueId) == null && coin == null));
        }

        // The next onboarding step (INTRODUCE_DECORATION, open from level 3 on) starts by itself, its giver Kiyu
        // is asked to take it up, and once the player has talked to Kiyu (the server's answers) the step is complete.
        [Fact]
        public void OnboardingStepStartsAndIsCompletedAfterTheGiversDialog()
        {
            const int quest = (int)OnboardingQuestIdentifier.INTRODUCE_DECORATION;
            int level = Player.PlayerLevel;
            ClickBlockerController blocker = new GameObject("ClickBlockerController").AddComponent<ClickBlockerController>();
            OnboardingManager onboarding = null;
            try
            {
                // Math.Max never lowers the level. The level from before the test is restored
                // afterwards.
                Player.SkipToLevel(Math.Max(level, 3));
                Assert.True(_game.RunUntil(() => Player.PlayerLevel >= 3));
                Assert.False(Player.IsOnboardingQuestComplete((OnboardingQuestIdentifier)quest));
                // The manager is created only after level 3 is reached, so it starts the step at
                // once.
                onboarding = new GameObject("OnboardingManager").AddComponent<OnboardingManager>();
                Assert.True(_game.RunUntil(() => Player.GetAllOngoingOnboardingQuests().Any(q => q.Id == quest)));

                // After the quest's delay, the manager asks Kiyu (a [Command]); the server answers once the player talks to Kiyu.
                NPCActionHandler npcActions = LocalPlayer.GetComponent<NPCActionHandler>();
                // The Target calls below only do something once the manager has registered its
                // callback, so the test waits for that field first.
                Assert.True(_game.RunUntil(() => Get<object>(npcActions, "_interactionOnboardingCallback") != null));
                // The immediate callback is invoked before the interaction callback.
                Call(npcActions, "TargetInvokeImmediateOnboardingCallback", (NetworkConnection)null);
                Call(npcActions, "TargetInvokeInteractionOnboardingCallback", (NetworkConnection)null);
                Assert.Equal(quest, (int)onboarding.ActiveQuestID);

                // The step's dialog with Kiyu runs, then ends: the quest is complete.
                NPCChatController chat = Game.NPCChatController;
                NPCChatController serverChat = ServerCopy<NPCChatController>(chat);
                // The chat's end is sent to the client by the server's copy of the controller.
                serverChat.CallTargetHandleChatEnded(ToClient);
                Assert.True(_game.RunUntil(() => Player.IsOnboardingQuestComplete((OnboardingQuestIdentifier)quest)));
                Assert.Contains(quest, _game.Server.Data.PlayerState["CompletedOnboardingQuests"].Select(q => (int)q));
            }
            finally
            {
                // The manager is null when the test failed before creating it.
                if (onboarding != null)
                {
                    Object.Destroy(onboarding.gameObject);
                }
                Object.Destroy(blocker.gameObject);
                Player.SkipToLevel(level);
                _game.RunUntil(() => Player.PlayerLevel == level);
            }
        }

        // Kiyu's quest (the server's message) opens the quest panel with the player's progress; it can be accepted
        // only with the required items, and answering it closes the panel.
        [Fact]
        public void NpcQuestPanelShowsTheProgressAndClosesOnAnswer()
        {
            NPC kiyu = ClientObject<NPC>(n => n.CharacterIdentifier == CharacterIdentifier.KIYU);
            Quest quest = Player.GetOngoingQuest((int)CharacterIdentifier.KIYU);
            ItemTuple required = quest.RequiredItems[0];
            int have = Player.GetItemCount(required.Id);
            PanelManager panels = AddPanelManager((PanelViewIdentifier.QUESTS, "Prefabs/UI/Panels/QuestPanel"));
            try
            {
                // Accepting is allowed only when the player holds at least the required amount.
                // The reward is given as coins.
                Call(kiyu.GetComponent<QuestActiveBehaviour>(), "TargetShowQuestPanel", null, new[] { required.Id }, new[] { required.Value },
                          new[] { have }, new[] { (int)ItemIdentifier.COINS }, new[] { quest.GoldReward }, quest.ExpReward, "Berries!", have >= required.Value, false);
                QuestPanel panel = panels.CurrentPanel as QuestPanel;
                Assert.NotNull(panel);
                Assert.Equal(PanelViewIdentifier.QUESTS, panels.CurrentPanelId);
                // Single makes sure there is exactly one active progress item.
                TradeQuestProgressItem progress = Object.FindObjectsOfType<TradeQuestProgressItem>().Single(i => i.isActiveAndEnabled);
                // The shown amount is capped at the required one: holding 5 of 3 reads "3/3".
                Assert.Equal(Math.Min(have, required.Value) + "/" + required.Value, Label(progress, "_progressAmountLabel"));
                Assert.Equal(have >= required.Value, Widget<Button>(panel, "_acceptButton").interactable);

                Press(panel, "_declineButton");
                // Declining closes the panel and returns to IDLE.
                Assert.Equal(PanelViewIdentifier.IDLE, panels.CurrentPanelId);
            }
            finally
            {
                DestroyPanels(panels);
            }
        }

        // The quest board (opened by the server's answer to a tap) lists the quest of its slot; completing it asks the
        // server, and on its answers the slot shows the quest complete and the quest's (hidden) milestone completes, which the
        // server stores.
        [Fact]
        public void QuestBoardCompletesTheQuestOfASlot()
        {
            QuestGiverBuilding board = ClientObject<QuestGiverBuilding>();
            QuestGiverBuilding serverBoard = ServerCopy<QuestGiverBuilding>(board);
            Quest quest = new Quest(2, QuestSize.QUEST_BUILDING_SHORT, 0, 1) { GoldReward = 30, ExpReward = 10 };
            quest.RequiredItems.Add(new ItemTuple { Id = (int)ItemIdentifier.WOOD, Value = 1 });
            PanelManager panels = AddPanelManager((PanelViewIdentifier.QUEST_GIVER_BUILDING, "Prefabs/UI/Panels/QuestGiverBuildingPanel"));
            // Single requires exactly one COMPLETE_QUEST milestone for this quest, or the test
            // fails here.
            int milestone = Config.GetAllMilestones().Single(m => m.Type == (int)MilestoneTypeIdentifier.COMPLETE_QUEST && m.TrackedId == quest.QuestId).Id;
            // This copy of the stored list is used both to build the new list and to restore the
            // old one at the end.
            JArray completedQuests = _game.Stored(d => (JArray)d.PlayerState["CompletedQuests"].DeepClone());
            try
            {
                // The server's quest roll fills the slot, and the server answers the player's tap on the board.
                serverBoard.QuestSlotList.Add(new QuestGiverBuilding.SyncedQuestSlot { SlotId = 1, Quest = new SyncedQuest(quest, 500), QuestAvailable = true });
                // The server's slot list has to reach the client's board before the tap is
                // answered.
                Assert.True(_game.RunUntil(() => board.QuestSlotList.Count == 1));
                Call(board, "TargetHandleInteraction", null, Town.CurrentPermissions, true);
                Assert.Equal(PanelViewIdentifier.QUEST_GIVER_BUILDING, panels.CurrentPanelId);

                QuestSlotItem slot = Object.FindObjectsOfType<QuestSlotItem>().Single();
                Button complete = Widget<Button>(slot, "_completeQuestButton");
                Assert.True(complete.interactable);
                complete.onClick.Invoke();
                // This is the server's answer to the complete button's request.
                Call(LocalPlayer.GetComponent<BuildingActionHandler>(), "TargetInvokeCompleteQuestCallback", null, true);
                Assert.True(Shown(slot, "_questCompleteGroup"));
                // The message carries the whole list: the quests stored before the test plus this
                // one.
                SendCompletedQuests(new JArray(completedQuests.Append(quest.QuestId)));
                Assert.True(_game.RunUntil(() => Player.IsMilestoneComplete(milestone)));
                Assert.True(Player.IsQuestComplete(quest.QuestId));
                Assert.Contains(milestone, _game.Stored(d => d.PlayerState["Milestones"].Select(m => (int)m).ToList()));
            }
            finally
            {
                // Sending the list from before the test makes the quest read as incomplete again
                // for later tests.
                SendCompletedQuests(completedQuests);
                _game.RunUntil(() => !Player.IsQuestComplete(quest.QuestId));
                serverBoard.QuestSlotList.Clear();
                DestroyPanels(panels);
            }
        }

        // The server's game-state message with the player's completed quests (sent by its quest logic, which is not rebuilt).
        private static void SendCompletedQuests(JArray quests) => NetworkServer.SendToAll((short)AvatarMessageCode.GameState,
            new ActionPayloadEventMessage((int)GameStateUpdateIdentifiers.QUEST_COMPLETE, quests.ToString(Formatting.None)));

        // A level-up from the server raises the player's level, unlocks the level's features and completes the level's
        // (hidden) milestone, which the server stores; the level's reward box, placed in the town on a level-up, gives the
        // level's rewards when the player taps it.
        [Fact]
        public void LevelingUpUnlocksFeaturesAndTheRewardBoxGivesTheLevelsRewards()
        {
            PanelManager panels = AddPanelManager();
            FeatureManager features = Game.FeatureManager;
            int level = Player.PlayerLevel;
            // The next level's config must unlock at least one feature; only the first one is
            // checked.
            PlayerLevelConfigData next = Config.GetPlayerLevelData(level + 1);
            Assert.True(next.GetUnlockEntriesOfCategory(UnlockCategoryIdentifier.FEATURE, out var unlocks, false));
            FeatureUnlockIdentifier feature = (FeatureUnlockIdentifier)unlocks[0].UnlockId;
            // Single requires exactly one level-up milestone for the next level.
            int milestone = Config.GetAllMilestones().Single(m => m.Type == (int)MilestoneTypeIdentifier.PLAYER_LEVEL_UP && m.TrackedId == level + 1).Id;
            try
            {
                Assert.False(features.IsFeatureUnlocked(feature, Player.PlayerLevel));
                Player.SkipToLevel(level + 1);
                Assert.True(_game.RunUntil(() => Player.PlayerLevel == level + 1));
                Assert.True(features.IsFeatureUnlocked(feature, Player.PlayerLevel));
                Assert.True(_game.RunUntil(() => Player.IsMilestoneComplete(milestone)));
                Assert.Contains(milestone, _game.Stored(d => d.PlayerState["Milestones"].Select(m => (int)m).ToList()));

                int coins = Player.GetItemCount(ItemIdentifier.COINS);
                Town.AddLevelRewardBox(level + 1, Player.LanroraTag);
                // The test waits for a box whose rewards have arrived, not just for the box
                // itself.
                Assert.True(_game.RunUntil(() => ClientObject<LevelUpRewardBox>(b => b.RewardBoxStateData?.Rewards.Count > 0) != null));
                LevelUpRewardBox box = ClientObject<LevelUpRewardBox>();
                long uniqueId = box.RewardBoxStateData.UniqueId;
                LocalPlayer.SetInteractionTarget(box, Town.CurrentPermissions);
                // First throws if the level gives no coins.
                int reward = next.LevelUpRewards.First(r => r.Id == (int)ItemIdentifier.COINS).Value;
                // Tapping the box adds the coin reward and destroys the box.
                Assert.True(_game.RunUntil(() => Player.GetItemCount(ItemIdentifier.COINS) == coins + reward && box == null));
                Assert.Null(Town.GetLevelRewardBox(uniqueId));
            }
            finally
            {
                DestroyPanels(panels);
                Player.SkipToLevel(level);
                _game.RunUntil(() => Player.PlayerLevel == level);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar;
using DraroZo.Example;
using DraroZo.GameServer;
using DraroZo.Services.Client;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraroZo.Tests
{
    // The game boots once per test run (AvatarInitializer initializes once per process, as in Unity): every job test shares
    // this session in its home town, through the host that the example uses.
    public sealed class GameFixture : IDisposable
    {
        public GameFixture()
        {
            // Started once for the whole "Game" collection; every test shares this session.
            Host = GameHost.Start();
            // In the town, and the loading screen gone: a rejoin while it fades out would be ignored.
            bool booted = false;
            // Booting gets 60 seconds, far longer than the 10 seconds RunUntil allows later.
            BootLog = Logged(() => booted = Host.RunUntil(() => Host.InTown && !Service<SceneControlService>().LoadingLevel, TimeSpan.FromSeconds(60)));
            // A failed boot doesn't throw here; it stays in Booted and BootLog.
            Booted = booted;
        }

        public GameHost Host { get; }

        public bool Booted { get; }

        // What the game and the server stand-in printed while the game booted.
        public string BootLog { get; }

        public LocalGameServer Server => Host.Server;

        // Runs frames until the condition holds (at most ten seconds).
        public bool RunUntil(Func<bool> condition) => Host.RunUntil(condition, TimeSpan.FromSeconds(10));

        // Reads the server stand-in's stored data (its REST side writes it from worker threads).
        public T Stored<T>(Func<ServerData, T> read)
        {
            // Every read holds Server.Data.Sync, so it never sees a change the REST side is still
            // writing.
            lock (Server.Data.Sync)
            {
                return read(Server.Data);
            }
        }

        // The amount of an item in the server's stored inventory.
        public int ServerItem(int itemId) => Stored(d => (int?)d.PlayerState["Inventory"]?[itemId.ToString()] ?? 0);

        public int ServerItem(ItemIdentifier item) => ServerItem((int)item);

        // Runs a session change to its end: the loading screen comes and goes, the town's objects are there.
        public void Travel(Action go)
        {
            // Waits for any earlier loading screen to go first, so the screen awaited next is the
            // one that go() brings.
            Assert.True(RunUntil(() => Object.FindObjectOfType<LoadingScreenHandler>() == null));
            go();
            Assert.True(RunUntil(() => Object.FindObjectOfType<LoadingScreenHandler>() != null));
            // The change ends only when all three hold: no loading screen, in town, and a local
            // player.
            Assert.True(RunUntil(() => Object.FindObjectOfType<LoadingScreenHandler>() == null && Host.InTown && LocalPlayer != null));
        }

        // The Town request that places a building (LevelInstanceService.AddBuilding), and the building's client copy.
        public T Construct<T>(int buildingId, BuildingStateIdentifier state, List<TileData> tiles) where T : BaseBuilding
        {
            // Only client copies with state data; the server copy and copies still waiting for
            // their state are left out.
            Func<IEnumerable<T>> placed = () => BaseBuilding.AllBuildings.OfType<T>().Where(b => b.isClient && b.StateData != null);
            // Ids of the buildings already there, so the new one is found even if another building
            // of the same id stands in the town.
            HashSet<long> known = placed().Select(b => b.UniqueId).ToHashSet();
            Town.AddBuilding(buildingId, tiles, CardinalRotationIdentifier.SOUTH, state);
            T building = null;
            Assert.True(RunUntil(() => (building = placed().FirstOrDefault(b => b.BuildingId == buildingId && !known.Contains(b.UniqueId))) != null));
            return building;
        }

        public void Dispose() => Host.Dispose();
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

using System;
using DraroZo.Avatar;
using DraroZo.Example;
using DraroZo.GameServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraroZo.Tests
{
    // The game boots once per test run (AvatarInitializer initializes once per process, as in Unity): every job test shares
    // this session in its home town, through the host that the example uses.
    public sealed class GameFixture : IDisposable
    {
        public GameFixture()
        {
            Host = GameHost.Start();
            // In the town, and the loading screen gone: a rejoin while it fades out would be ignored.
            Booted = Host.RunUntil(() => Host.InTown && !Services.GetGameService<DraroZo.Services.Client.SceneControlService>().LoadingLevel,
                                   TimeSpan.FromSeconds(60));
        }

        public GameHost Host { get; }

        public bool Booted { get; }

        public LocalGameServer Server => Host.Server;

        public ServiceManager Services => DraroZo.Services.AvatarInitializer.Instance.ServiceManager;

        public T Service<T>() where T : DraroZo.Services.IGameService => Services.GetGameService<T>();

        // Runs frames until the condition holds (at most ten seconds).
        public bool RunUntil(Func<bool> condition) => Host.RunUntil(condition, TimeSpan.FromSeconds(10));

        public void Dispose() => Host.Dispose();
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Client.Core;
using DraroZo.Services.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using static DraroZo.Tests.TestArrange;

namespace DraroZo.Tests
{
    // Launch and join the home town: the start (AvatarInitializer) and its version check against the game-server stand-in.
    [Collection("Game")]
    public class BootTests
    {
        private readonly GameFixture _game;

        /// <summary>
        /// xUnit passes in the one GameFixture of the "Game" collection, so the boot and any state
        /// left by other tests in that collection are shared.
        /// </summary>
        public BootTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void StartLoadsTheSessionsTownWithItsConfigurationPlayerAndTown()
        {
            Assert.True(_game.Booted);
            Assert.Equal(_game.Server.Data.SceneName, SceneManager.GetActiveScene().name);
            Assert.NotEmpty(ClientScene.objects);

            JObject building = (JObject)_game.Server.Data.Config["BuildingData"][0];
            BaseGameConfigurationService config = Config;
            Assert.Equal((string)building["Name"], config.GetBuilding((int)building["Id"]).Name);

            PlayerDataService player = Player;
            Assert.Equal((string)_game.Server.Data.Profile["Name"], player.PlayerName);

            JObject placed = (JObject)_game.Server.Data.Town["Buildings"][0];
            IInstanceService town = Town;
            Assert.Equal((int)placed["BuildingId"], town.GetBuilding((long)placed["UniqueId"]).BuildingId);

            Assert.Equal(ServiceStatus.ONLINE, player.Status);
            Assert.Equal(ServiceStatus.ONLINE, town.Status);
            Assert.Equal(ServiceStatus.ONLINE, Service<IMultiplayerService>().Status);
            Assert.Equal(ServiceStatus.ONLINE, Service<SceneControlService>().Status);

            // The version check answers for the current build, and ForceUpdateService goes ONLINE from that answer.
            Assert.Contains("GameServer -- REST GET /version-check/" + NativeVersion.GetBuildNumber() + "/" + Application.identifier + " -> 200", _game.BootLog);
            // If the client rejected the answer, this message would be in the log even though the
            // request line above was logged, so its absence is also required.
            Assert.DoesNotContain("Invalid Response for version check", _game.BootLog);
            // ForceUpdateService is looked up through the ServiceManager's _coreServices
            // container.
            ServiceContainer core = Get<ServiceContainer>(AvatarInitializer.Instance.ServiceManager, "_coreServices");
            Assert.Equal(ServiceStatus.ONLINE, core.GetService<ForceUpdateService>().Status);
        }
    }
}

// The host's part and no more: what Unity does for the start. It starts the game-server stand-in on 127.0.0.1, creates the
// start object as the first scene holds it, and runs the frame loop. A scene brings no objects of its own here, so when the
// session's town scene loads, the host adds the one object of that scene that the start needs: the PlayerSpawner, which asks
// the server for the player (and so for the town's networked objects). The addresses that the code names outside GameConfig
// (the version check, the CDN configuration and the town API of the featured-town viewer) reach the stand-in through the
// HTTP stand-ins' setting AVATAR_ADDRESS_MAP.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DraroZo.Avatar;
using DraroZo.GameServer;
using DraroZo.Services;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace DraroZo.Example
{
    public sealed class GameHost : IDisposable
    {
        private GameHost(LocalGameServer server)
        {
            Server = server;
        }

        public LocalGameServer Server { get; }

        public bool InTown => SceneManager.GetActiveScene().name == Server.Data.SceneName && ClientScene.objects.Count > 0;

        public static GameHost Start()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "avatar-" + Guid.NewGuid().ToString("N"));
            GameHost host = new GameHost(LocalGameServer.Start());
            string rest = host.Server.Settings.RestPrefix;
            Environment.SetEnvironmentVariable("AVATAR_ADDRESS_MAP", "https://version-check.example=" + rest + "version-check;" +
                "https://cdn.example/avatar/staging/config.json=" + rest + "config;https://town-api-staging.example/A=" + rest + "town");
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == host.Server.Data.SceneName && UnityEngine.Object.FindObjectOfType<PlayerSpawner>() == null)
                {
                    new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
                }
            };
            _ = AvatarInitializer.Instance;
            return host;
        }

        // Runs frames until the condition holds; real time passes between frames, as the REST calls run on worker threads.
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > timeout)
                {
                    return false;
                }
                PlayerLoop.RunFrames(1);
                Thread.Sleep(1);
            }
            return true;
        }

        public void Dispose() => Server.Stop();
    }
}

// Stand-in for the game's server: a plain stand-in in this process, on 127.0.0.1. It serves the REST endpoints that
// GameConfig names (http://127.0.0.1:5080/{session|town|friend|bot|purchase|social}) and the UNET town server on the
// port that CliArgs defaults to (7777), from the data files in Data/ (copied beside the build as GameServer/Data).
// Start it before the game boots, run the frame loop (the UNET side answers in it), Stop (or Dispose) it at the end.
using System;
using System.IO;
using DraroZo.Services.Utils;
using UnityEngine;

namespace DraroZo.GameServer
{
    public sealed class LocalGameServer : IDisposable
    {
        private readonly RestApi _rest;
        private readonly TownServer _town;
        private bool _running;

        private LocalGameServer(GameServerSettings settings)
        {
            Settings = settings;
            Data = ServerData.Load(settings.DataFolder);
            _rest = new RestApi(Data, settings.UnetAddress, settings.UnetPort);
            _town = new TownServer(Data);
        }

        public GameServerSettings Settings { get; }

        public ServerData Data { get; }

        public static LocalGameServer Start(GameServerSettings settings = null)
        {
            LocalGameServer server = new LocalGameServer(settings ?? new GameServerSettings());
            if (!server._town.Start(server.Settings.UnetAddress, server.Settings.UnetPort))
            {
                throw new InvalidOperationException("GameServer -- The UNET town server could not listen on port " + server.Settings.UnetPort);
            }
            try
            {
                server._rest.Start(server.Settings.RestPrefix);
            }
            catch
            {
                server._town.Stop();
                throw;
            }
            server._running = true;
            Debug.Log("GameServer -- REST on " + server.Settings.RestPrefix + ", UNET on " + server.Settings.UnetAddress + ":" + server.Settings.UnetPort);
            return server;
        }

        public void Stop()
        {
            if (!_running)
            {
                return;
            }
            _running = false;
            _rest.Stop();
            _town.Stop();
            Debug.Log("GameServer -- Stopped");
        }

        public void Dispose() => Stop();
    }

    // Where the stand-in listens and what it reads: the game's own settings by default.
    public sealed class GameServerSettings
    {
        // The address of GameConfig's REST endpoints (http://127.0.0.1:5080/).
        public string RestPrefix { get; set; } = new Uri(GameConfig.SessionApiEndpoint).GetLeftPart(UriPartial.Authority) + "/";

        // Sent to the client in the session answer; the UNET server listens there.
        public string UnetAddress { get; set; } = "127.0.0.1";

        // The port that the client's CliArgs default to.
        public int UnetPort { get; set; } = new CliArgs().ServerPort;

        public string DataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "GameServer", "Data");
    }
}

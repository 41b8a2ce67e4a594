using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DraroZo.Avatar.FeaturedTown;
using DraroZo.Playground;
using DraroZo.Services.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static DraroZo.Tests.TestArrange;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // The featured-town viewer, a scene of its own (its tiles, an area, the player-id field and the Load button): it
    // reads the configuration at the CDN address and the town at the town API, which the host points at the server stand-in.
    [Collection("Game")]
    public class FeaturedTownTests
    {
        private const string SARAH = "SARAH#1000";
        private const int BENCH = 700;

        private readonly GameFixture _game;

        public FeaturedTownTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void LoadShowsThePlayersTownOnItsTilesAndAnUnknownIdLeavesItShown()
        {
            // Sarah's town (GameServer/Data/visits.json) with a bench placed in it.
            JObject town = _game.Stored(d => (JObject)d.Visits[SARAH]["TownData"]);
            // A bench at tile (0, 3) with unique id 0, added to Sarah's stored town so the load
            // has an item to place as well as buildings.
            JObject bench = new JObject { ["ItemId"] = BENCH, ["UniqueId"] = 0, ["TileCoordinate"] = new JObject { ["x"] = 0, ["y"] = 3 }, ["Rotation"] = 0 };
            _game.Stored(d => { ((JArray)town["Items"]).Add(bench); return 0; });

            // The scene: the viewer, a tile for each of the town's tiles where the viewer's tile map puts it, and area 1.
            FeaturedTownSelector selector = Arrange<FeaturedTownSelector>();
            Vector3 origin = Get<Vector3>(selector, "_tileMapOrigin");
            float size = Get<float>(selector, "_tileSize");
            // A tile's world position is origin + (x * size, 0, y * size); with origin (0, 0, 0)
            // and size 2, tile (0, 3) lands at (0, 0, 6).
            Vector3 At(JToken tile) => origin + new Vector3((int)tile["x"] * size, 0, (int)tile["y"] * size);
            GameObject tiles = new GameObject("Tiles");
            foreach (JToken tile in town["TileMap"])
            {
                GameObject go = new GameObject("Tile", typeof(MeshFilter), typeof(PlaygroundTile));
                go.transform.SetParent(tiles.transform);
                go.transform.position = At(tile["Coordinates"]);
            }
            GameObject locked = new GameObject("Locked"), unlocked = new GameObject("Unlocked");
            FeaturedTownArea area = Arrange<FeaturedTownArea>(("_areaId", 1), ("_lockedObjects", new[] { locked }), ("_unlockedObjects", new[] { unlocked }));
            // The area starts locked, so the checks after the load show that the load unlocked it.
            area.SetLockedStatus(false);
            List<GameObject> shown = null;
            try
            {
                // Load is pressed only once the configuration has arrived, since the expected
                // prefabs below are read from Config.
                Assert.True(_game.RunUntil(() => Get<object>(selector, "_config") != null));
                Widget<InputField>(selector, "_townIdIdentifierInput").text = SARAH;
                Press(selector, "_loadTownButton");
                // The list is null until a load has placed the town, so a non-null list marks the
                // load as done.
                Assert.True(_game.RunUntil(() => (shown = Get<List<GameObject>>(selector, "_spawnedObjects")) != null));

                // Each building and item of the town, as its prefab, on its tile; the area as the town has it.
                IEnumerable<(string, Vector3)> expected = town["Buildings"]
                    .Select(b => (Config.GetBuilding((int)b["BuildingId"]).GetLevel((int)b["Level"]).PrefabPath, At(b["OriginTile"])))
                    .Concat(town["Items"].Select(i => (Config.GetItem((int)i["ItemId"]).PrefabPath, At(i["TileCoordinate"]))));
                // Instances are named after the prefab's file plus "(Clone)" and compared in
                // order: the buildings first, then the items.
                Assert.Equal(expected.Select(e => (Path.GetFileName(e.Item1) + "(Clone)", e.Item2)), shown.Select(go => (go.name, go.transform.position)));
                Assert.True((bool)town["Areas"].Single(a => (int)a["AreaId"] == 1)["Unlocked"]);
                Assert.True(area.AreaUnlocked && unlocked.activeSelf && !locked.activeSelf);

                // An unknown player: the town API answers 404 (on the viewer's worker thread) and the town stays shown.
                List<GameObject> before = shown.ToList();
                string log = Logged(() =>
                {
                    Widget<InputField>(selector, "_townIdIdentifierInput").text = "NOBODY#0000";
                    Press(selector, "_loadTownButton");
                    // Taken after the press, so the request's worker thread is among them.
                    Thread[] workers = Workers();
                    Assert.True(_game.RunUntil(() => workers.All(t => !t.IsAlive)));
                    // Once the workers have ended, three frames give any main-thread callback of
                    // the 404 answer time to run before the town is checked.
                    PlayerLoop.RunFrames(3); // where a callback of the answer would run
                });
                // The player id's '#' shows as '_' in the request path.
                Assert.Contains("GameServer -- REST GET /town/town/NOBODY_0000 -> 404", log);
                Assert.Equal(before, Get<List<GameObject>>(selector, "_spawnedObjects"));
                // Unity's == makes a destroyed object equal null, so this checks that none of them
                // was destroyed.
                Assert.All(before, go => Assert.True(go != null));
            }
            finally
            {
                _game.Stored(d => ((JArray)town["Items"]).Remove(bench));
                shown?.ForEach(Object.Destroy);
                new Object[] { selector.gameObject, tiles, area.gameObject, locked, unlocked }.ToList().ForEach(Object.Destroy);
            }
        }

        // The worker threads that ThreadDispatcher runs.
        private static Thread[] Workers()
        {
            // Takes the same lock the dispatcher guards its thread list with, and copies the list
            // so later additions don't change the array returned.
            lock (typeof(ThreadDispatcher).GetField("_lock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            {
                return ((List<Thread>)typeof(ThreadDispatcher).GetField("_threads", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ToArray();
            }
        }
    }
}

// Stand-in for Unity's UnityEngine.SceneManagement and AsyncOperation: LoadScene/LoadSceneAsync set the active scene,
// destroy what is not DontDestroyOnLoad and raise sceneLoaded. A scene brings no objects of its own; a build index
// names a scene through SceneManager.BuildSceneNames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool _isDone;
        internal float _progress;

        public bool isDone => IsDoneCore();

        public float progress => isDone ? 1f : _progress;

        internal virtual bool IsDoneCore() => _isDone;

        public bool allowSceneActivation { get; set; } = true;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;

        public Object asset => _asset;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal Scene(int handle) => this.handle = handle;

        public int handle { get; }

        public string name => SceneManager.Info(handle)?.Name;

        public int buildIndex => SceneManager.Info(handle)?.BuildIndex ?? -1;

        public bool IsValid() => SceneManager.Info(handle) != null;

        public GameObject[] GetRootGameObjects()
        {
            Scene self = this;
            return Lifecycle.LiveObjects.Where(go => Object.IsAlive(go) && go.transform._parent == null && SceneManager.SceneOf(go) == self).ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;

        public override bool Equals(object obj) => obj is Scene s && Equals(s);

        public override int GetHashCode() => handle;

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;

        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo
        {
            public string Name;
            public int BuildIndex;
        }

        private sealed class LoadOperation : AsyncOperation
        {
            public string Name;
            public LoadSceneMode Mode;
        }

        private const int DontDestroyOnLoadHandle = -1;
        private static readonly Dictionary<int, SceneInfo> s_scenes = new Dictionary<int, SceneInfo>();
        private static readonly List<LoadOperation> s_loads = new List<LoadOperation>();
        private static int s_nextHandle;
        private static int s_active;

        static SceneManager() => Reset();

        // The scenes of the build settings, by build index.
        public static List<string> BuildSceneNames { get; } = new List<string> { "PreloadScene", "MainScene" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(s_active);

        // Loads at the end of the frame (the next frame when called outside one), as Unity does.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Enqueue(sceneName, mode, 0.9f);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Enqueue(sceneName, mode, 0f);

        private static string NameOf(int buildIndex) =>
            buildIndex >= 0 && buildIndex < BuildSceneNames.Count ? BuildSceneNames[buildIndex] : "Scene" + buildIndex;

        /// <summary>
        /// Every name is queued and later activated as a scene. That includes names not in
        /// BuildSceneNames, whose buildIndex is then -1, and the names NameOf builds for
        /// out-of-range indexes. Unity instead logs an error and loads nothing for a scene that is
        /// not in the build settings.
        /// </summary>
        private static AsyncOperation Enqueue(string name, LoadSceneMode mode, float progress)
        {
            LoadOperation op = new LoadOperation { Name = name, Mode = mode, _progress = progress };
            s_loads.Add(op);
            return op;
        }

        internal static SceneInfo Info(int handle) => s_scenes.TryGetValue(handle, out SceneInfo info) ? info : null;

        internal static Scene SceneOf(GameObject go)
        {
            GameObject root = go.transform.root.gameObject;
            return new Scene(root._dontDestroyOnLoad ? DontDestroyOnLoadHandle : root._sceneHandle != 0 ? root._sceneHandle : s_active);
        }

        // At the end of each frame: a load is "read" in two frames, then waits for allowSceneActivation, then activates.
        internal static void ProcessLoads()
        {
            foreach (LoadOperation op in s_loads.ToArray())
            {
                if (op._progress < 0.9f)
                {
                    op._progress = Math.Min(0.9f, op._progress + 0.45f);
                    continue;
                }
                if (!op.allowSceneActivation || s_loads[0] != op)
                {
                    continue;
                }
                s_loads.Remove(op);
                Activate(op);
            }
        }

        private static void Activate(LoadOperation op)
        {
            if (op.Mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Lifecycle.LiveObjects.ToArray())
                {
                    if (Object.IsAlive(go) && go.transform._parent == null && !go._dontDestroyOnLoad)
                    {
                        Lifecycle.DestroyNow(go);
                    }
                }
                foreach (int handle in s_scenes.Keys.Where(h => h != DontDestroyOnLoadHandle).ToArray())
                {
                    s_scenes.Remove(handle);
                }
            }
            int newHandle = ++s_nextHandle;
            s_scenes[newHandle] = new SceneInfo { Name = op.Name, BuildIndex = BuildSceneNames.IndexOf(op.Name) };
            if (op.Mode == LoadSceneMode.Single)
            {
                s_active = newHandle;
            }
            Debug.Log($"SceneManager -- loaded scene {op.Name} ({op.Mode})");
            op._isDone = true;
            sceneLoaded?.Invoke(new Scene(newHandle), op.Mode);
        }

        // Back to the first build scene, with no pending loads or sceneLoaded handlers (PlayerLoop.Reset).
        internal static void Reset()
        {
            sceneLoaded = null;
            s_scenes.Clear();
            s_loads.Clear();
            s_scenes[DontDestroyOnLoadHandle] = new SceneInfo { Name = "DontDestroyOnLoad", BuildIndex = -1 };
            s_active = ++s_nextHandle;
            s_scenes[s_active] = new SceneInfo { Name = NameOf(0), BuildIndex = 0 };
        }
    }
}

// Stand-in for Unity's Resources, ScriptableObject and TextAsset. Resources read files under Resources.RootPath
// (by default the "Resources" folder beside the running assembly, copied there from src/Assets/Resources):
//   <path>.prefab.json  a prefab: {"name", "active", "tag", "layer", "components": [{"type", "enabled", "fields": {...}}], "children": [...]}
//   <path>.asset.json   a ScriptableObject: JSON of its serialized fields ("$type": full type name, for untyped loads)
//   <path>.<ext>        a TextAsset: the file's text
// A plain <path>.json is a prefab if it has "components" or "children", else a ScriptableObject (or a TextAsset when
// one is asked for). In field values a string where an Object is expected is a Resources path, or "#Child/Path" for
// an object inside the same prefab ("#" is the prefab's root). Art types that have no file are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> Live = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = CreateRaw(type);
            so?.Wake();
            return so;
        }

        internal static ScriptableObject CreateRaw(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return null;
            }
            ScriptableObject so = (ScriptableObject)Serializer.Create(type);
            Serializer.FillDefaults(so);
            Live.Add(so);
            return so;
        }

        internal void Wake()
        {
            Lifecycle.Send(this, "Awake");
            Lifecycle.Send(this, "OnEnable");
        }
    }

    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text) => _text = text ?? string.Empty;

        public string text => _text;

        public override string ToString() => _text;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = (path ?? string.Empty).Replace('\\', '/').Trim('/');
            Type type = systemTypeInstance ?? typeof(Object);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = LoadPrefab(path);
                return type == typeof(GameObject) ? prefab : prefab?.GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return LoadScriptableObject(path, type);
            }
            if (type == typeof(TextAsset))
            {
                return LoadText(path);
            }
            if (type == typeof(Object))
            {
                return (Object)LoadPrefab(path) ?? (Object)LoadScriptableObject(path, typeof(ScriptableObject)) ?? LoadText(path);
            }
            // For art types this returns a cached blank object of the requested type, named after
            // the leaf of the path, even when no file exists. Unity's Resources.Load returns null
            // for a path that has no asset, so a null check on such a load never takes its missing
            // branch here.
            return LoadPlaceholder(path, type);
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        /// <summary>
        /// The asset is loaded synchronously before the request is returned, so isDone is already
        /// true and asset is already set before the caller yields. In Unity, isDone stays false
        /// until the load finishes in the background.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { _asset = Load(path, type), _isDone = true };

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        // Every asset of that type in the folder and its subfolders (art has no files, so none of it is found).
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Resolve((path ?? string.Empty).Replace('\\', '/').Trim('/'), true);
            if (dir == null)
            {
                Object single = Load(path, systemTypeInstance);
                return single == null ? new Object[0] : new[] { single };
            }
            List<Object> found = new List<Object>();
            foreach (string file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string relative = Path.GetRelativePath(RootPath, file).Replace('\\', '/');
                string assetPath = relative.EndsWith(".prefab.json") || relative.EndsWith(".asset.json")
                    ? relative.Substring(0, relative.Length - 12)
                    : relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                Object asset = IsArt(systemTypeInstance) ? null : Load(assetPath, systemTypeInstance);
                if (asset != null && !found.Contains(asset))
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        internal static void ClearCache() => s_cache.Clear();

        #region Files

        // A file or folder under RootPath, matched without regard to case as Unity's Resources paths are.
        private static string Resolve(string relative, bool directory)
        {
            string current = RootPath;
            string[] parts = relative.Length == 0 ? new string[0] : relative.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                if (!Directory.Exists(current))
                {
                    return null;
                }
                IEnumerable<string> entries = last && !directory ? Directory.EnumerateFiles(current) : Directory.EnumerateDirectories(current);
                string match = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return directory ? (Directory.Exists(current) ? current : null) : current;
        }

        private static JObject ReadJson(string file)
        {
            try
            {
                return JObject.Parse(File.ReadAllText(file));
            }
            catch (Exception e)
            {
                Debug.LogError($"Resources -- cannot read {file}: {e.Message}");
                return null;
            }
        }

        private static bool IsPrefabJson(JObject json) => json != null && (json["components"] != null || json["children"] != null);

        private static string Leaf(string path) => path.Substring(path.LastIndexOf('/') + 1);

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_types)
            {
                if (!s_types.TryGetValue(name, out Type type))
                {
                    System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    type = assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                        ?? assemblies.SelectMany(a =>
                        {
                            try
                            {
                                return a.GetTypes();
                            }
                            catch (System.Reflection.ReflectionTypeLoadException e)
                            {
                                return e.Types.Where(t => t != null).ToArray();
                            }
                        }).FirstOrDefault(t => t.Name == name || t.FullName == name);
                    s_types[name] = type;
                }
                return type;
            }
        }

        #endregion

        #region Loaders

        private static GameObject LoadPrefab(string path)
        {
            string key = "prefab|" + path;
            if (s_cache.TryGetValue(key, out Object cached) && Object.IsAlive(cached))
            {
                return cached as GameObject;
            }
            string file = Resolve(path + ".prefab.json", false) ?? Resolve(path + ".json", false);
            JObject json = file == null ? null : ReadJson(file);
            if (!IsPrefabJson(json))
            {
                return null;
            }
            List<(Component, JObject)> pending = new List<(Component, JObject)>();
            GameObject root = BuildPrefab(json, Leaf(path), pending);
            s_cache[key] = root;
            Func<JToken, Type, Object> resolve = (token, type) => ResolveReference(token, type, root);
            foreach ((Component component, JObject fields) in pending)
            {
                Serializer.Populate(component, fields, resolve, true);
            }
            return root;
        }

        private static GameObject BuildPrefab(JObject json, string defaultName, List<(Component, JObject)> pending)
        {
            GameObject go = new GameObject((string)json["name"] ?? defaultName, true)
            {
                _activeSelf = (bool?)json["active"] ?? true,
                tag = (string)json["tag"] ?? "Untagged",
                layer = (int?)json["layer"] ?? 0
            };
            HashSet<Component> claimed = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            foreach (JObject entry in json["components"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                Type type = FindType((string)entry["type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type))
                {
                    Debug.LogError($"Resources -- prefab {go.name}: unknown component type '{entry["type"]}'");
                    continue;
                }
                // A component that RequireComponent already added is the one that the entry describes.
                Component c = go._components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x)) ?? go.AddComponent(type);
                if (c == null)
                {
                    continue;
                }
                claimed.Add(c);
                if (c is Behaviour b && entry["enabled"] != null)
                {
                    b.enabled = (bool)entry["enabled"];
                }
                if (entry["fields"] is JObject fields)
                {
                    pending.Add((c, fields));
                }
            }
            foreach (JObject childJson in json["children"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                Transform child = BuildPrefab(childJson, "GameObject", pending).transform;
                child._parent = go.transform;
                go.transform._children.Add(child);
            }
            return go;
        }

        private static Object ResolveReference(JToken token, Type type, GameObject prefabRoot)
        {
            if (token.Type != JTokenType.String)
            {
                return Serializer.ResolveInstanceId(token, type);
            }
            string value = (string)token;
            if (!value.StartsWith("#"))
            {
                return Load(value, type);
            }
            if (prefabRoot == null)
            {
                return null;
            }
            string inner = value.Substring(1).Trim('/');
            Transform target = inner.Length == 0 ? prefabRoot.transform : prefabRoot.transform.Find(inner);
            if (target == null)
            {
                Debug.LogError($"Resources -- prefab {prefabRoot.name}: no child '{inner}'");
                return null;
            }
            return type == typeof(GameObject) || type == typeof(Object) ? target.gameObject : (Object)target.GetComponent(type);
        }

        private static ScriptableObject LoadScriptableObject(string path, Type type)
        {
            string key = "asset|" + path;
            if (s_cache.TryGetValue(key, out Object cached) && Object.IsAlive(cached))
            {
                return type.IsInstanceOfType(cached) ? (ScriptableObject)cached : null;
            }
            string file = Resolve(path + ".asset.json", false) ?? Resolve(path + ".json", false);
            JObject json = file == null ? null : ReadJson(file);
            if (json == null || IsPrefabJson(json))
            {
                return null;
            }
            Type concrete = json["$type"] != null ? FindType((string)json["$type"]) : type;
            if (concrete == null || concrete == typeof(ScriptableObject) || !type.IsAssignableFrom(concrete) || concrete.IsAbstract)
            {
                return null;
            }
            ScriptableObject so = ScriptableObject.CreateRaw(concrete);
            so.name = Leaf(path);
            s_cache[key] = so;
            Serializer.Populate(so, json, (token, t) => ResolveReference(token, t, null), true);
            so.Wake();
            return so;
        }

        private static TextAsset LoadText(string path)
        {
            string key = "text|" + path;
            if (s_cache.TryGetValue(key, out Object cached) && Object.IsAlive(cached))
            {
                return (TextAsset)cached;
            }
            int slash = path.LastIndexOf('/');
            string dir = Resolve(slash < 0 ? string.Empty : path.Substring(0, slash), true);
            // Any file whose name without its extension equals the leaf is read as text, whatever
            // that extension is, except .meta and .cs; when several match, the first in ordinal
            // order wins. Unity imports only files with its text extensions, such as .txt, .json
            // and .bytes, as TextAssets.
            string file = dir == null ? null : Directory.EnumerateFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), Leaf(path), StringComparison.OrdinalIgnoreCase)
                                     && !f.EndsWith(".meta") && !f.EndsWith(".cs"));
            if (file == null)
            {
                return null;
            }
            TextAsset asset = new TextAsset(File.ReadAllText(file)) { name = Leaf(path) };
            s_cache[key] = asset;
            return asset;
        }

        private static bool IsArt(Type type) => type != typeof(Object) && Serializer.IsEngineType(type) && !type.IsAbstract
            && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
            && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(TextAsset);

        // Missing art is a blank placeholder named after its path; any other missing asset is null.
        private static Object LoadPlaceholder(string path, Type type)
        {
            if (!IsArt(type))
            {
                return null;
            }
            string key = type.FullName + "|" + path;
            if (!s_cache.TryGetValue(key, out Object cached) || !Object.IsAlive(cached))
            {
                try
                {
                    cached = (Object)Activator.CreateInstance(type, true);
                    cached.name = Leaf(path);
                    s_cache[key] = cached;
                }
                catch (Exception e) when (e is MissingMethodException || e is System.Reflection.TargetInvocationException)
                {
                    return null;
                }
            }
            return cached;
        }

        #endregion
    }
}

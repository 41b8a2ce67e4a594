// Stand-in for Unity's UnityEngine.GameObject: components, active state propagating through the hierarchy, tags, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _dontDestroyOnLoad;
        // Spawned by the game's server, which is another machine: the client's searches don't find it.
        internal bool _serverWorld;
        internal int _sceneHandle = SceneManager.GetActiveScene().handle;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        // asset: a prefab (or a clone under construction), which is outside the scene and gets no messages.
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            _isAsset = asset;
            Transform t = new Transform();
            t._gameObject = this;
            _components.Add(t);
            if (!asset)
            {
                Lifecycle.LiveObjects.Add(this);
            }
        }

        public Transform transform => (Transform)_components[0];

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => _tag;
            // Any string is accepted as a tag here, and null becomes "Untagged", while Unity
            // throws for a tag not defined in the Tag Manager.
            set => _tag = value ?? "Untagged";
        }

        /// <summary>
        /// Plain string comparison here, while Unity reports an error for a tag that is not
        /// defined.
        /// </summary>
        public bool CompareTag(string tag) => _tag == tag;

        internal bool IsLive => !_isAsset && !_destroyed;

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (IsLive && wasActive != activeInHierarchy)
            {
                if (wasActive)
                {
                    Lifecycle.Deactivate(this);
                }
                else
                {
                    Lifecycle.Activate(this);
                }
            }
        }

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => Lifecycle.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => _components.Where(typeof(T).IsInstanceOfType).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) => _components.Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public Component GetComponentInParent(Type type) => InParents(type, false).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => InParents(typeof(T), includeInactive).Cast<T>().ToArray();

        // Depth first, this object first; inactive objects are skipped unless asked for (as Unity does).
        private IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in _components.ToArray())
            {
                if (type.IsInstanceOfType(c))
                {
                    yield return c;
                }
            }
            foreach (Transform child in transform._children.ToArray())
            {
                foreach (Component c in child.gameObject.InChildren(type, includeInactive))
                {
                    yield return c;
                }
            }
        }

        private IEnumerable<Component> InParents(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t.gameObject._components.ToArray())
                {
                    if (type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        #endregion

        #region Find

        // A name, or a path such as "Canvas/Panel/Button" from a root object; active objects only.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string[] parts = name.TrimStart('/').Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject go in Lifecycle.LiveObjects.ToArray())
            {
                if (!IsAlive(go) || !go.activeInHierarchy || go._serverWorld || go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t._parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!rooted || t._parent == null))
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined simply finds nothing (null) in this stub, unlike Unity, which
        /// throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Lifecycle.LiveObjects.FirstOrDefault(go => IsAlive(go) && go.activeInHierarchy && !go._serverWorld && go._tag == tag);

        #endregion
    }
}

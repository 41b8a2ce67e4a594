// Stand-in for Unity's UnityEngine.Object: names, instance ids, Unity's null semantics (a destroyed object == null),
// Instantiate (clones a GameObject hierarchy, see Cloner), Destroy at the end of the frame, DontDestroyOnLoad, FindObject(s)OfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        private int _instanceId = --s_nextId;
        private string _name;
        internal bool _destroyed;

        public string name
        {
            get => GetNameCore();
            set => SetNameCore(value);
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetNameCore() => _name ?? string.Empty;

        internal virtual void SetNameCore(string value) => _name = value;

        public int GetInstanceID() => _instanceId;

        // A copy with its own identity (Instantiate of an asset that is neither GameObject nor Component).
        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy._instanceId = --s_nextId;
            return copy;
        }

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool IsAlive(Object o) => (object)o != null && !o._destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return !xAlive && !yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        #region Instantiate

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Clone(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Clone(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        #endregion

        #region Destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null && go._isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
            }
            else if (IsAlive(obj))
            {
                PlayerLoop.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj) => Lifecycle.DestroyNow(obj);

        /// <summary>
        /// allowDestroyingAssets is ignored, so this acts like the overload above, while Unity
        /// refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Lifecycle.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go))
            {
                // A non-root object marks its whole root here, while Unity only accepts root
                // objects and otherwise warns and does nothing.
                go.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        #endregion

        #region Find

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindAll(type).ToArray();

        // Unity finds loaded objects that are active; here: live scene GameObjects and their components, and live ScriptableObjects.
        private static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in Lifecycle.LiveObjects.ToArray())
            {
                if (!IsAlive(go) || !go.activeInHierarchy || go._serverWorld)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (IsAlive(c) && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
            {
                foreach (ScriptableObject so in ScriptableObject.Live.ToArray())
                {
                    if (IsAlive(so) && type.IsInstanceOfType(so))
                    {
                        yield return so;
                    }
                }
            }
        }

        #endregion
    }
}

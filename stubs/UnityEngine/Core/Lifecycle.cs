// Stand-in for the part of Unity's engine that sends a script its messages: AddComponent (with RequireComponent),
// Awake/OnEnable/OnDisable/OnDestroy as objects are activated, deactivated and destroyed. Messages are found by
// reflection, by name, on the runtime type and its bases (any access level); the most derived one is called once.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static readonly List<GameObject> LiveObjects = new List<GameObject>();
        internal static readonly List<Component> LiveComponents = new List<Component>();
        private static readonly List<(GameObject, Type)> s_adding = new List<(GameObject, Type)>();

        internal static Component AddComponent(GameObject go, Type type)
        {
            // This stub makes no DisallowMultipleComponent check, so a second component of such a
            // type is added; Unity refuses to add it.
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError($"AddComponent asking for invalid type {type}");
                return null;
            }
            if (!Object.IsAlive(go))
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(go.transform) ? go.transform : ReplaceTransform(go, type);
            }
            // Two components may require each other, as Unity allows: one being added is not added again.
            s_adding.Add((go, type));
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null && !s_adding.Exists(a => a.Item1 == go && t.IsAssignableFrom(a.Item2)))
                    {
                        AddComponent(go, t);
                    }
                }
            }
            s_adding.Remove((go, type));
            Component c = Create(type);
            c._gameObject = go;
            go._components.Add(c);
            Serializer.FillDefaults(c);
            if (go.IsLive)
            {
                LiveComponents.Add(c);
                if (go.activeInHierarchy)
                {
                    EnsureAwake(c);
                    if (c.IsEnabledCore && go.activeInHierarchy)
                    {
                        EnsureEnabled(c);
                    }
                }
            }
            return c;
        }

        internal static Component Create(Type type)
        {
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }

        private static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform t = (Transform)Create(type);
            t._gameObject = go;
            t.TakeOver(go.transform);
            go.transform._destroyed = true;
            go._components[0] = t;
            return t;
        }

        #region Activation

        // go has just become active in the hierarchy (or was made live while active).
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (!go.activeInHierarchy || go._destroyed)
                {
                    return;
                }
                if (!c._destroyed)
                {
                    EnsureAwake(c);
                    if (c.IsEnabledCore && go.activeInHierarchy)
                    {
                        EnsureEnabled(c);
                    }
                }
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf && go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                EnsureDisabled(c);
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void EnsureAwake(Component c)
        {
            if (!c._awakeCalled)
            {
                c._awakeCalled = true;
                Send(c, "Awake");
            }
        }

        internal static void EnsureEnabled(Component c)
        {
            if (!c._enableCalled && !c._destroyed)
            {
                c._enableCalled = true;
                Send(c, "OnEnable");
            }
        }

        internal static void EnsureDisabled(Component c)
        {
            if (c._enableCalled)
            {
                c._enableCalled = false;
                Send(c, "OnDisable");
            }
        }

        #endregion

        #region Destroy

        internal static void DestroyNow(Object o)
        {
            if (!Object.IsAlive(o))
            {
                return;
            }
            switch (o)
            {
                case GameObject go:
                    if (go.IsLive && go.activeInHierarchy)
                    {
                        Deactivate(go);
                    }
                    DestroyTree(go);
                    go.transform._parent?._children.Remove(go.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                // This stub makes no check for other components that declare RequireComponent on
                // this one, so it is always destroyed; Unity logs an error and keeps it.
                case Component c:
                    DestroyComponent(c);
                    c._gameObject._components.Remove(c);
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable");
                    Send(so, "OnDestroy");
                    so._destroyed = true;
                    ScriptableObject.Live.Remove(so);
                    break;
                default:
                    o._destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go._destroyed = true;
            LiveObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed)
            {
                return;
            }
            EnsureDisabled(c);
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                PlayerLoop.CancelInvoke(mb, null);
            }
            if (c._awakeCalled)
            {
                Send(c, "OnDestroy");
            }
            c._destroyed = true;
        }

        #endregion

        #region Messages

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((type, name, argCount), out MethodInfo found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == argCount)
                        {
                            found = m;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        break;
                    }
                }
                s_methods[(type, name, argCount)] = found;
                return found;
            }
        }

        // Sends a message without arguments; an exception in it is logged, as Unity does, and the loop goes on.
        internal static object Send(Object target, string message) => Call(target, FindMethod(target.GetType(), message, 0), null);

        internal static object Send(Object target, string message, object arg) =>
            Call(target, FindMethod(target.GetType(), message, 1), new[] { arg });

        // Invoke: a method of that name without arguments.
        internal static object SendByName(Object target, string name) => Call(target, FindMethod(target.GetType(), name, 0), null);

        private static object Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        #endregion
    }
}

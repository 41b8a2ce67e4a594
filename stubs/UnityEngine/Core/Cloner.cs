// Stand-in for Unity's Instantiate: clones a GameObject hierarchy with its components' serialized fields (plain data
// deep-copied, references into the cloned hierarchy remapped, other references kept), fills the blank widgets, then
// makes the clone live (Awake/OnEnable).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object copy = original.CloneAsset();
                map[original] = copy;
                Serializer.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    ScriptableObject.Live.Add(so);
                }
                return copy;
            }
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    Serializer.CopyFields(c, pair.Value, map);
                }
            }
            FillWidgets(clone);
            Transform t = clone.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldSpace)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            else
            {
                t.localPosition = source.transform.position;
                t.localRotation = source.transform.rotation;
            }
            MakeLive(clone);
            if (clone.activeInHierarchy)
            {
                Lifecycle.Activate(clone);
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name, true)
            {
                _activeSelf = source._activeSelf,
                layer = source.layer,
                tag = source.tag
            };
            map[source] = clone;
            foreach (Component c in source._components)
            {
                if (c._destroyed)
                {
                    continue;
                }
                if (c is Transform t)
                {
                    Transform ct = c is RectTransform ? (Transform)Lifecycle.AddComponent(clone, typeof(RectTransform)) : clone.transform;
                    ct.localPosition = t.localPosition;
                    ct.localRotation = t.localRotation;
                    ct.localScale = t.localScale;
                    (ct as RectTransform)?.CopyRectFrom((RectTransform)t);
                    map[c] = ct;
                    continue;
                }
                Component nc = Lifecycle.Create(c.GetType());
                nc._gameObject = clone;
                clone._components.Add(nc);
                if (c is Behaviour b)
                {
                    ((Behaviour)nc).enabled = b.enabled;
                }
                map[c] = nc;
            }
            foreach (Transform child in source.transform._children)
            {
                if (!child.gameObject._destroyed)
                {
                    Transform ct = CloneTree(child.gameObject, map).transform;
                    ct._parent = clone.transform;
                    clone.transform._children.Add(ct);
                }
            }
            return clone;
        }

        // The game's [SerializeField]/public fields of an engine type (GameObject, Transform, Button, Text...) left null
        // get a blank child object carrying that component, so that panels open.
        private static void FillWidgets(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (Serializer.IsEngineType(c.GetType()))
                {
                    continue;
                }
                foreach (FieldInfo f in Serializer.Fields(c.GetType(), false))
                {
                    Type ft = f.FieldType;
                    bool widget = ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && Serializer.IsEngineType(ft)
                        && !ft.IsAbstract && ft != typeof(Component) && ft != typeof(Behaviour) && ft != typeof(MonoBehaviour);
                    if (!widget || Object.IsAlive((Object)f.GetValue(c)))
                    {
                        continue;
                    }
                    GameObject blank = new GameObject(f.Name, true);
                    blank.transform._parent = go.transform;
                    go.transform._children.Add(blank.transform);
                    f.SetValue(c, ft == typeof(GameObject) ? blank : (object)Lifecycle.AddComponent(blank, ft));
                }
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                FillWidgets(child.gameObject);
            }
        }

        private static void MakeLive(GameObject go)
        {
            go._isAsset = false;
            // Every cloned object gets the active scene's handle, even under a parent in another
            // scene, while in Unity a parented clone belongs to its parent's scene.
            go._sceneHandle = SceneManagement.SceneManager.GetActiveScene().handle;
            Lifecycle.LiveObjects.Add(go);
            foreach (Component c in go._components)
            {
                Lifecycle.LiveComponents.Add(c);
            }
            foreach (Transform child in go.transform._children)
            {
                MakeLive(child.gameObject);
            }
        }
    }
}

// Stand-in for Unity's serialization layer, shared by Instantiate, the Resources JSON files and JsonUtility:
// which fields are serialized (public or [SerializeField], not [NonSerialized] or readonly, of a serializable type),
// Unity's defaults for them (no null string, list, array or [Serializable] object), deep copies and JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class Serializer
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, bool), FieldInfo[]> s_fields = new Dictionary<(Type, bool), FieldInfo[]>();

        internal static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        private static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        // Unity's rules for a field's type (Unity 2017: no dictionaries, interfaces, nested collections, generic classes).
        internal static bool CanSerialize(Type t, bool element = false)
        {
            if (IsPlain(t) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            Type e = ElementType(t);
            if (e != null)
            {
                return !element && (!t.IsArray || t.GetArrayRank() == 1) && CanSerialize(e, true);
            }
            if (t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)
                || (t.Namespace != null && t.Namespace.StartsWith("System")))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || IsEngineType(t);
        }

        // The fields that Unity serializes; all (writable, non-delegate) fields for the engine's own classes.
        internal static FieldInfo[] Fields(Type type, bool engineAll)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue((type, engineAll), out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> result = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    bool all = engineAll && IsEngineType(t);
                    result.InsertRange(0, t.GetFields(Declared).Where(f => !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && (all ? !typeof(Delegate).IsAssignableFrom(f.FieldType)
                                : (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && CanSerialize(f.FieldType))));
                }
                return s_fields[(type, engineAll)] = result.ToArray();
            }
        }

        internal static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(Declared, null, Type.EmptyTypes, null) == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            }
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }

        #region Defaults

        // As Unity leaves a script after deserializing it: no null string, array, list or [Serializable] object.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in Fields(target.GetType(), false))
            {
                if (f.GetValue(target) != null || f.FieldType.IsValueType)
                {
                    continue;
                }
                Type t = f.FieldType;
                if (t == typeof(string))
                {
                    f.SetValue(target, string.Empty);
                }
                else if (t.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (IsList(t))
                {
                    f.SetValue(target, Activator.CreateInstance(t));
                }
                else if (!typeof(Object).IsAssignableFrom(t) && depth < 7)
                {
                    object value = Create(t);
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        #endregion

        #region Deep copy (Instantiate)

        // Copies src's serialized state into dst; references to objects in the map (the cloned hierarchy) are remapped.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType(), true))
            {
                f.SetValue(dst, DeepCopy(f.GetValue(src), map));
            }
        }

        internal static object DeepCopy(object value, Dictionary<object, object> map)
        {
            if (value == null || IsPlain(value.GetType()))
            {
                return value;
            }
            if (value is Object || map.ContainsKey(value))
            {
                return map.TryGetValue(value, out object mapped) ? mapped : value;
            }
            Type t = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(DeepCopy(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in list)
                {
                    if (!(item is Delegate))
                    {
                        copy.Add(DeepCopy(item, map));
                    }
                }
                return copy;
            }
            if (value is IDictionary dictionary && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[DeepCopy(entry.Key, map)] = DeepCopy(entry.Value, map);
                }
                return copy;
            }
            if (value is Delegate || t.IsValueType || !CanSerialize(t))
            {
                return value is Delegate ? null : value;
            }
            // The clone is created from the value's runtime type, so a subclass instance held in a
            // field declared as its [Serializable] base stays a subclass and keeps its extra
            // fields. Unity serializes such a field by its declared type, so its copy gets a
            // base-class object.
            object clone = Create(t);
            map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }

        #endregion

        #region JSON

        internal static JToken ToToken(object value, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return new JObject { ["instanceID"] = value is Object o && o ? o.GetInstanceID() : 0 };
            }
            if (type == typeof(string))
            {
                return (string)value ?? string.Empty;
            }
            if (type.IsEnum)
            {
                return Convert.ToInt64(value);
            }
            if (IsPlain(type))
            {
                return JToken.FromObject(value);
            }
            Type e = ElementType(type);
            if (e != null)
            {
                return new JArray(((IEnumerable)value ?? Array.Empty<object>()).Cast<object>().Select(item => ToToken(item, e)));
            }
            value = value ?? Create(type);
            JObject obj = new JObject();
            // Fields are taken from the value's runtime type, so a subclass object in a field of a
            // base [Serializable] type also writes its extra fields. JsonUtility writes only the
            // fields of the declared type.
            foreach (FieldInfo f in Fields(value.GetType(), IsEngineType(value.GetType()) && type.IsValueType))
            {
                obj[f.Name] = ToToken(f.GetValue(value), f.FieldType);
            }
            return obj;
        }

        // resolve: turns a reference token (a Resources path, "#child/path" in a prefab, {"instanceID":n}) into an Object.
        internal static object FromToken(JToken token, Type type, Func<JToken, Type, Object> resolve, bool lenient)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return resolve(token, type);
            }
            if (type == typeof(string))
            {
                return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            }
            if (IsPlain(type))
            {
                return token.ToObject(type);
            }
            Type e = ElementType(type);
            if (e != null && token is JArray items)
            {
                IList values = items.Select(item => FromToken(item, e, resolve, lenient)).ToList();
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(e, values.Count);
                    values.CopyTo(array, 0);
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in values)
                {
                    list.Add(item);
                }
                return list;
            }
            if (token is JObject obj && !type.IsInterface && !type.IsAbstract)
            {
                object target = Create(type);
                Populate(target, obj, resolve, lenient);
                return target;
            }
            return token.ToObject(type);
        }

        // Sets target's members from obj. lenient (the Resources files): any field, or else a settable property, by name.
        internal static void Populate(object target, JObject obj, Func<JToken, Type, Object> resolve, bool lenient)
        {
            Type type = target.GetType();
            FieldInfo[] fields = Fields(type, IsEngineType(type) && type.IsValueType);
            foreach (JProperty p in obj.Properties())
            {
                if (p.Name.StartsWith("$"))
                {
                    continue;
                }
                FieldInfo field = fields.FirstOrDefault(f => f.Name == p.Name) ?? (lenient ? FindField(type, p.Name) : null);
                if (field != null)
                {
                    field.SetValue(target, FromToken(p.Value, field.FieldType, resolve, lenient));
                    continue;
                }
                PropertyInfo property = lenient ? FindProperty(type, p.Name) : null;
                if (property != null)
                {
                    property.SetValue(target, FromToken(p.Value, property.PropertyType, resolve, lenient));
                }
                else if (lenient)
                {
                    Debug.LogWarning($"Serializer -- {type.FullName} has no member '{p.Name}'");
                }
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Declared);
                if (f != null && !f.IsLiteral)
                {
                    return f;
                }
            }
            return null;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, Declared);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    return p;
                }
            }
            return null;
        }

        // {"instanceID": n} of JsonUtility: a live object with that id.
        internal static Object ResolveInstanceId(JToken token, Type type)
        {
            int id = token is JObject o && o["instanceID"] != null ? (int)o["instanceID"] : 0;
            if (id == 0)
            {
                return null;
            }
            IEnumerable<Object> candidates = Lifecycle.LiveObjects.SelectMany(go => go._components.Cast<Object>().Prepend(go)).Concat(ScriptableObject.Live);
            return candidates.FirstOrDefault(c => c.GetInstanceID() == id && type.IsInstanceOfType(c));
        }

        #endregion
    }
}

// Stand-in for Unity's JsonUtility: (de)serializes public and [SerializeField] fields by Unity's rules
// ([Serializable] plain classes, lists, arrays, enums as numbers, Object references as {"instanceID": n}).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? string.Empty : Serializer.ToToken(obj, obj.GetType()).ToString(prettyPrint ? Formatting.Indented : Formatting.None);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object target = Serializer.Create(type);
            // Text that is not a single JSON object, such as "[1]" or malformed input, makes
            // JObject.Parse throw Json.NET's JsonReaderException in this stub, where Unity throws
            // an ArgumentException.
            Serializer.Populate(target, JObject.Parse(json), Serializer.ResolveInstanceId, false);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
            {
                Serializer.Populate(objectToOverwrite, JObject.Parse(json), Serializer.ResolveInstanceId, false);
            }
        }
    }
}

// Stand-in for the PubNub Unity SDK's pluggable JSON library (IJsonPluggableLibrary), on Newtonsoft.Json: a JSON array becomes a
// List<object> of plain values (int/long/double/string/bool, List<object> for arrays, JsonObject for objects).
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PubNubMessaging.Core
{
    public interface IJsonPluggableLibrary
    {
        string SerializeToJsonString(object objectToSerialize);

        List<object> DeserializeToListOfObject(string jsonString);
    }

    // A JSON object as the library hands it out; it prints as its JSON text.
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class NewtonsoftJsonLibrary : IJsonPluggableLibrary
    {
        // A string that already holds a JSON object or array is passed through as is (callers re-serialize payloads they got as text).
        public string SerializeToJsonString(object objectToSerialize)
        {
            if (objectToSerialize is string text && IsJsonContainer(text))
            {
                return text;
            }
            return JsonConvert.SerializeObject(objectToSerialize);
        }

        public List<object> DeserializeToListOfObject(string jsonString)
        {
            try
            {
                return JToken.Parse(jsonString) is JArray array ? (List<object>)ToPlain(array) : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static bool IsJsonContainer(string text)
        {
            string trimmed = text.Trim();
            if (!(trimmed.StartsWith("{") && trimmed.EndsWith("}")) && !(trimmed.StartsWith("[") && trimmed.EndsWith("]")))
            {
                return false;
            }
            try
            {
                JToken.Parse(trimmed);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                case JTokenType.Object:
                    var obj = new JsonObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = ToPlain(property.Value);
                    }
                    return obj;
                case JTokenType.Integer:
                    long value = token.Value<long>();
                    return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.Value<string>();
            }
        }
    }
}

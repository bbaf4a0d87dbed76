// Stand-in for the Facebook SDK's MiniJSON (Facebook.MiniJSON): parsing handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Parses JSON into Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, string, bool or null;
        /// null when the text is not JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    return ToPlain(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        internal static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in ((JObject)token).Properties())
                        dict[property.Name] = ToPlain(property.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token)
                        list.Add(ToPlain(item));
                    return list;
                case JTokenType.Integer:
                    var value = ((JValue)token).Value;
                    return value is long ? value : Convert.ToDouble(value);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value);
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return (string)token;
            }
        }
    }
}

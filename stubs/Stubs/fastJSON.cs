// Stand-in for fastJSON (not served by any registry here): Parse gives plain dictionaries,
// lists and values; ToJSON and ToObject hand on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
    public static class JSON
    {
        public static object Parse(string json)
        {
            return Plain(JToken.Parse(json));
        }

        public static string ToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        private static object Plain(JToken token)
        {
            if (token is JObject)
                return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (token is JArray)
                return token.Select(Plain).ToList();
            return ((JValue)token).Value;
        }
    }
}

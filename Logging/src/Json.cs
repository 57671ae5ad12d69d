/*
 * Thin wrappers around Newtonsoft.Json's JsonConvert and JObject, used to serialise crash reports
 * and to read single top-level values from JSON text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logging
{
    public class Json
    {
        /// <summary>
        /// Serialize object. All properties are respected, regardless of their visibility.
        /// </summary>
        public static string SerializeObject(Object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Deserialize object
        /// </summary>
        public static T DeserializeObject<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Finds the value of one key (only first level) in a json string 
        /// </summary>
        public static string JObjectParse(string value, string key)
        {
            // Throws if value is not a JSON object. Returns null when the key is absent; otherwise
            // it returns the token's text, which is the bare string for a string value and the
            // JSON text for an object or array.
            JObject jsonParser = JObject.Parse(value);
            if (jsonParser.ContainsKey(key))
                return jsonParser[key].ToString();
            return null;
        }
    }
}

/*
 * Wraps Newtonsoft.Json with one shared compact setting that leaves out null members, and reads
 * JSON files as UTF-8. Blank text and missing files both give default(T) instead of an error, so
 * callers must check for null.
 */
using System;
using System.IO;
using System.Text;

using Newtonsoft.Json;

namespace Serialization
{
    internal static class JsonHelper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T Deserialize<T>(string json)
        {
            // Whitespace-only text counts as blank; for example, "  " gives default.
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static T LoadFromFile<T>(string filePath)
        {
            // A blank path is treated as a caller error, unlike a file that does not exist.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            if (!File.Exists(filePath))
            {
                return default(T);
            }

            var json = File.ReadAllText(filePath, Encoding.UTF8);
            return Deserialize<T>(json);
        }
    }
}

/*
 * Converts LitJson trees into plain .NET values by recursion: each object or array node calls
 * ParseJsonData again on its children, so a nested document becomes nested dictionaries and lists
 * that callers read without LitJson.
 */
using System.Collections.Generic;
using LitJson;

namespace QuanoNix.Util
{
    public static class JsonUtils
    {
        /// <summary>
        /// Turns raw JSON into plain values: objects become Dictionary&lt;string, object&gt;, arrays
        /// List&lt;object&gt;, and numbers int, long or double. Null stays null.
        /// </summary>
        public static object ParseJsonData(JsonData data)
        {
            if (data == null)
            {
                return null;
            }

            switch (data.GetJsonType())
            {
                case JsonType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, JsonData> entry in data)
                    {
                        dict[entry.Key] = ParseJsonData(entry.Value);
                    }
                    return dict;
                case JsonType.Array:
                    var list = new List<object>();
                    foreach (JsonData item in data)
                    {
                        list.Add(ParseJsonData(item));
                    }
                    return list;
                case JsonType.String:
                    return data.GetString();
                case JsonType.Int:
                    // Int, Long and Double stay apart, so callers must check the boxed type: 5
                    // gives int, 5000000000 long, 1.5 double.
                    return data.GetInt();
                case JsonType.Long:
                    return data.GetLong();
                case JsonType.Double:
                    return data.GetDouble();
                case JsonType.Boolean:
                    return data.GetBoolean();
                // Remaining types, such as JsonType.None, become null, so callers cannot tell them
                // from a JSON null.
                default:
                    return null;
            }
        }
    }
}

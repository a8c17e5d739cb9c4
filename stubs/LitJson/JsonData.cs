// Stand-in for LitJson's JsonData: a parsed JSON value (a JSON null is a C# null, never a JsonData).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }

    /// <summary>
    /// Enumerating an array yields its items as JsonData; enumerating an object yields
    /// KeyValuePair&lt;string, JsonData&gt; in document order. Items and entry values may be null.
    /// </summary>
    public class JsonData : IEnumerable
    {
        private readonly JsonType _type;
        private readonly object _value;
        private readonly List<JsonData> _items;
        private readonly List<KeyValuePair<string, JsonData>> _entries;

        internal JsonData(JsonType type, object value = null)
        {
            _type = type;
            _value = value;
            _items = type == JsonType.Array ? new List<JsonData>() : null;
            _entries = type == JsonType.Object ? new List<KeyValuePair<string, JsonData>>() : null;
        }

        public bool IsObject => _type == JsonType.Object;
        public bool IsArray => _type == JsonType.Array;
        public bool IsString => _type == JsonType.String;
        public bool IsInt => _type == JsonType.Int;
        public bool IsLong => _type == JsonType.Long;
        public bool IsDouble => _type == JsonType.Double;
        public bool IsBoolean => _type == JsonType.Boolean;

        public JsonType GetJsonType() => _type;

        public string GetString() => (string)Expect(JsonType.String);

        public bool GetBoolean() => (bool)Expect(JsonType.Boolean);

        public int GetInt() => (int)Expect(JsonType.Int);

        /// <summary>Also reads an Int value.</summary>
        public long GetLong() => _type == JsonType.Int ? (int)_value : (long)Expect(JsonType.Long);

        /// <summary>Also reads Int and Long values.</summary>
        public double GetDouble() => _type == JsonType.Int || _type == JsonType.Long ? Convert.ToDouble(_value) : (double)Expect(JsonType.Double);

        /// <summary>Number of items of an array or entries of an object.</summary>
        public int Count => _type == JsonType.Array ? _items.Count : Entries.Count;

        /// <summary>Keys of an object in document order.</summary>
        public ICollection<string> Keys => Entries.Select(e => e.Key).ToList();

        /// <summary>The value of a key of an object; null when the key is missing or its value is null.</summary>
        public JsonData this[string key] => Entries.FirstOrDefault(e => e.Key == key).Value;

        public JsonData this[int index] => ((List<JsonData>)Expect(JsonType.Array, _items))[index];

        public string ToJson() => JsonMapper.ToJson(this);

        public IEnumerator GetEnumerator()
        {
            return _type == JsonType.Array ? _items.GetEnumerator() : Entries.Select(e => (object)e).GetEnumerator();
        }

        internal object Value => _value;

        internal void Add(JsonData item)
        {
            _items.Add(item);
        }

        /// <summary>A repeated key keeps its first place and takes the last value.</summary>
        internal void Set(string key, JsonData value)
        {
            int index = _entries.FindIndex(e => e.Key == key);
            if (index >= 0)
            {
                _entries[index] = new KeyValuePair<string, JsonData>(key, value);
            }
            else
            {
                _entries.Add(new KeyValuePair<string, JsonData>(key, value));
            }
        }

        private List<KeyValuePair<string, JsonData>> Entries => (List<KeyValuePair<string, JsonData>>)Expect(JsonType.Object, _entries);

        private object Expect(JsonType type, object result = null)
        {
            if (_type != type)
            {
                throw new InvalidOperationException($"JsonData is {_type}, not {type}");
            }
            return result ?? _value;
        }
    }
}

// Stand-in for LitJson's JsonMapper: maps JSON to objects and back through reflection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LitJson
{
    /// <summary>
    /// ToObject parses the text into JsonData, and ReadValue walks that tree against the requested
    /// type. It recurses into arrays, lists, string-keyed dictionaries and objects, carrying a path
    /// for error messages. ToJson walks values the other way through WriteValue and WriteObject.
    /// The members of each type are found once by FindMembers and cached. Reading uses a map from
    /// JSON names and accepted C# names to settable members. Writing uses the list of readable
    /// members.
    /// </summary>
    public static class JsonMapper
    {
        /// <summary>One field or property that takes part in mapping.</summary>
        private class Member
        {
            public MemberInfo Info;
            public string JsonName;
            public bool AcceptClrName;
            public bool HasGetter;
            public bool HasSetter;

            public Type Type => (Info as PropertyInfo)?.PropertyType ?? ((FieldInfo)Info).FieldType;

            public object Get(object obj) => Info is PropertyInfo p ? p.GetValue(obj, null) : ((FieldInfo)Info).GetValue(obj);

            public void Set(object obj, object value)
            {
                if (Info is PropertyInfo p)
                {
                    p.SetValue(obj, value, null);
                }
                else
                {
                    ((FieldInfo)Info).SetValue(obj, value);
                }
            }
        }

        private class TypeMembers
        {
            public readonly List<Member> Written = new List<Member>();
            public readonly Dictionary<string, Member> ByName = new Dictionary<string, Member>();
        }

        private static readonly ConcurrentDictionary<Type, TypeMembers> Cache = new ConcurrentDictionary<Type, TypeMembers>();

        public static T ToObject<T>(string json) => (T)ReadValue(typeof(T), JsonParser.Parse(json), Name(typeof(T)));

        public static T ToObject<T>(TextReader reader) => ToObject<T>(reader.ReadToEnd());

        public static string ToJson(object obj)
        {
            var sb = new StringBuilder();
            WriteValue(sb, obj);
            return sb.ToString();
        }

        // Reading

        private static object ReadValue(Type type, JsonData data, string path)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (data == null)
            {
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            }
            type = underlying ?? type;
            if (type == typeof(JsonData) || type == typeof(object))
            {
                return data;
            }
            JsonType kind = data.GetJsonType();
            bool isNumeric = type.IsPrimitive && type != typeof(bool) && type != typeof(char) || type == typeof(decimal);
            try
            {
                if (type == typeof(string) && kind == JsonType.String || type == typeof(bool) && kind == JsonType.Boolean)
                {
                    return data.Value;
                }
                if (type.IsEnum && kind == JsonType.String)
                {
                    return Enum.Parse(type, (string)data.Value, true);
                }
                if (type.IsEnum && (kind == JsonType.Int || kind == JsonType.Long))
                {
                    return Enum.ToObject(type, data.Value);
                }
                if (isNumeric && (kind == JsonType.Int || kind == JsonType.Long || kind == JsonType.Double))
                {
                    return Convert.ChangeType(data.Value, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is OverflowException)
            {
                throw Mismatch(type, data, path, e);
            }
            if (type == typeof(byte[]) && kind != JsonType.Array)
            {
                // RestServiceBase reads replies it does not care about (a bool, say) as byte[].
                return null;
            }
            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            bool isArray = type.IsArray && type.GetArrayRank() == 1 || isList;
            bool isDictionary = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)
                && type.GetGenericArguments()[0] == typeof(string);
            bool isClass = !isNumeric && !type.IsEnum && !type.IsAbstract && !type.IsArray && type != typeof(string) && type != typeof(bool);
            if (kind != (isArray ? JsonType.Array : JsonType.Object) || !isArray && !isDictionary && !isClass)
            {
                throw Mismatch(type, data, path);
            }
            if (isArray)
            {
                Type itemType = isList ? type.GetGenericArguments()[0] : type.GetElementType();
                Array array = Array.CreateInstance(itemType, data.Count);
                for (int i = 0; i < data.Count; i++)
                {
                    array.SetValue(ReadValue(itemType, data[i], $"{path}[{i}]"), i);
                }
                return isList ? Activator.CreateInstance(type, array) : array;
            }
            if (isDictionary)
            {
                var dict = (IDictionary)Activator.CreateInstance(type);
                foreach (KeyValuePair<string, JsonData> entry in data)
                {
                    dict[entry.Key] = ReadValue(type.GetGenericArguments()[1], entry.Value, path + "." + entry.Key);
                }
                return dict;
            }
            object obj = Activator.CreateInstance(type, true);
            TypeMembers members = Cache.GetOrAdd(type, FindMembers);
            foreach (KeyValuePair<string, JsonData> entry in data)
            {
                if (members.ByName.TryGetValue(entry.Key, out Member member))
                {
                    member.Set(obj, ReadValue(member.Type, entry.Value, path + "." + member.Info.Name));
                }
            }
            return obj;
        }

        private static JsonException Mismatch(Type type, JsonData data, string path, Exception inner = null)
        {
            string json = data.ToJson();
            json = json.Length > 60 ? json.Substring(0, 60) + "..." : json;
            return new JsonException($"Cannot map JSON {data.GetJsonType()} {json} to {Name(type)} at {path}", inner);
        }

        /// <summary>A type name with its generic arguments, such as List&lt;Asset&gt;.</summary>
        private static string Name(Type type) => !type.IsGenericType ? type.Name
            : type.Name.Substring(0, type.Name.IndexOf('`')) + "<" + string.Join(",", Array.ConvertAll(type.GetGenericArguments(), Name)) + ">";

        // Member discovery

        /// <summary>
        /// Public properties with a setter of any visibility, public fields, and non-public ones marked
        /// JsonInclude, minus JsonIgnore, from the base class down. A derived member replaces a base
        /// member of the same JSON name.
        /// </summary>
        private static TypeMembers FindMembers(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            var result = new TypeMembers();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in chain)
            {
                foreach (PropertyInfo property in t.GetProperties(flags))
                {
                    bool isPublic = property.GetGetMethod() != null && property.GetSetMethod(true) != null;
                    if (property.GetIndexParameters().Length == 0)
                    {
                        AddMember(result, property, isPublic, property.GetGetMethod(true) != null, property.GetSetMethod(true) != null);
                    }
                }
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    AddMember(result, field, field.IsPublic, true, true);
                }
            }
            // Aliases first, so that a C# name never hides another member's alias.
            foreach (bool clrNames in new[] { false, true })
            {
                foreach (Member member in result.Written)
                {
                    string name = !clrNames ? member.JsonName : member.AcceptClrName ? member.Info.Name : null;
                    if (member.HasSetter && name != null && !result.ByName.ContainsKey(name))
                    {
                        result.ByName.Add(name, member);
                    }
                }
            }
            result.Written.RemoveAll(m => !m.HasGetter);
            return result;
        }

        private static void AddMember(TypeMembers result, MemberInfo info, bool isPublic, bool hasGetter, bool hasSetter)
        {
            if (info.IsDefined(typeof(JsonIgnoreAttribute), false) || !isPublic && !info.IsDefined(typeof(JsonIncludeAttribute), false))
            {
                return;
            }
            var alias = (JsonAliasAttribute)Attribute.GetCustomAttribute(info, typeof(JsonAliasAttribute), false);
            var member = new Member
            {
                Info = info,
                JsonName = alias?.Name ?? info.Name,
                AcceptClrName = alias == null || alias.AcceptOriginalName,
                HasGetter = hasGetter,
                HasSetter = hasSetter
            };
            int index = result.Written.FindIndex(m => m.JsonName == member.JsonName);
            if (index >= 0)
            {
                result.Written[index] = member;
            }
            else
            {
                result.Written.Add(member);
            }
        }

        // Writing

        private static void WriteValue(StringBuilder sb, object value)
        {
            switch (value)
            {
                case null:
                    sb.Append("null");
                    break;
                case JsonData data when data.IsObject:
                    WriteObject(sb, data.Cast<KeyValuePair<string, JsonData>>().Select(e => new KeyValuePair<string, object>(e.Key, e.Value)));
                    break;
                case JsonData data when !data.IsArray:
                    WriteValue(sb, data.Value);
                    break;
                case string s:
                    WriteString(sb, s);
                    break;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    break;
                case Enum e:
                    sb.Append(Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture));
                    break;
                case float f:
                    string fs = f.ToString("R", CultureInfo.InvariantCulture);
                    WriteNumber(sb, float.TryParse(fs, NumberStyles.Float, CultureInfo.InvariantCulture, out float fr) && fr == f ? fs : f.ToString("G9", CultureInfo.InvariantCulture));
                    break;
                case double d:
                    string ds = d.ToString("R", CultureInfo.InvariantCulture);
                    WriteNumber(sb, double.TryParse(ds, NumberStyles.Float, CultureInfo.InvariantCulture, out double dr) && dr == d ? ds : d.ToString("G17", CultureInfo.InvariantCulture));
                    break;
                case IFormattable number when value.GetType().IsPrimitive || value is decimal:
                    sb.Append(number.ToString(null, CultureInfo.InvariantCulture));
                    break;
                case IDictionary dict:
                    WriteObject(sb, dict.Keys.Cast<object>().Select(k => new KeyValuePair<string, object>(Convert.ToString(k, CultureInfo.InvariantCulture), dict[k])));
                    break;
                case IEnumerable items:
                    sb.Append('[');
                    string separator = "";
                    foreach (object item in items)
                    {
                        sb.Append(separator);
                        separator = ",";
                        WriteValue(sb, item);
                    }
                    sb.Append(']');
                    break;
                default:
                    WriteObject(sb, Cache.GetOrAdd(value.GetType(), FindMembers).Written.Select(m => new KeyValuePair<string, object>(m.JsonName, m.Get(value))));
                    break;
            }
        }

        private static void WriteObject(StringBuilder sb, IEnumerable<KeyValuePair<string, object>> entries)
        {
            sb.Append('{');
            string separator = "";
            foreach (KeyValuePair<string, object> entry in entries)
            {
                sb.Append(separator);
                separator = ",";
                WriteString(sb, entry.Key);
                sb.Append(':');
                WriteValue(sb, entry.Value);
            }
            sb.Append('}');
        }

        /// <summary>Adds ".0" to a whole float or double so that it reads back as a double.</summary>
        private static void WriteNumber(StringBuilder sb, string text)
        {
            sb.Append(text);
            if (text.IndexOfAny(new[] { '.', 'E', 'e', 'N', 'I' }) < 0)
            {
                sb.Append(".0");
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                int escape = "\"\\\n\r\t".IndexOf(c);
                if (escape >= 0)
                {
                    sb.Append('\\').Append("\"\\nrt"[escape]);
                }
                else if (c < 0x20)
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(c);
                }
            }
            sb.Append('"');
        }
    }
}

// Stand-in for the LitJson fork's mapping attributes: JsonAlias, JsonInclude and JsonIgnore.
using System;

namespace LitJson
{
    /// <summary>
    /// Gives a field or property its JSON name. With acceptOriginalName (the default) the C# name is
    /// also accepted when reading; writing always uses the alias.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class JsonAliasAttribute : Attribute
    {
        public string Name { get; }

        public bool AcceptOriginalName { get; }

        public JsonAliasAttribute(string name) : this(name, true)
        {
        }

        public JsonAliasAttribute(string name, bool acceptOriginalName)
        {
            Name = name;
            AcceptOriginalName = acceptOriginalName;
        }
    }

    /// <summary>
    /// Makes a non-public field or property take part in reading and writing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class JsonIncludeAttribute : Attribute
    {
    }

    /// <summary>
    /// Keeps a field or property out of reading and writing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }
}

// Stand-in for the engine's built-in resources (Resources.GetBuiltinResource) used by the route display settings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _builtins = new Dictionary<string, Object>();

        /// <summary>
        /// One shared object per type and path, made on first request and named after the path;
        /// null for types that cannot be made here.
        /// </summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            string key = type.FullName + "/" + path;
            if (!_builtins.TryGetValue(key, out Object resource))
            {
                if (!typeof(Object).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    return null;
                }
                resource = (Object)Activator.CreateInstance(type);
                resource.name = path;
                _builtins[key] = resource;
            }
            return resource;
        }
    }
}

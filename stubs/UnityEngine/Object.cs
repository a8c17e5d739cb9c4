// Stand-in for the engine's UnityEngine.Object: names, destroyed-equals-null, Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool _destroyed;
        internal bool _dying;

        public string name
        {
            get { return NameHolder._name; }
            set { NameHolder._name = value; }
        }

        /// <summary>The object whose name this one shows (a component shows its GameObject's).</summary>
        internal virtual Object NameHolder => this;

        internal static bool IsNull(Object o) => o is null || o._destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && _destroyed);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Marks the object for destruction at the end of the current frame.</summary>
        public static void Destroy(Object obj) => EngineHost.DestroyLater(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        /// <summary>Destroys at once; GameObject and Component send their messages.</summary>
        internal virtual void DestroyNow()
        {
            _destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in EngineHost.GameObjects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go._components)
                {
                    if (c is T found && !c._destroyed)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => Clone(original, parent, worldPositionStays);

        private static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                // Objects outside a hierarchy get a shallow MemberwiseClone in this stub, so
                // reference fields stay shared with the original (a cloned Material would share
                // its property tables), unlike the engine, which gives an independent copy.
                var copy = (T)original.MemberwiseClone();
                copy._name = original.name + "(Clone)";
                return copy;
            }

            // Build the whole copy inactive, so no message runs before the fields are in place.
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<GameObject, GameObject>>();
            var root = CloneTree(srcRoot, map, pairs);
            foreach (var entry in map)
            {
                if (entry.Key is Component src && !(src is Transform))
                {
                    CopySerializedFields(src, (Component)entry.Value, map);
                }
            }
            root.name = srcRoot.name + "(Clone)";

            Transform st = srcRoot.transform, rt = root.transform;
            if (parent == null)
            {
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
            }
            else
            {
                rt.Attach(parent.gameObject);
                if (worldPositionStays)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                    rt.localScale = Transform.Divide(st.lossyScale, parent.lossyScale);
                }
            }

            foreach (var pair in pairs)
            {
                pair.Value._activeSelf = pair.Key._activeSelf;
            }
            if (root.activeInHierarchy)
            {
                EngineHost.Activate(root);
            }
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map,
            List<KeyValuePair<GameObject, GameObject>> pairs)
        {
            var clone = new GameObject(src.name, false);
            map[src] = clone;
            pairs.Add(new KeyValuePair<GameObject, GameObject>(src, clone));
            if (src.transform is RectTransform srcRect)
            {
                clone.UseRectTransform().CopyRect(srcRect);
            }
            clone.transform.CopyLocal(src.transform);
            map[src.transform] = clone.transform;
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                var copy = clone.AddComponentSilently(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)copy)._enabled = b._enabled;
                }
                map[c] = copy;
            }
            foreach (var child in src._children)
            {
                if (!child._destroyed)
                {
                    CloneTree(child, map, pairs).transform.Attach(clone);
                }
            }
            return clone;
        }

        /// <summary>Public and [SerializeField] instance fields, from the runtime type up to MonoBehaviour.</summary>
        private static void CopySerializedFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != null && !Messages.IsEngineBase(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)
                        || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        /// <summary>References into the cloned hierarchy point to the clones; arrays and lists are copied.</summary>
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out var clone) ? clone : value;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                if (!array.GetType().GetElementType().IsValueType)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(Remap(array.GetValue(i), map), i);
                    }
                }
                return copy;
            }
            var type = value?.GetType();
            if (type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            // Other reference values, such as instances of plain [Serializable] classes or
            // dictionaries, are shared between the original and the clone in this stub, whereas
            // the engine deep-copies serializable classes and leaves fields of types it cannot
            // serialize at their defaults.
            return value;
        }
    }
}

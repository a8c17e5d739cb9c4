// Stand-in for the engine's GameObject: components, hierarchy, activation and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal readonly List<GameObject> _children = new List<GameObject>();
        internal GameObject _parent;
        internal bool _activeSelf;
        private Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            _activeSelf = active;
            _transform = (Transform)Component.Create(typeof(Transform), this);
            _components.Add(_transform);
            EngineHost.GameObjects.Add(this);
        }

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => !_destroyed && !_dying && _activeSelf && (_parent == null || _parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            // A destroyed object returns here without effect, while in Unity calling SetActive on
            // a destroyed GameObject throws a MissingReferenceException.
            if (_destroyed || _activeSelf == value)
            {
                return;
            }
            if (value)
            {
                _activeSelf = true;
                if (activeInHierarchy)
                {
                    EngineHost.Activate(this);
                }
            }
            else
            {
                var wasActive = activeInHierarchy ? EngineHost.CollectActive(this) : null;
                _activeSelf = false;
                if (wasActive != null)
                {
                    EngineHost.Deactivate(wasActive);
                }
            }
        }

        /// <summary>The first active GameObject with this name.</summary>
        public static GameObject Find(string name)
        {
            // Only whole names are compared here, while in Unity a name holding '/' is read as a
            // path through the hierarchy.
            foreach (var go in EngineHost.GameObjects)
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>Depth first, this object first, active objects only unless includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(this, all, true, includeInactive);
            }
            return all.Count > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var all = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(this, all, false, includeInactive);
            }
            return all.ToArray();
        }

        private static bool Collect<T>(GameObject go, List<T> into, bool firstOnly, bool includeInactive)
        {
            foreach (var c in go._components)
            {
                if (c is T found)
                {
                    into.Add(found);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (var child in go._children)
            {
                if ((includeInactive || child._activeSelf) && Collect(child, into, firstOnly, includeInactive) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }

        internal Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component; on an active object it gets Awake and OnEnable at once.</summary>
        public Component AddComponent(Type componentType)
        {
            var c = AddComponentSilently(componentType);
            if (activeInHierarchy)
            {
                EngineHost.Refresh(c);
            }
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            if (type == typeof(RectTransform))
            {
                return UseRectTransform();
            }
            // Any Transform type other than RectTransform gives back the existing Transform here,
            // where Unity refuses to add a second Transform to an object.
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return _transform;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each RequireComponent is added here, while Unity also
                // adds the second and third types the attribute can name.
                if (required.m_Type0 != null && GetComponent(required.m_Type0) == null)
                {
                    AddComponentSilently(required.m_Type0);
                }
            }
            var c = Component.Create(type, this);
            _components.Add(c);
            return c;
        }

        /// <summary>Replaces the plain Transform by a RectTransform holding the same local values.</summary>
        internal RectTransform UseRectTransform()
        {
            if (_transform is RectTransform rect)
            {
                return rect;
            }
            rect = (RectTransform)Component.Create(typeof(RectTransform), this);
            rect.CopyLocal(_transform);
            rect._awoken = _transform._awoken;
            rect._enabledSent = _transform._enabledSent;
            _components[_components.IndexOf(_transform)] = rect;
            _transform._destroyed = true;
            _transform = rect;
            return rect;
        }

        /// <summary>OnDisable then OnDestroy for every component of the hierarchy, then detach it.</summary>
        internal override void DestroyNow()
        {
            if (_destroyed || _dying)
            {
                return;
            }
            var all = new List<GameObject>();
            CollectAll(this, all);
            foreach (var go in all)
            {
                go._dying = true;
                foreach (var c in go._components)
                {
                    if (c is MonoBehaviour mb)
                    {
                        Coroutine.StopAll(mb);
                    }
                }
            }
            foreach (var go in all)
            {
                foreach (var c in go._components.ToArray())
                {
                    if (c._enabledSent)
                    {
                        c._enabledSent = false;
                        Messages.Send(c, "OnDisable");
                    }
                }
            }
            foreach (var go in all)
            {
                foreach (var c in go._components.ToArray())
                {
                    if (c._awoken && !c._destroyed)
                    {
                        c._dying = true;
                        Messages.Send(c, "OnDestroy");
                    }
                    c._destroyed = true;
                }
                go._destroyed = true;
                EngineHost.GameObjects.Remove(go);
            }
            _transform.Attach(null);
        }

        private static void CollectAll(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go._children)
            {
                CollectAll(child, into);
            }
        }
    }
}

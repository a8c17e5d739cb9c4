// Stand-in for the engine's Component, Behaviour and MonoBehaviour, and its messages sent by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic]
        private static GameObject _owner;

        internal GameObject _gameObject;
        internal bool _awoken;
        internal bool _enabledSent;
        internal bool _started;

        public Component()
        {
            _gameObject = _owner;
        }

        /// <summary>Makes a component whose constructor already sees its GameObject.</summary>
        internal static Component Create(Type type, GameObject owner)
        {
            var saved = _owner;
            _owner = owner;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c._gameObject = owner;
                return c;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                _owner = saved;
            }
        }

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        internal override Object NameHolder => (Object)_gameObject ?? this;

        /// <summary>Behaviours answer their enabled flag; other components are always on.</summary>
        internal virtual bool IsEnabledFlag => true;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>OnDisable then OnDestroy, then the component leaves its GameObject.</summary>
        internal override void DestroyNow()
        {
            if (_destroyed || _dying)
            {
                return;
            }
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'. Destroy the GameObject instead.");
                return;
            }
            _dying = true;
            if (this is MonoBehaviour mb)
            {
                Coroutine.StopAll(mb);
            }
            if (_enabledSent)
            {
                _enabledSent = false;
                Messages.Send(this, "OnDisable");
            }
            if (_awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
            _gameObject?._components.Remove(this);
            _destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (!_destroyed && _gameObject != null)
                {
                    EngineHost.Refresh(this);
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy;

        internal override bool IsEnabledFlag => _enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; null (and an error) on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        /// <summary>
        /// Only the Coroutine overload exists in this stub; Unity's MonoBehaviour also has
        /// StopCoroutine overloads taking an IEnumerator or a method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopAllCoroutines() => Coroutine.StopAll(this);
    }

    /// <summary>Engine messages looked up by name at any visibility, most-derived declaration first.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Type[] BoolArg = { typeof(bool) };

        internal static bool IsEngineBase(Type t)
            => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);

        internal static void Send(Component c, string message, object arg = null)
        {
            var method = Find(c.GetType(), message, arg == null ? Type.EmptyTypes : BoolArg);
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(c, arg == null ? null : new[] { arg });
                // Any message whose method returns an IEnumerator is run as a coroutine here,
                // Update and LateUpdate included; Unity does this only for messages such as Start
                // and refuses an Update that is a coroutine.
                if (result is IEnumerator routine && c is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static MethodInfo Find(Type type, string message, Type[] parameters)
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.DeclaredOnly;
            lock (Cache)
            {
                if (!Cache.TryGetValue((type, message), out var method))
                {
                    for (var t = type; method == null && t != null && !IsEngineBase(t); t = t.BaseType)
                    {
                        method = t.GetMethod(message, Flags, null, parameters, null);
                    }
                    Cache[(type, message)] = method;
                }
                return method;
            }
        }
    }
}

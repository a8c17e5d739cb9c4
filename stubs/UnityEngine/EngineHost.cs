// Stand-in for the engine's player loop: settings, the frame loop, activation, deferred destroys, main-thread context.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    /// <summary>The host program and the tests drive the engine through this class.</summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<Object> PendingDestroys = new List<Object>();
        private static readonly HashSet<KeyCode> PressedKeys = new HashSet<KeyCode>();
        private static readonly Queue<Touch[]> TouchFrames = new Queue<Touch[]>();
        private static readonly MainThreadContext Context = new MainThreadContext();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _lastFrameTime;
        private static string _streamingAssetsPath;

        public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "zenlator-player");

        /// <summary>Defaults to PersistentDataPath/StreamingAssets.</summary>
        public static string StreamingAssetsPath
        {
            get { return _streamingAssetsPath ?? Path.Combine(PersistentDataPath, "StreamingAssets"); }
            set { _streamingAssetsPath = value; }
        }

        public static string Identifier { get; set; } = "com.zenlator.player";

        public static int ScreenWidth { get; set; } = 1080;

        public static int ScreenHeight { get; set; } = 1920;

        /// <summary>The device's position fix, in degrees.</summary>
        public static void Locate(float latitude, float longitude)
        {
            LocationService.Fix = new LocationInfo { latitude = latitude, longitude = longitude };
        }

        /// <summary>What the device's camera sees; null is a blank view.</summary>
        public static Texture2D CameraView { get; set; }

                /// <summary>The objects at the top of the hierarchy, active or not.</summary>
        public static GameObject[] RootObjects => GameObjects.FindAll(go => go._parent == null && !go._destroyed).ToArray();

        /// <summary>Log lines (Debug.*); while nobody listens they go to Console.Out.</summary>
        public static event Action<string> Log;

        internal static void WriteLog(string line)
        {
            var handler = Log;
            if (handler != null)
            {
                handler(line);
            }
            else
            {
                Console.Out.WriteLine(line);
            }
        }

        /// <summary>
        /// One frame on the calling thread: time, posted callbacks, Start, Update, coroutines, LateUpdate,
        /// end-of-frame coroutines, deferred destroys.
        /// </summary>
        public static void Frame()
        {
            if (SynchronizationContext.Current != Context)
            {
                SynchronizationContext.SetSynchronizationContext(Context);
            }
            double now = Clock.Elapsed.TotalSeconds;
            float delta = (float)Math.Min(now - _lastFrameTime, 0.1);
            _lastFrameTime = now;
            Time.frameCount++;
            Time.deltaTime = delta;
            Time.unscaledDeltaTime = delta;
            Time.time += delta;

            Input.KeysDown.Clear();
            Input.KeysDown.UnionWith(PressedKeys);
            PressedKeys.Clear();
            Input.touches = TouchFrames.Count > 0 ? TouchFrames.Dequeue() : new Touch[0];
            Context.RunPending();
            foreach (var c in AllComponents())
            {
                if (!c._started && c._enabledSent && !c._destroyed)
                {
                    c._started = true;
                    Messages.Send(c, "Start");
                }
            }
            SendToStarted("Update");
            Coroutine.ResumeWaiting();
            SendToStarted("LateUpdate");
            Coroutine.ResumeEndOfFrame();
            DestroyPending();
        }

        /// <summary>Presses a key (Escape is the device's back): Input.GetKeyDown sees it during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            PressedKeys.Add(key);
        }

        /// <summary>The touches of one frame: each call is the next frame that has touches after those queued before.</summary>
        public static void Touch(params Touch[] touches)
        {
            TouchFrames.Enqueue(touches);
        }

        /// <summary>Sends OnApplicationFocus(hasFocus) to every active and enabled component.</summary>
        public static void Focus(bool hasFocus)
        {
            foreach (var c in AllComponents())
            {
                if (c._enabledSent && !c._destroyed)
                {
                    Messages.Send(c, "OnApplicationFocus", hasFocus);
                }
            }
        }

        public static void Quit()
        {
            foreach (var c in AllComponents())
            {
                if (c._enabledSent && !c._destroyed)
                {
                    Messages.Send(c, "OnApplicationQuit");
                }
            }
        }

        /// <summary>Destroys every object at once and clears posted callbacks, coroutines and time.</summary>
        public static void Reset()
        {
            foreach (var go in GameObjects.ToArray())
            {
                if (go._parent == null)
                {
                    go.DestroyNow();
                }
            }
            GameObjects.Clear();
            lock (PendingDestroys)
            {
                PendingDestroys.Clear();
            }
            Coroutine.Clear();
            Context.Clear();
            PressedKeys.Clear();
            Input.KeysDown.Clear();
            TouchFrames.Clear();
            CameraView = null;
            LocationService.Fix = null;
            Time.frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            _lastFrameTime = Clock.Elapsed.TotalSeconds;
        }

        private static void SendToStarted(string message)
        {
            foreach (var c in AllComponents())
            {
                if (c._started && c._enabledSent && !c._destroyed)
                {
                    Messages.Send(c, message);
                }
            }
        }

        private static List<Component> AllComponents()
        {
            var all = new List<Component>();
            foreach (var go in GameObjects)
            {
                all.AddRange(go._components);
            }
            return all;
        }

        internal static void DestroyLater(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            lock (PendingDestroys)
            {
                PendingDestroys.Add(obj);
            }
        }

        private static void DestroyPending()
        {
            while (true)
            {
                Object[] batch;
                lock (PendingDestroys)
                {
                    batch = PendingDestroys.ToArray();
                    PendingDestroys.Clear();
                }
                if (batch.Length == 0)
                {
                    return;
                }
                foreach (var obj in batch)
                {
                    Object.DestroyImmediate(obj);
                }
            }
        }

        /// <summary>The active part of a hierarchy, root first (the root must be active in hierarchy).</summary>
        internal static List<GameObject> CollectActive(GameObject root)
        {
            var list = new List<GameObject>();
            CollectActive(root, list);
            return list;
        }

        private static void CollectActive(GameObject go, List<GameObject> into)
        {
            if (!go._activeSelf || go._destroyed)
            {
                return;
            }
            into.Add(go);
            foreach (var child in go._children)
            {
                CollectActive(child, into);
            }
        }

        /// <summary>The hierarchy is already active: Awake (once) and OnEnable for each of its components.</summary>
        internal static void Activate(GameObject root)
        {
            foreach (var go in CollectActive(root))
            {
                foreach (var c in go._components.ToArray())
                {
                    Refresh(c);
                }
            }
        }

        /// <summary>These objects were just deactivated: stop their coroutines and send OnDisable.</summary>
        internal static void Deactivate(List<GameObject> wereActive)
        {
            foreach (var go in wereActive)
            {
                foreach (var c in go._components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Coroutine.StopAll(mb);
                    }
                    Refresh(c);
                }
            }
        }

        /// <summary>Brings a component's messages in line with its state: Awake once, then OnEnable/OnDisable.</summary>
        internal static void Refresh(Component c)
        {
            var go = c._gameObject;
            if (c._destroyed || c._dying || go == null)
            {
                return;
            }
            if (!c._awoken && go.activeInHierarchy)
            {
                c._awoken = true;
                Messages.Send(c, "Awake");
            }
            bool on = c._awoken && !c._destroyed && !c._dying && c.IsEnabledFlag && go.activeInHierarchy;
            if (on && !c._enabledSent)
            {
                c._enabledSent = true;
                Messages.Send(c, "OnEnable");
            }
            else if (!on && c._enabledSent)
            {
                c._enabledSent = false;
                Messages.Send(c, "OnDisable");
            }
        }

        /// <summary>Queues Post and Send from any thread; the frame loop runs them.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> _queue =
                new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => Post(d, state);

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was queued before this call; what those callbacks post waits a frame.</summary>
            internal void RunPending()
            {
                for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.Key(item.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Clear()
            {
                while (_queue.TryDequeue(out _))
                {
                }
            }
        }
    }
}

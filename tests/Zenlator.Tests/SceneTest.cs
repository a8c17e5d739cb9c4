using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Azure.SpatialAnchors;
using QuanoNix.Service;
using QuanoNix.Util;
using SceneTrackingPlayer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenlator.Tests
{
    /// <summary>
    /// Each test gets a clean engine, its own persistent data folder and a platform server on a
    /// free loopback port that the REST service points at.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        static SceneTest()
        {
            // The runner loads the program from a shadow copy, away from the native tracker's stand-in
            // that the build puts beside it: loaded here, the program's imports find it by its name.
            dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libzenlator_native_sdk.so"), 2 | 0x100);
        }

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        protected readonly PlatformServer.Server Server;
        protected readonly string DataDir;

        protected SceneTest()
        {
            EngineHost.Reset();
            DataDir = Path.Combine(Path.GetTempPath(), "zenlator-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            EngineHost.PersistentDataPath = DataDir;
            Server = new PlatformServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Server.Start();
            ZenlatorRestService.Instance = new SceneTrackingRestServiceImpl
            {
                Api = SceneTrackingRestServiceImpl.Environment.Custom,
                CustomHost = $"http://127.0.0.1:{Server.Port}"
            };
        }

        protected static SceneTrackingRestServiceImpl Rest => SceneTrackingRestService.Instance;

        /// <summary>
        /// What the scene holds for the services: the scheduler, the auth manager with its
        /// serialized token (null for none) and the licence manager, awakened together.
        /// </summary>
        protected void StartScene(string token = null)
        {
            var scene = new GameObject("Scene");
            scene.SetActive(false);
            scene.AddComponent<Scheduler>();
            var auth = scene.AddComponent<ZenlatorAuthManager>();
            if (token != null)
            {
                typeof(ZenlatorAuthManager).GetField("_token", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(auth, token);
            }
            scene.AddComponent<ZenlatorLicenseManager>();
            scene.SetActive(true);
        }

        protected static void PumpUntil(Func<bool> done, double seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting for the frame loop");
                EngineHost.Frame();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Starts a call that answers through a two-argument callback and runs frames until it does.
        /// </summary>
        protected static (T1, T2) Answer<T1, T2>(Action<Action<T1, T2>> call)
        {
            var answered = false;
            (T1, T2) result = default;
            call((a, b) =>
            {
                result = (a, b);
                answered = true;
            });
            PumpUntil(() => answered);
            return result;
        }

        protected static T Answer<T>(Action<Action<T>> call)
        {
            return Answer<T, object>(done => call(a => done(a, null))).Item1;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Server.Dispose();
            ZenlatorRestService.Instance = new DefaultRestService();
            // The next test starts the app afresh: the plain singletons go with the engine's objects.
            foreach (var type in typeof(SingletonBase<>).Assembly.GetTypes().Where(t => t.BaseType?.IsGenericType == true
                && t.BaseType.GetGenericTypeDefinition() == typeof(SingletonBase<>)))
            {
                type.BaseType.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            // And the cloud anchor service forgets where the device saw anchors.
            ((IDictionary)typeof(CloudSpatialAnchorSession).GetField("KnownAnchors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Directory.Delete(DataDir, true);
        }
    }
}

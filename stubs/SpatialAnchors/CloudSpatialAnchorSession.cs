// Stands in for the spatial anchors SDK's cloud session: no service, it locates only the anchors it is told about.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Microsoft.Azure.SpatialAnchors
{
    /// <summary>
    /// A session that starts at once. A watcher reports, off the calling thread as the service would, each requested
    /// identifier that AddKnownAnchor named as Located, then that the locate completed; until it stops, it reports
    /// each requested anchor that AddKnownAnchor names later as the device comes to see it.
    /// </summary>
    public class CloudSpatialAnchorSession
    {
        private static readonly Dictionary<string, Pose> KnownAnchors = new Dictionary<string, Pose>();
        private static readonly List<(CloudSpatialAnchorSession Session, CloudSpatialAnchorWatcher Watcher, string[] Identifiers)> Watchers =
            new List<(CloudSpatialAnchorSession, CloudSpatialAnchorWatcher, string[])>();
        private static int _lastWatcher;

        public event SessionUpdatedDelegate SessionUpdated;

        public event AnchorLocatedDelegate AnchorLocated;

        public event LocateAnchorsCompletedDelegate LocateAnchorsCompleted;

        public event OnLogDebugDelegate OnLogDebug;

        public event SessionErrorDelegate Error;

        /// <summary>Tells the stand-in service that the anchor exists and where this device sees it.</summary>
        public static void AddKnownAnchor(string identifier, Pose pose)
        {
            lock (KnownAnchors)
            {
                KnownAnchors[identifier] = pose;
            }
            lock (Watchers)
            {
                Watchers.RemoveAll(w => Stopped(w.Watcher));
                foreach (var (session, watcher, identifiers) in Watchers)
                {
                    if (Array.IndexOf(identifiers, identifier) >= 0)
                    {
                        Task.Run(() => session.Report(watcher, identifier));
                    }
                }
            }
        }

        internal static bool TryGetKnownPose(string identifier, out Pose pose)
        {
            lock (KnownAnchors)
            {
                if (identifier != null && KnownAnchors.TryGetValue(identifier, out pose))
                {
                    return true;
                }
            }
            pose = new Pose(Vector3.zero, Quaternion.identity);
            return false;
        }

        private volatile bool _started;

        public void Start()
        {
            _started = true;
            Log("Session started");
        }

        /// <summary>A stopped session's watchers locate nothing more.</summary>
        public void Stop()
        {
            _started = false;
            Log("Session stopped");
        }

        public CloudSpatialAnchorWatcher CreateWatcher(AnchorLocateCriteria criteria)
        {
            var watcher = new CloudSpatialAnchorWatcher(NativeLibrary.New(), true);
            NativeLibrary.Set(watcher.handle, "identifier", Interlocked.Increment(ref _lastWatcher));
            var identifiers = criteria.Identifiers;
            lock (Watchers)
            {
                Watchers.Add((this, watcher, identifiers));
            }
            Task.Run(() => Locate(watcher, identifiers));
            return watcher;
        }

        private void Locate(CloudSpatialAnchorWatcher watcher, string[] identifiers)
        {
            foreach (var identifier in identifiers)
            {
                Report(watcher, identifier);
            }
            var completed = NativeLibrary.New();
            NativeLibrary.Set(completed, "cancelled", Stopped(watcher));
            NativeLibrary.SetRef(completed, "watcher", watcher.handle);
            var completedArgs = new LocateAnchorsCompletedEventArgs(completed, true);
            LocateAnchorsCompleted?.Invoke(this, completedArgs);
        }

        /// <summary>Raises AnchorLocated for a known anchor while the watcher runs.</summary>
        private void Report(CloudSpatialAnchorWatcher watcher, string identifier)
        {
            if (!_started || Stopped(watcher) || !TryGetKnownPose(identifier, out _))
            {
                return;
            }
            NativeLibrary.ssc_cloud_spatial_anchor_create(out var anchor);
            NativeLibrary.Set(anchor, "identifier", identifier);
            var located = NativeLibrary.New();
            NativeLibrary.Set(located, "identifier", identifier);
            NativeLibrary.Set(located, "status", LocateAnchorStatus.Located);
            NativeLibrary.SetRef(located, "anchor", anchor);
            NativeLibrary.SetRef(located, "watcher", watcher.handle);
            NativeLibrary.ssc_cloud_spatial_anchor_release(anchor);
            var locatedArgs = new AnchorLocatedEventArgs(located, true);
            AnchorLocated?.Invoke(this, locatedArgs);
        }

        private static bool Stopped(CloudSpatialAnchorWatcher watcher)
        {
            NativeLibrary.Get(watcher.handle, "stopped", out bool stopped);
            return stopped;
        }

        private void Log(string message)
        {
            var args = NativeLibrary.New();
            NativeLibrary.Set(args, "message", message);
            var logArgs = new OnLogDebugEventArgs(args, true);
            OnLogDebug?.Invoke(this, logArgs);
        }
    }
}

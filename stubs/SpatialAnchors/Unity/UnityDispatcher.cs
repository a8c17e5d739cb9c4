// Stands in for the spatial anchors SDK's Unity helpers: the app-thread dispatcher and the anchor and task extensions.
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Microsoft.Azure.SpatialAnchors.Unity
{
    /// <summary>Runs actions on the app thread: the one that ran SpatialAnchorManager.Awake in the frame loop.</summary>
    public static class UnityDispatcher
    {
        private static SynchronizationContext _appContext;
        private static int _appThread;

        internal static void CaptureAppThread()
        {
            if (SynchronizationContext.Current != null)
            {
                _appContext = SynchronizationContext.Current;
                _appThread = Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>On the app thread, or while none is known, the action runs at once; else it runs in the next frame.</summary>
        public static void InvokeOnAppThread(Action action)
        {
            if (_appContext == null || Thread.CurrentThread.ManagedThreadId == _appThread)
            {
                action();
            }
            else
            {
                _appContext.Post(state => action(), null);
            }
        }
    }

    public static class SpatialAnchorExtensions
    {
        /// <summary>Where this device sees the anchor: the pose the stand-in session was told, else the origin.</summary>
        public static Pose GetPose(this CloudSpatialAnchor anchor)
        {
            CloudSpatialAnchorSession.TryGetKnownPose(anchor.Identifier, out var pose);
            return pose;
        }

        /// <summary>Puts the object on the anchor's pose (there is no tracking here to keep it there).</summary>
        public static void ApplyCloudAnchor(this GameObject gameObject, CloudSpatialAnchor anchor)
        {
            var pose = anchor.GetPose();
            gameObject.transform.SetPositionAndRotation(pose.position, pose.rotation);
        }

        /// <summary>Yields null each frame until the task ends, then rethrows the task's exception, if any.</summary>
        public static IEnumerator AsCoroutine(this Task task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
            task.GetAwaiter().GetResult();
        }
    }
}

/*
 * Wraps a native watcher handle, reading its integer identifier and stopping it through native
 * calls whose statuses go to NativeLibraryHelpers.CheckStatus.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    public class CloudSpatialAnchorWatcher
    {
        // Native handle
        internal IntPtr handle;

        /// <summary>
        /// Reference handling matches the other wrappers: transfer true adopts the caller's
        /// reference, false adds one, and the finalizer releases exactly one.
        /// </summary>
        internal CloudSpatialAnchorWatcher(
            IntPtr ahandle,
            bool transfer)
        {
            handle = ahandle;
            if (!transfer)
            {
                NativeLibrary.ssc_cloud_spatial_anchor_watcher_addref(ahandle);
            }
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        ~CloudSpatialAnchorWatcher()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_watcher_release(handle));
            handle = IntPtr.Zero;
        }

        public int Identifier
        {
            get
            {
                int v;
                // The identifier is fetched from native code on every read; nothing is cached.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_watcher_get_identifier(handle, out v));
                return v;
            }
        }

        public void Stop()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_watcher_stop(handle));
        }
    }
}

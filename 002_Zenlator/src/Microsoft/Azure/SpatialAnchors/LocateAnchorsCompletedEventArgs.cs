/*
 * Holds the data for the end of an anchor search: whether it was cancelled and its watcher. Each
 * value is read straight from the native handle, with its status passed to
 * NativeLibraryHelpers.CheckStatus.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    public class LocateAnchorsCompletedEventArgs : EventArgs
    {
        // Native handle
        internal IntPtr handle;

        internal LocateAnchorsCompletedEventArgs(
            IntPtr ahandle,
            bool transfer)
        {
            handle = ahandle;
            if (!transfer)
            {
                NativeLibrary.ssc_locate_anchors_completed_event_args_addref(ahandle);
            }
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        ~LocateAnchorsCompletedEventArgs()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_locate_anchors_completed_event_args_release(handle));
            handle = IntPtr.Zero;
        }

        public bool Cancelled
        {
            get
            {
                bool v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_locate_anchors_completed_event_args_get_cancelled(handle, out v));
                return v;
            }
        }

        public CloudSpatialAnchorWatcher Watcher
        {
            get
            {
                IntPtr v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_locate_anchors_completed_event_args_get_watcher(handle, out v));
                // Null stands for a zero native handle. Any other value gets a new watcher wrapper
                // on each read that adopts the returned reference, so two reads give two distinct
                // objects.
                return v != IntPtr.Zero ? new CloudSpatialAnchorWatcher(v, true) : null;
            }
        }

   }
}

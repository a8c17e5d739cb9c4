/*
 * Holds the data for an anchor-located event as a reference-counted native handle. Each property
 * getter calls the matching native getter on that handle, passes the returned status to
 * NativeLibraryHelpers.CheckStatus and returns the out value. Object-valued properties wrap any
 * non-zero handle in a new managed wrapper, and the finalizer drops this wrapper's own reference.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    public class AnchorLocatedEventArgs : EventArgs
    {
        // Native handle
        internal IntPtr handle;

        /// <summary>
        /// When transfer is true the wrapper adopts a reference the caller already owns; when false
        /// it adds one of its own, so either way the finalizer's single release balances it.
        /// </summary>
        internal AnchorLocatedEventArgs(
            IntPtr ahandle,
            bool transfer)
        {
            handle = ahandle;
            if (!transfer)
            {
                NativeLibrary.ssc_anchor_located_event_args_addref(ahandle);
            }
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        ~AnchorLocatedEventArgs()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_anchor_located_event_args_release(handle));
            handle = IntPtr.Zero;
        }

        public CloudSpatialAnchor Anchor
        {
            get
            {
                IntPtr v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_anchor_located_event_args_get_anchor(handle, out v));
                // A zero handle yields null; otherwise a fresh wrapper is built on each read, with
                // transfer true so it adopts the reference the native getter returned.
                return v != IntPtr.Zero ? new CloudSpatialAnchor(v, true) : null;
            }
        }

        public string Identifier
        {
            get
            {
                string v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_anchor_located_event_args_get_identifier(handle, out v));
                return v;
            }
        }

        public LocateAnchorStatus Status
        {
            get
            {
                LocateAnchorStatus v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_anchor_located_event_args_get_status(handle, out v));
                return v;
            }
        }

        public LocateStrategy Strategy
        {
            get
            {
                LocateStrategy v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_anchor_located_event_args_get_strategy(handle, out v));
                return v;
            }
        }

        public CloudSpatialAnchorWatcher Watcher
        {
            get
            {
                IntPtr v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_anchor_located_event_args_get_watcher(handle, out v));
                return v != IntPtr.Zero ? new CloudSpatialAnchorWatcher(v, true) : null;
            }
        }

   }
}

using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores event args for the OnError event from <see cref="CloudSpatialAnchorSession"/>.
    ///</summary>
    public class SessionErrorEventArgs : EventArgs
    {
        internal IntPtr handle;

        /// <summary>
        /// transfer true adopts the caller's reference. false adds one to match the finalizer's
        /// release.
        /// </summary>
        internal SessionErrorEventArgs(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_session_error_event_args_addref(ahandle);
            }
        }

        ~SessionErrorEventArgs()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_error_event_args_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// The error code for the error that occurred.
        ///</summary>
        public CloudSpatialErrorCode ErrorCode
        {
            get {
                CloudSpatialErrorCode ret;
                // The error code enum is filled by the out parameter and returned unchanged.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_error_event_args_get_error_code(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        /// A string representing the error message that occurred.
        ///</summary>
        public String ErrorMessage
        {
            get {
                String ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_error_event_args_get_error_message(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        /// The CloudSpatialAnchorWatcher instance associated with this error, can be null.
        ///</summary>
        public CloudSpatialAnchorWatcher Watcher
        {
            get {
                IntPtr ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_error_event_args_get_watcher(handle, out ret));
                // Zero maps to null. Otherwise each read builds a new CloudSpatialAnchorWatcher
                // wrapper that owns the returned reference, so reference equality between reads
                // does not hold.
                return ret == IntPtr.Zero ? null : new CloudSpatialAnchorWatcher(ret, true);
            }

        }

    }
}

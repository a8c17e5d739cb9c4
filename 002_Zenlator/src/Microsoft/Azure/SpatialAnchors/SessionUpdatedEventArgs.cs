/*
 * Event arguments for a session update, wrapping a native handle and handing out its status as a
 * SessionStatus wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores event args for the SessionUpdated event from <see cref="CloudSpatialAnchorSession"/>
    ///</summary>
    public class SessionUpdatedEventArgs : EventArgs
    {
        internal IntPtr handle;

        internal SessionUpdatedEventArgs(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_session_updated_event_args_addref(ahandle);
            }
        }

        ~SessionUpdatedEventArgs()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_updated_event_args_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// The session status.
        ///</summary>
        public SessionStatus Status
        {
            get {
                IntPtr ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_updated_event_args_get_status(handle, out ret));
                // Each read builds a new SessionStatus that takes over the native reference
                // returned by the call, so two reads give two separate wrappers; a zero pointer
                // yields null.
                return ret == IntPtr.Zero ? null : new SessionStatus(ret, true);
            }

        }

    }
}

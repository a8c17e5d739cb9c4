/*
 * Event arguments for a debug log message, holding a native handle whose reference is added unless
 * handed over and is released in the finalizer; Message is read from the native object on each
 * access, not cached.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores event args for the OnLogDebug event from <see cref="CloudSpatialAnchorSession"/>
    ///</summary>
    public class OnLogDebugEventArgs : EventArgs
    {
        internal IntPtr handle;

        internal OnLogDebugEventArgs(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_on_log_debug_event_args_addref(ahandle);
            }
        }

        ~OnLogDebugEventArgs()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_on_log_debug_event_args_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// The message to log.
        ///</summary>
        public String Message
        {
            get {
                String ret;
                // Each read makes a fresh native call, so the string reflects the native object at
                // that moment.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_on_log_debug_event_args_get_message(handle, out ret));
                return ret;
            }

        }

    }
}

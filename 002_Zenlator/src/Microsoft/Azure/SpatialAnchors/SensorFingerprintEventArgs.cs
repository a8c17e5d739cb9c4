/*
 * Event arguments for a sensor fingerprint request, whose geo-position is read and written through
 * a native handle that the finalizer releases.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores event args for the SensorFingerprintRequested event from <see cref="CloudSpatialAnchorSession"/>.
    ///</summary>
    public class SensorFingerprintEventArgs : EventArgs
    {
        internal IntPtr handle;

        internal SensorFingerprintEventArgs(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_sensor_fingerprint_event_args_addref(ahandle);
            }
        }

        ~SensorFingerprintEventArgs()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_fingerprint_event_args_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// Sets the current estimated geo-position.
        ///</summary>
        public GeoLocation GeoPosition
        {
            get{
                IntPtr ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_fingerprint_event_args_get_geo_position(handle, out ret));
                // The returned reference is adopted with transfer set to true, so no extra addref
                // is taken, and a zero pointer comes back as null.
                return ret == IntPtr.Zero ? null : new GeoLocation(ret, true);
            }

            set {
                // Passing null sends IntPtr.Zero, clearing the position; otherwise the wrapped
                // GeoLocation's handle is passed.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_fingerprint_event_args_set_geo_position(handle, value != null ? value.handle : IntPtr.Zero));
            }

        }

    }
}

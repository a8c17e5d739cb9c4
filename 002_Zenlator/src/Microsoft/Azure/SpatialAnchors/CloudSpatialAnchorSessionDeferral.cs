/*
 * Wraps a native deferral handle whose only operation, Complete, forwards to native code and
 * checks the status. The internal constructor adds a native reference unless one is transferred,
 * and the finalizer releases it.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    public class CloudSpatialAnchorSessionDeferral
    {
        // Native handle
        internal IntPtr handle;

        internal CloudSpatialAnchorSessionDeferral(
            IntPtr ahandle,
            bool transfer)
        {
            handle = ahandle;
            if (!transfer)
            {
                NativeLibrary.ssc_cloud_spatial_anchor_session_deferral_addref(ahandle);
            }
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        ~CloudSpatialAnchorSessionDeferral()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_deferral_release(handle));
            // Zeroing the field after release leaves it empty once this wrapper no longer holds a
            // reference.
            handle = IntPtr.Zero;
        }

        public void Complete()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_deferral_complete(handle));
        }
    }
}

/*
 * Wraps a native cloud anchor handle, either created fresh by the public constructor or adopted
 * from native code by the internal one. Every property forwards to a native getter or setter on
 * the same handle and sends the returned status through NativeLibraryHelpers.CheckStatus. The
 * finalizer releases the handle once the wrapper is collected.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Azure.SpatialAnchors
{
    public class CloudSpatialAnchor
    {
        // Native handle
        internal IntPtr handle;

        internal CloudSpatialAnchor(
            IntPtr ahandle,
            bool transfer)
        {
            handle = ahandle;
            if (!transfer)
            {
                NativeLibrary.ssc_cloud_spatial_anchor_addref(ahandle);
            }
        }

        /// <summary>
        /// Construct instance
        /// </summary>
        public CloudSpatialAnchor()
        {
            Microsoft.Azure.SpatialAnchors.NativeLibrary.status status;
            // The native create call writes the new handle straight into the field, so CheckStatus
            // on the next line is given the handle that was just produced.
            status = NativeLibrary.ssc_cloud_spatial_anchor_create(out handle);
            NativeLibraryHelpers.CheckStatus(handle, status);
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        ~CloudSpatialAnchor()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_release(handle));
            handle = IntPtr.Zero;
        }

        public IntPtr LocalAnchor
        {
            get
            {
                IntPtr v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_get_local_anchor(handle, out v));
                return v;
            }
            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_set_local_anchor(handle, value));
            }
        }
        
        public DateTimeOffset Expiration
        {
            get
            {
                long v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_get_expiration(handle, out v));
                // Zero from native code means no expiry and maps to DateTimeOffset.MaxValue; any
                // other value counts milliseconds since the Unix epoch, so 1500 becomes 1.5
                // seconds past it.
                if (v == 0)
                {
                    return DateTimeOffset.MaxValue;
                }
                else
                {
                    return DateTimeOffset.FromUnixTimeMilliseconds(v);
                }
            }
            set
            {
                // This is the inverse of the getter: DateTimeOffset.MaxValue is sent as 0 and
                // anything else as its Unix time in milliseconds, so ticks finer than a
                // millisecond are dropped.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_set_expiration(handle, value == DateTimeOffset.MaxValue ? 0 : value.ToUnixTimeMilliseconds()));
            }
        }

        public string Identifier
        {
            get
            {
                string v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_get_identifier(handle, out v));
                return v;
            }
        }

        public IDictionary<string, string> AppProperties
        {
            get
            {
                IntPtr v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_get_app_properties(handle, out v));
                // Each read builds a new dictionary wrapper that adopts the returned native handle
                // (transfer true), rather than reusing an earlier one.
                return new IDictionary_String_String(v, true);
            }
        }

        public string VersionTag
        {
            get
            {
                string v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_get_version_tag(handle, out v));
                return v;
            }
        }

   }
}

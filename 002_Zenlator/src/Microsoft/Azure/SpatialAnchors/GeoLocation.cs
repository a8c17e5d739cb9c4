/*
 * Holds a geographic position in a native object, with latitude and longitude as doubles and
 * altitude and the two error values as floats. The public constructor creates a new native object,
 * and the internal one wraps an existing handle. Every property get or set is a direct native call
 * on that handle whose status goes to NativeLibraryHelpers.CheckStatus, with no value cached on
 * the managed side.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    public class GeoLocation
    {
        // Native handle
        internal IntPtr handle;

        internal GeoLocation(
            IntPtr ahandle,
            bool transfer)
        {
            handle = ahandle;
            if (!transfer)
            {
                NativeLibrary.ssc_geo_location_addref(ahandle);
            }
        }

        /// <summary>
        /// Construct instance
        /// </summary>
        public GeoLocation()
        {
            Microsoft.Azure.SpatialAnchors.NativeLibrary.status status;
            // The native create call writes the handle into the field first, so CheckStatus is
            // handed whatever create returned together with its status.
            status = NativeLibrary.ssc_geo_location_create(out handle);
            NativeLibraryHelpers.CheckStatus(handle, status);
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        ~GeoLocation()
        {
            // Releases the single reference held since construction, whether it came from create,
            // addref or transfer, and then zeroes the field.
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_release(handle));
            handle = IntPtr.Zero;
        }

        public double Latitude
        {
            get
            {
                double v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_get_latitude(handle, out v));
                return v;
            }
            set
            {
                // No range check is done here; the latitude goes to native code exactly as given.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_set_latitude(handle, value));
            }
        }

        public double Longitude
        {
            get
            {
                double v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_get_longitude(handle, out v));
                return v;
            }
            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_set_longitude(handle, value));
            }
        }

        public float HorizontalError
        {
            get
            {
                float v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_get_horizontal_error(handle, out v));
                return v;
            }
            set
            {
                // Altitude and both error values are floats, so a caller assigning a double must
                // narrow it explicitly.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_set_horizontal_error(handle, value));
            }
        }

        public float Altitude
        {
            get
            {
                float v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_get_altitude(handle, out v));
                return v;
            }
            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_set_altitude(handle, value));
            }
        }

        public float VerticalError
        {
            get
            {
                float v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_get_vertical_error(handle, out v));
                return v;
            }
            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_geo_location_set_vertical_error(handle, value));
            }
        }

   }
}

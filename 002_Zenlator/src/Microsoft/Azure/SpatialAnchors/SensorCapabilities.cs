/*
 * Exposes on/off switches for the geo-location, WiFi and Bluetooth sensors and a list of known
 * beacon proximity UUIDs, all stored in a native object reached through a handle. There is no
 * public constructor, so instances come only through the internal one, which adds a reference
 * unless transfer is true; the finalizer releases it. Every getter and setter calls straight into
 * the native library and passes its status to CheckStatus, so nothing is cached on the managed
 * side.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    public class SensorCapabilities
    {
        internal IntPtr handle;

        internal SensorCapabilities(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_sensor_capabilities_addref(ahandle);
            }
        }

        /// <summary>
        /// The native reference is released only when the garbage collector finalizes this wrapper,
        /// since the class has no other release path.
        /// </summary>
        ~SensorCapabilities()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// Gets and sets whether the Geo-Location Sensor is enabled
        ///</summary>
        public Boolean GeoLocationEnabled
        {
            get
            {
                Boolean ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_get_geo_location_enabled(handle, out ret));
                return ret;
            }

            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_set_geo_location_enabled(handle, value));
            }

        }

        ///<summary>
        /// Gets and sets whether the WiFi Sensor is enabled
        ///</summary>
        public Boolean WifiEnabled
        {
            get
            {
                Boolean ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_get_wifi_enabled(handle, out ret));
                return ret;
            }

            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_set_wifi_enabled(handle, value));
            }

        }

        ///<summary>
        /// Gets and sets whether the Bluetooth Sensor is enabled
        ///</summary>
        public Boolean BluetoothEnabled
        {
            get
            {
                Boolean ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_get_bluetooth_enabled(handle, out ret));
                return ret;
            }

            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_set_bluetooth_enabled(handle, value));
            }

        }

        ///<summary>
        /// Gets or set a list of known beacon uuids string.
        ///</summary>
        public String[] KnownBeaconProximityUuids
        {
            get
            {
                IntPtr ptr;
                int nLength;
                // The native call returns a pointer to the strings plus their count, and
                // IntPtrToStringArray turns those two into a managed array.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_get_known_beacon_proximity_uuids(handle, out ptr, out nLength));
                return NativeLibraryHelpers.IntPtrToStringArray(ptr, nLength);
            }

            set
            {
                // The array and its length are passed together; a null array throws
                // NullReferenceException at value.Length before any native call.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_sensor_capabilities_set_known_beacon_proximity_uuids(handle, value, value.Length));
            }

        }

    }
}

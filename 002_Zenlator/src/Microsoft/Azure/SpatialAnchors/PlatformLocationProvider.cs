using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    ///A PlatformLocationProvider
    ///</summary>
    public class PlatformLocationProvider
    {
        internal IntPtr handle;

        /// <summary>
        /// transfer true adopts the caller's reference. false takes a new one, matching the single
        /// release in the finalizer.
        /// </summary>
        internal PlatformLocationProvider(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_platform_location_provider_addref(ahandle);
            }
        }

        ///<summary>
        ///Constructor for PlatformLocationProvider. The PlatformLocationProvider will be used by the SpatialAnchor system to query platforms for sensor status and get location estimates.
        ///
        ///</summary>
        public PlatformLocationProvider()
        {
            // The created handle is owned outright. A failing status is reported through
            // CheckStatus together with that handle.
            status NativeReturn = NativeLibrary.ssc_platform_location_provider_create(out handle);

            NativeLibraryHelpers.CheckStatus(handle, NativeReturn);
        }

        ~PlatformLocationProvider()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// Gets the sensor capabilities object for this PlatformLocationProvider.
        ///
        ///Sensors must be `Enabled` for their data to be used in a location estimate, but, they will not be queried for a location estimate unless they also have the appropriate `IsXSupported` property true.
        ///</summary>
        public SensorCapabilities Sensors
        {
            get
            {
                IntPtr ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_get_sensors(handle, out ret));
                // Zero maps to null. Otherwise a new SensorCapabilities wrapper owns the returned
                // reference, so each read gives a distinct wrapper.
                return ret == IntPtr.Zero ? null : new SensorCapabilities(ret, true);
            }

        }

        ///<summary>
        ///Gets the geolocation status for this PlatformLocationProvider.
        ///</summary>
        public GeoLocationStatusResult GeoLocationStatus
        {
            get
            {
                GeoLocationStatusResult ret;
                // The status enum is written straight through the out parameter and returned with
                // no mapping here.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_get_geo_location_status(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        ///Gets the wifi status for this PlatformLocationProvider.
        ///</summary>
        public WifiStatusResult WifiStatus
        {
            get
            {
                WifiStatusResult ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_get_wifi_status(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        ///Gets the bluetooth status for this PlatformLocationProvider.
        ///</summary>
        public BluetoothStatusResult BluetoothStatus
        {
            get
            {
                BluetoothStatusResult ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_get_bluetooth_status(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        ///Returns the current location of the platform from the SpatialAnchors system perspective.
        ///
        ///This uses all Sensors that are `Enabled` and for which the platform returns a `ValidSourceData` status.
        ///
        ///Sensors that are not "Supported" will not be queried for a location estimate, but still will affect the return value  of this function.
        ///If GeoLocationIsSupported is true but GeoLocationEnabled is false, then data from the GPS sensor will not be used to calculate the final estimated location.
        ///
        ///</summary>
        public GeoLocation GetLocationEstimate()
        {
            IntPtr ret;
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_get_location_estimate(handle, out ret));
            // Zero maps to null rather than to a default location, so callers must check the
            // result.
            return ret == IntPtr.Zero ? null : new GeoLocation(ret, true);
        }

        ///<summary>
        ///Starts any long-lived enumerations and readings for all sensors.
        ///
        ///</summary>
        public void Start()
        {
            // Start and Stop only forward to native code. This wrapper keeps no running flag, so
            // what a repeated Start or Stop does is left to the native side.
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_start(handle));
        }

        ///<summary>
        ///Stops any long-lived enumerations and readings for all sensors.
        ///
        ///</summary>
        public void Stop()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_platform_location_provider_stop(handle));
        }

    }
}

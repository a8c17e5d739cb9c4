/*
 * Wraps a reference-counted native near-device criteria object behind a handle, and exposes its
 * search distance and result cap as properties that read and write straight through to the native
 * library. Instances come either from the public constructor, which creates a new native object,
 * or from the internal one, which adopts an existing handle; the finalizer gives the reference
 * back.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores near device criteria.
    ///</summary>
    public class NearDeviceCriteria
    {
        internal IntPtr handle;

        internal NearDeviceCriteria(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            // When transfer is false the caller keeps its own reference, so an extra one is taken
            // here for this wrapper to release in the finalizer; true means the caller hands its
            // reference over.
            if (!transfer)
            {
                NativeLibrary.ssc_near_device_criteria_addref(ahandle);
            }
        }

        ///<summary>Create a new NearDeviceCriteria instance.
        ///
        ///</summary>
        public NearDeviceCriteria()
        {
            status NativeReturn = NativeLibrary.ssc_near_device_criteria_create(out handle);

            NativeLibraryHelpers.CheckStatus(handle, NativeReturn);
        }

        ~NearDeviceCriteria()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_device_criteria_release(handle));
            // Clearing the handle after release leaves nothing pointing at the freed reference.
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// The distance in meters to search for anchors around the device.
        ///</summary>
        public float DistanceInMeters
        {
            get
            {
                float ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_device_criteria_get_distance_in_meters(handle, out ret));
                return ret;
            }

            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_device_criteria_set_distance_in_meters(handle, value));
            }

        }

        ///<summary>
        /// The maximum number of anchors to return.
        ///</summary>
        public int MaxResultCount
        {
            get
            {
                int ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_device_criteria_get_max_result_count(handle, out ret));
                return ret;
            }

            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_device_criteria_set_max_result_count(handle, value));
            }

        }

    }
}

using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores near anchor criteria.
    ///</summary>
    public class NearAnchorCriteria
    {
        /// <summary>
        /// Native reference this wrapper owns; the finalizer releases it once and then zeroes it.
        /// </summary>
        internal IntPtr handle;

        /// <summary>
        /// When transfer is true, the caller hands over a reference already counted for this
        /// wrapper. Otherwise addref takes a new one, so the single release in the finalizer stays
        /// balanced either way.
        /// </summary>
        internal NearAnchorCriteria(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_near_anchor_criteria_addref(ahandle);
            }
        }

        ///<summary>Create a new NearAnchorCriteria instance.
        ///
        ///</summary>
        public NearAnchorCriteria()
        {
            // The handle from create is already owned, so no addref follows. CheckStatus runs
            // after the out parameter is filled.
            status NativeReturn = NativeLibrary.ssc_near_anchor_criteria_create(out handle);

            NativeLibraryHelpers.CheckStatus(handle, NativeReturn);
        }

        ~NearAnchorCriteria()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_anchor_criteria_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// The anchor to use as the reference point.The service will return nearby anchors that are within DistanceInMeters of this anchor.
        ///</summary>
        public CloudSpatialAnchor SourceAnchor
        {
            get
            {
                IntPtr ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_anchor_criteria_get_source_anchor(handle, out ret));
                // A zero pointer maps to null. Each read builds a new wrapper that owns the
                // returned reference, so two reads are not reference-equal.
                return ret == IntPtr.Zero ? null : new CloudSpatialAnchor(ret, true);
            }

            set
            {
                // Assigning null clears the source anchor by passing a zero pointer.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_anchor_criteria_set_source_anchor(handle, value != null ? value.handle : IntPtr.Zero));
            }

        }

        ///<summary>
        /// The distance in meters to search for anchors around the source anchor.
        ///</summary>
        public float DistanceInMeters
        {
            get
            {
                float ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_anchor_criteria_get_distance_in_meters(handle, out ret));
                return ret;
            }

            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_anchor_criteria_set_distance_in_meters(handle, value));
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
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_anchor_criteria_get_max_result_count(handle, out ret));
                return ret;
            }

            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_near_anchor_criteria_set_max_result_count(handle, value));
            }

        }

    }
}

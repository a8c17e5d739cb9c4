using System;

namespace Microsoft.Azure.SpatialAnchors
{
    /// <summary>
    /// Criteria for locating any number of spatial anchors.
    /// </summary>
    public class AnchorLocateCriteria
    {
        internal IntPtr handle;

        /// <summary>
        /// Wraps an existing native criteria handle. With transfer, the wrapper adopts that
        /// reference; otherwise it adds one, so the single release in the finalizer balances.
        /// </summary>
        internal AnchorLocateCriteria(IntPtr ahandle, bool transfer)
        {
            this.handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_anchor_locate_criteria_addref(ahandle);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnchorLocateCriteria"/> class.
        /// </summary>
        public AnchorLocateCriteria()
        {
            // The status is checked against the handle just written, so error details are read for
            // that handle.
            var result = NativeLibrary.ssc_anchor_locate_criteria_create(out this.handle);
            NativeLibraryHelpers.CheckStatus(this.handle, result);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AnchorLocateCriteria"/> class.
        /// </summary>
        ~AnchorLocateCriteria()
        {
            // Releases this wrapper's native reference, then clears the handle.
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_release(this.handle));

            this.handle = IntPtr.Zero;
        }

        /// <summary>
        /// Gets or sets whether the spatial anchors in this session may be cached.
        /// </summary>
        /// <value>
        /// <c>true</c> if cached anchors should be bypassed; otherwise <c>false</c>.
        /// </value>
        public bool BypassCache
        {
              get
              {
                  bool result = default(bool);
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_get_bypass_cache(this.handle, out result));
                  return result;
              }
              set
              {
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_set_bypass_cache(this.handle, value));
              }          
        }

        /// <summary>
        /// Gets or sets the requested categories.
        /// </summary>
        /// <value>
        /// The requested categories.
        /// </value>
        public AnchorDataCategory RequestedCategories
        {
              get
              {
                  AnchorDataCategory result = default(AnchorDataCategory);
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_get_requested_categories(this.handle, out result));
                  return result;
              }
              set
              {
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_set_requested_categories(this.handle, value));
              }          
        }

        /// <summary>
        /// Gets or sets the anchor location strategy.
        /// </summary>
        /// <value>
        /// The anchor location strategy.
        /// </value>
        public LocateStrategy Strategy
        {
              get
              {
                  LocateStrategy result = default(LocateStrategy);
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_get_strategy(this.handle, out result));
                  return result;
              }
              set
              {
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_set_strategy(this.handle, value));
              }          
        }

        /// <summary>
        /// Gets or sets the identifiers for the anchors to find.
        /// </summary>
        /// <value>
        /// The identifiers for the anchors to find.
        /// </value>
        public String[] Identifiers
        {
              // Each read returns a new array copied from a fresh native buffer. Editing that
              // array does not change the criteria; assign the property again instead.
              get
              {
                  IntPtr outDataPtr;
                  int outDataLength;
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_get_identifiers(this.handle, out outDataPtr, out outDataLength));
                  return NativeLibraryHelpers.IntPtrToStringArray(outDataPtr, outDataLength);
              }
              set
              {
                  // The array is passed whole along with its length. A null value throws here
                  // because its Length is read.
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_set_identifiers(this.handle, value, value.Length));
              }          
        }

        /// <summary>
        /// Gets or sets locating anchors near a reference anchor.
        /// </summary>
        /// <value>
        /// Locating anchors near a reference anchor.
        /// </value>
        public NearAnchorCriteria NearAnchor
        {
              get
              {
                  IntPtr result = default(IntPtr);
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_get_near_anchor(this.handle, out result));
                  // A zero handle is reported as null. Otherwise the new wrapper adopts the
                  // reference the getter returned and releases it when finalized.
                  return result != IntPtr.Zero ? new NearAnchorCriteria(result, true) : null;
              }
              set
              {
                  // null is sent as a zero handle, matching how the getter reports an unset value.
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_set_near_anchor(this.handle, value != null ? value.handle : IntPtr.Zero));
              }          
        }

        /// <summary>
        /// Gets or sets locating anchors near the device.
        /// </summary>
        /// <value>
        /// Locating anchors near the device.
        /// </value>
        public NearDeviceCriteria NearDevice
        {
              get
              {
                  IntPtr result = default(IntPtr);
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_get_near_device(this.handle, out result));
                  // Same as NearAnchor: a zero handle maps to null, otherwise the wrapper adopts
                  // the returned reference.
                  return result != IntPtr.Zero ? new NearDeviceCriteria(result, true) : null;
              }
              set
              {
                  // null is sent as a zero handle, matching how the getter reports an unset value.
                  NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_anchor_locate_criteria_set_near_device(this.handle, value != null ? value.handle : IntPtr.Zero));
              }          
        }
    }
}

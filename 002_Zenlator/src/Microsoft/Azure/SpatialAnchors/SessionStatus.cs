using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores session status.
    ///</summary>
    public class SessionStatus
    {
        /// <summary>
        /// Every property below is a fresh native read through this handle.
        /// </summary>
        internal IntPtr handle;

        /// <summary>
        /// transfer true adopts the caller's reference. false adds one, balancing the finalizer's
        /// single release.
        /// </summary>
        internal SessionStatus(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_session_status_addref(ahandle);
            }
        }

        ~SessionStatus()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_status_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// Indicated progress towards the Ready For Creation Threshold, between 0.0 and 1.0 inclusive. <c>1.0</c> is the maximum value.
        ///</summary>
        public float ReadyForCreateProgress
        {
            get{
                float ret;
                // The value is returned as the native side reports it. This wrapper does not clamp
                // it to the 0.0 to 1.0 range.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_status_get_ready_for_create_progress(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        /// Gets the current progress towards the Recommended For Creation Star threshold, a value between 0.0 and 1.0 inclusive. <c>1.0</c> is the maximum value.
        ///</summary>
        public float RecommendedForCreateProgress
        {
            get{
                float ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_status_get_recommended_for_create_progress(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        /// Summarizes the platform location data that the Azure Spatial Anchors service has available to it whenever this event is raised.
        ///</summary>
        public int SessionCreateHash
        {
            get{
                int ret;
                // The hashes are plain ints returned as read; nothing here interprets them.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_status_get_session_create_hash(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        /// Summarizes the search for an anchor that occurred
        ///</summary>
        public int SessionLocateHash
        {
            get{
                int ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_status_get_session_locate_hash(handle, out ret));
                return ret;
            }

        }

        ///<summary>
        /// Recommends action based on criteria that the Azure Spatial Anchors service has evaluated.
        ///</summary>
        public SessionUserFeedback UserFeedback
        {
            get{
                SessionUserFeedback ret;
                // The feedback enum is returned unchanged; this wrapper does no mapping.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_status_get_user_feedback(handle, out ret));
                return ret;
            }

        }

    }
}

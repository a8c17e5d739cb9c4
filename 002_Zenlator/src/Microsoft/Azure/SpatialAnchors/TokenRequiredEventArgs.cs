using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores event args for the AuthenticationTokenRequested event from <see cref="CloudSpatialAnchorSession"/>
    ///</summary>
    public class TokenRequiredEventArgs : EventArgs
    {
        internal IntPtr handle;

        /// <summary>
        /// transfer true adopts the caller's reference. false adds one, balancing the single
        /// release in the finalizer.
        /// </summary>
        internal TokenRequiredEventArgs(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_token_required_event_args_addref(ahandle);
            }
        }

        ~TokenRequiredEventArgs()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_token_required_event_args_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// A value representing the Azure AD access token.
        ///</summary>
        public String AccessToken
        {
            get {
                String ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_token_required_event_args_get_access_token(handle, out ret));
                return ret;
            }

            set {
                // Setters write straight to the native event args, and nothing is stored in this
                // wrapper.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_token_required_event_args_set_access_token(handle, value));
            }

        }

        ///<summary>
        /// A value representing the Azure Spatial Anchors authentication token.
        ///</summary>
        public String AuthenticationToken
        {
            get {
                String ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_token_required_event_args_get_authentication_token(handle, out ret));
                return ret;
            }

            set {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_token_required_event_args_set_authentication_token(handle, value));
            }

        }

        ///<summary>
        /// Gets a deferral, beginning this operation. IMPORTANT: You must complete the deferral for the session to continue processing.
        ///</summary>
        public CloudSpatialAnchorSessionDeferral GetDeferral()
        {
            IntPtr ret;
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_token_required_event_args_get_deferral(handle, out ret));
            // Each call asks native code for a deferral and wraps it, owning the returned
            // reference. Zero maps to null, so check the result before completing it.
            return ret == IntPtr.Zero ? null : new CloudSpatialAnchorSessionDeferral(ret, true);
        }

    }
}

using System;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.SpatialAnchors
{
    ///<summary>
    /// Stores session configuration.
    ///</summary>
    public class SessionConfiguration
    {
        /// <summary>
        /// Native configuration handle. Property writes go straight to it, and no managed copy of
        /// the values is kept.
        /// </summary>
        internal IntPtr handle;

        /// <summary>
        /// transfer true adopts a reference already counted for this wrapper. false adds one so the
        /// single release in the finalizer is balanced.
        /// </summary>
        internal SessionConfiguration(IntPtr ahandle, Boolean transfer)
        {
            handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_session_configuration_addref(ahandle);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread. The release result is checked with CheckStatus like every
        /// other call.
        /// </summary>
        ~SessionConfiguration()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_release(handle));
            handle = IntPtr.Zero;
        }

        ///<summary>
        /// A value representing the account's domain used for authentication when using Azure Active Directory. examples include "mixedreality.azure.com"
        ///</summary>
        public String AccountDomain
        {
            get {
                String ret;
                // Every getter reads the current native value, so a value set through another
                // wrapper of the same native handle shows here.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_get_account_domain(handle, out ret));
                return ret;
            }

            set {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_set_account_domain(handle, value));
            }

        }

        ///<summary>
        /// A value representing the Azure Spatial Anchors service account ID.
        ///</summary>
        public String AccountId
        {
            get {
                String ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_get_account_id(handle, out ret));
                return ret;
            }

            set {
                // Strings are passed to native code unchanged; this layer does no trimming or
                // validation.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_set_account_id(handle, value));
            }

        }

        ///<summary>
        /// A value representing the authentication token used to authenticate this session with the Azure Spatial Anchors service. The authentication token can be retrieved from the  <see cref="CloudSpatialAnchorSession.AuthenticationToken"/> property from an existing session. This allows clients to share a single authentication token source with multiple session instances. The <see cref="AuthenticationToken"/> property and the <see cref="AccessToken"/> or pair of <see cref="AccountKey"/> and <see cref="AccountId"/> properties are mutually exculsive.
        ///</summary>
        public String AuthenticationToken
        {
            get {
                String ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_get_authentication_token(handle, out ret));
                return ret;
            }

            set {
                // This setter only forwards the value. Nothing in this wrapper clears the other
                // credential properties, so keeping them exclusive is left to the caller.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_set_authentication_token(handle, value));
            }

        }

        ///<summary>
        /// A value representing the Azure Spatial Anchors service account Key.
        ///</summary>
        public String AccountKey
        {
            get {
                String ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_get_account_key(handle, out ret));
                return ret;
            }

            set {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_set_account_key(handle, value));
            }

        }

        ///<summary>
        /// A value representing the access token used by the when using Azure Active Directory. The property and pair of <see cref="AccountKey"/> and <see cref="AccountId"/> properties are mutually exculsive.
        ///</summary>
        public String AccessToken
        {
            get {
                String ret;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_get_access_token(handle, out ret));
                return ret;
            }

            set {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_session_configuration_set_access_token(handle, value));
            }

        }

    }
}

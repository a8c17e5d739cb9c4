using UnityEngine;

namespace Microsoft.Azure.SpatialAnchors.Unity
{
    /// <summary>
    /// How the session should authenticate to the cloud service.
    /// </summary> 
    public enum AuthenticationMode
    {
        /// <summary>
        /// A remote key is used to Authenticate the session.
        /// The key will be passed along with each cloud request.
        /// </summary>
        ApiKey = 0,

        /// <summary>
        /// An AAD access token is used to Authenticate the session.
        /// </summary>
        AAD = 1
    }
}

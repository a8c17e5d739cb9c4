/*
 * A Unity asset holding the authentication mode and the credentials for account-key or Azure
 * Active Directory sign-in, edited in the Inspector and read elsewhere through read-only
 * properties.
 */
using System.IO;
using UnityEngine;

namespace Microsoft.Azure.SpatialAnchors.Unity
{
    /// <summary>
    /// CreateAssetMenu adds this asset under Azure Spatial Anchors/Configuration in the Create
    /// menu, with SpatialAnchorConfig as the default file name.
    /// </summary>
    [CreateAssetMenu(fileName = "SpatialAnchorConfig", menuName = "Azure Spatial Anchors/Configuration")]
    public class SpatialAnchorConfig : ScriptableObject
    {
        [Header("Authentication")]
        [SerializeField]
        [Tooltip("The method to use for authentication.")]
        protected AuthenticationMode authenticationMode;

        /// <summary>
        /// The getters give other code read-only access, while subclasses and Unity serialization
        /// set the protected fields.
        /// </summary>
        public AuthenticationMode AuthenticationMode => authenticationMode;

        [Header("Credentials")]
        [SerializeField]
        [Tooltip("The Account ID provided by the Spatial Anchors service portal.")]
        protected string spatialAnchorsAccountId = "";

        public string SpatialAnchorsAccountId => spatialAnchorsAccountId;

        [SerializeField]
        [Tooltip("The Account Key provided by the Spatial Anchors service portal.")]
        protected string spatialAnchorsAccountKey = "";

        public string SpatialAnchorsAccountKey => spatialAnchorsAccountKey;

        [Header("Credentials")]
        [SerializeField]
        [Tooltip("The Client ID to use when authenticating using Azure Active Directory.")]
        protected string clientId = "";

        public string ClientId => clientId;

        [SerializeField]
        [Tooltip("The Tenant ID to use when authenticating using Azure Active Directory.")]
        protected string tenantId = "";

        public string TenantId => tenantId;
    }
}

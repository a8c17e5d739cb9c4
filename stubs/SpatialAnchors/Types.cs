// Stands in for the spatial anchors SDK's value types: error codes, enums, the cookie interface and the event delegates.
namespace Microsoft.Azure.SpatialAnchors
{
    /// <summary>The service failure a CloudSpatialException carries.</summary>
    public enum CloudSpatialErrorCode
    {
        MetadataTooLarge,
        ApplicationNotAuthenticated,
        ApplicationNotAuthorized,
        ConcurrencyViolation,
        NotEnoughSpatialData,
        NoSpatialLocationHint,
        CannotConnectToServer,
        ServerError,
        AlreadyAssociatedWithADifferentStore,
        AlreadyExists,
        NoLocateCriteriaSpecified,
        NoAccessTokenSpecified,
        UnableToObtainAccessToken,
        TooManyRequests,
        LocateCriteriaMissingRequiredValues,
        LocateCriteriaInConflict,
        LocateCriteriaInvalid,
        LocateCriteriaNotSupported,
        Unknown,
        HttpTimeout
    }

    public enum SessionLogLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
        Debug = 4
    }

    /// <summary>What a locate asks for; Spatial is the data to place the anchor.</summary>
    public enum AnchorDataCategory
    {
        None = 0,
        Spatial = 1
    }

    public enum LocateStrategy
    {
        AnyStrategy = 0
    }

    /// <summary>NotLocated is the default, so an unset status never reads as Located.</summary>
    public enum LocateAnchorStatus
    {
        NotLocated = 0,
        Located = 1
    }

    /// <summary>Only Available means geolocation data can be used; other values name the reason.</summary>
    public enum GeoLocationStatusResult
    {
        Available = 0,
        DisabledCapability = 1,
        MissingSensorFingerprintProvider = 2
    }

    /// <summary>Only Available means bluetooth data can be used; other values name the reason.</summary>
    public enum BluetoothStatusResult
    {
        Available = 0,
        DisabledCapability = 1,
        MissingSensorFingerprintProvider = 2
    }

    /// <summary>An object CookieTracker can find again by its number.</summary>
    public interface ICookie
    {
        ulong Cookie { get; set; }
    }

    public delegate void AnchorLocatedDelegate(object sender, AnchorLocatedEventArgs args);

    public delegate void LocateAnchorsCompletedDelegate(object sender, LocateAnchorsCompletedEventArgs args);
}

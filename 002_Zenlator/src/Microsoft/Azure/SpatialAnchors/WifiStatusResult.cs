/*
 * Lists Wi-Fi status outcomes, numbered 0 to 3 with Available as 0.
 */
namespace Microsoft.Azure.SpatialAnchors
{
    public enum WifiStatusResult
    {
        Available = 0,
        DisabledCapability = 1,
        MissingSensorFingerprintProvider = 2,
        NoAccessPointsFound = 3
    }
}

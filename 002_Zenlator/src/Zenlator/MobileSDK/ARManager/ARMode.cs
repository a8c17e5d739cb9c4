/*
 * Names AR modes as bit flags; both preset combinations include the ARFoundation bit, so testing
 * either alone matches ARFoundation.
 */
using System;
namespace Zenlator.MobileSDK.ARManager
{
    [FlagsAttribute]
    public enum ARMode
    {
        None = 0x00,
        ARFoundation = 0x01,
        GyroscopeSurfaceDetection = 0x02,
        ImageMarkerTracking = 0x04,
        AnySurfaceDetection = ARFoundation | GyroscopeSurfaceDetection, // = 1 | 2 = 3
        AnyMarkerTracking = ARFoundation | ImageMarkerTracking // = 4 | 1 = 5
    };
}

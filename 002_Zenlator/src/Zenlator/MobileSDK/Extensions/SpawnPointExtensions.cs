/*
 * Sets a spawn point's local scale from the pixel size of an image marker or QR scene, but only in
 * image marker tracking mode. Both methods use the same math: the image's aspect ratio against
 * 640x480 picks the width or height branch, and the scale is then divided by 640.
 */
using QuanoNix.Model;
using ARManager = Zenlator.MobileSDK.ARManager;
using UnityEngine;

namespace Zenlator.MobileSDK.Extensions
{
    public static class SpawnPointExtensions
    {
        public static void FixTrackingForMarker(this SpawnPoint spawnPoint, Marker marker, ARManager.ARMode mode)
        {
            // A null marker or any other mode returns early and leaves the existing scale
            // untouched.
            if (marker == null || mode != ARManager.ARMode.ImageMarkerTracking) return;

            var scale = Vector3.one;
            const float aspectRatio4x3 = 640f / 480f;
            var ratio = (float)marker.Width / marker.Height;
            // Example: a 1280x480 marker has ratio 2.67, above 1.33, so the scale is 640 / 12.8 =
            // 50, then 50 / 640 = 0.078125 on every axis, which is 100 / Width.
            if (ratio > aspectRatio4x3) {
                scale *= 640f / ((float)marker.Width / 100);
            } else {
                // This branch works out to 75 / Height; for example, 480x480 gives 100, then
                // 0.15625.
                scale *= 480f / ((float)marker.Height / 100);
            }

            scale /= 640f;

            spawnPoint.transform.localScale = scale;
        }
        
        public static void FixTrackingForQR(this SpawnPoint spawnPoint, QRScene qr, ARManager.ARMode mode)
        {
            if (mode != ARManager.ARMode.ImageMarkerTracking) return;

            var scale = Vector3.one;
            const float aspectRatio4x3 = 640f / 480f;
            var ratio = (float)qr.Width / qr.Height;
            if (ratio > aspectRatio4x3) {
                scale *= 640f / ((float)qr.Width / 100);
            } else {
                scale *= 480f / ((float)qr.Height / 100);
            }
            
            scale /= 640f;

            spawnPoint.transform.localScale = scale;
        }
    }
}

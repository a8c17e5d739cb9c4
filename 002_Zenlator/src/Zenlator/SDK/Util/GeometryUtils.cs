/*
 * Screen geometry helpers: fitting one size inside another with its aspect ratio kept, and mapping
 * the screen orientation to a rotation angle.
 */
using UnityEngine;

namespace Zenlator.SDK.Util {
    public class GeometryUtils {
        public static Vector2Int Fit(Vector2Int src, Vector2Int target) {
            float srcAspect = (float) src.x / src.y;
            float targetAspect = (float) target.x / target.y;


            // Wider sources fill the target width and others fill its height. For example,
            // 1920x1080 fitted into 640x480 gives 640x360, with the scaled side truncated to an
            // int.
            if (srcAspect > targetAspect) {
                return new Vector2Int(target.x, (int) (src.y * ((float) target.x / src.x)));
            }
            else {
                return new Vector2Int((int) (src.x * ((float) target.y / src.y)), target.y);
            }
        }

        public static float GetRotationAngle() {
            switch (Screen.orientation) {
                case ScreenOrientation.Portrait:
                    return 90.0f;
                case ScreenOrientation.PortraitUpsideDown:
                    return 270.0f;
                case ScreenOrientation.LandscapeLeft:
                    return 180.0f;
                case ScreenOrientation.LandscapeRight:
                    return 0;
                // Any other orientation falls back to the portrait angle.
                default:
                    return 90.0f;
            }
        }
    }
}

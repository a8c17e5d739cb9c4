/*
 * Provides small 2D vector helpers: rotation by degrees with the standard 2D rotation matrix,
 * truncating conversion to integers, and component-wise integer division.
 */
using UnityEngine;

namespace Zenlator.MobileSDK.Extensions
{
    public static class Vector2Extensions
    {
        public static Vector2Int Rotate(this Vector2Int v, float degrees) {
            var radians = degrees * Mathf.Deg2Rad;
            var sin = Mathf.Sin(radians);
            var cos = Mathf.Cos(radians);
            var tx = v.x;
            var ty = v.y;
  
            // The (int) casts truncate toward zero, so a component such as 0.9999 from float
            // rounding becomes 0, not 1.
            return new Vector2Int((int)((cos * tx) - (sin * ty)), (int)((sin * tx) + (cos * ty)));
        }
        
        public static Vector2 Rotate(this Vector2 v, float degrees) {
            var radians = degrees * Mathf.Deg2Rad;
            var sin = Mathf.Sin(radians);
            var cos = Mathf.Cos(radians);
            var tx = v.x;
            var ty = v.y;
  
            return new Vector2((cos * tx) - (sin * ty), (sin * tx) + (cos * ty));
        }

        public static Vector2Int ToVector2Int(this Vector2 v)
        {
            // Truncates toward zero, so (1.7, -1.7) becomes (1, -1).
            return new Vector2Int((int)v.x, (int)v.y);
        }
        
        public static Vector2Int Divide(this Vector2Int v, int divisor)
        {
            // This is integer division, so results truncate, and a divisor of zero throws
            // DivideByZeroException.
            return new Vector2Int(v.x / divisor, v.y / divisor);
        }
    }
}

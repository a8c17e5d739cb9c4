/*
 * Singleton whose physical properties query returns -1 for any width and height.
 */
using QuanoNix.Util;

namespace Zenlator.MobileSDK.iOS
{
    public class SwiftAPI : SingletonBase<SwiftAPI>
    {
        public float GetPhysicalProperties(int width, int height)
        {
            return -1f;
        }
    }
}

/*
 * Quarter-turn rotation options numbered sequentially, so Rotate90 is 0 and None is 3.
 */
namespace Zenlator.MobileSDK
{
    public enum RotateFlags
    {
        Rotate90,
        Rotate180,
        Rotate270,
        None
    }
}

/*
 * Creates a spawn point from a detected plane's position and rotation through the shared spawn
 * point manager.
 */
using Zenlator.MobileSDK;

namespace Zenlator.MobileSDK.Extensions
{
    public static class PlaneInfoExtensions
    {
        public static SpawnPoint CreateSpawnPoint(this PlaneInfo planeInfo)
        {
            return ZenlatorSpawnPointManager.Instance.CreateSpawnPoint(planeInfo.Position, planeInfo.Rotation);
        }
    }
}

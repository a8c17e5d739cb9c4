/*
 * Describes a crosshair that can be shown or hidden and creates SpawnPoint instances.
 */
using UnityEngine;

namespace Zenlator.MobileSDK
{
    public interface ICrosshair
    {
        bool Visible { get; set; }
        Transform Transform { get; }

        SpawnPoint CreateSpawnPoint();
    }
}

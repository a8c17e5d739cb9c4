using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// Scene component that makes spawn points: each is a new root object holding a SpawnPoint.
    /// </summary>
    public class ZenlatorSpawnPointManager : SingletonBehaviour<ZenlatorSpawnPointManager>
    {
        /// <summary>
        /// A spawn point at the world origin.
        /// </summary>
        public SpawnPoint CreateSpawnPoint()
        {
            return CreateSpawnPoint(Vector3.zero, Quaternion.identity, Vector3.one);
        }

        public SpawnPoint CreateSpawnPoint(Pose pose)
        {
            return CreateSpawnPoint(pose.position, pose.rotation, Vector3.one);
        }

        public SpawnPoint CreateSpawnPoint(Vector3 position, Quaternion rotation)
        {
            return CreateSpawnPoint(position, rotation, Vector3.one);
        }

        public SpawnPoint CreateSpawnPoint(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var spawnPoint = new GameObject("SpawnPoint").AddComponent<SpawnPoint>();
            spawnPoint.transform.SetPositionAndRotation(position, rotation);
            spawnPoint.transform.localScale = scale;
            return spawnPoint;
        }
    }
}

/*
 * Creates spawn points from poses through the shared spawn point manager, and applies a pose to a
 * GameObject either instantly or animated over a duration.
 */
using Zenlator.MobileSDK;
using Zenlator.MobileSDK.Tools;
using UnityEngine;

namespace Zenlator.MobileSDK.Extensions
{
    public static class PoseExtensions
    {
        public static SpawnPoint CreateSpawnPoint(this Pose pose)
        {
            return ZenlatorSpawnPointManager.Instance.CreateSpawnPoint(pose);
        }

        public static void ApplyToGameObject(this Pose pose, GameObject obj, float duration = 0)
        {
            var transform = obj.transform;
            // Zero or negative durations snap the transform at once; otherwise the object's
            // existing SmoothPoseAnimator is reused, or one is added on first use.
            if (duration < Mathf.Epsilon) {
                transform.SetPositionAndRotation(pose.position, pose.rotation);
            } else {
                var animator = obj.GetComponent<SmoothPoseAnimator>();
                if (!animator) animator = obj.AddComponent<SmoothPoseAnimator>();
                animator.AnimateTo(pose, duration);
            }
        }
    }
}

/*
 * Moves this object's world pose toward a target over a set duration, with only one coroutine
 * running at a time.
 */
using System.Collections;
using UnityEngine;

namespace Zenlator.MobileSDK.Tools
{
    /// <summary>
    /// Used to smooth the transition between two poses. It lerps the local world pose according to the provided duration.
    /// </summary>
    public class SmoothPoseAnimator : MonoBehaviour
    {
        private Coroutine _animateCoroutine;

        public void AnimateTo(Pose pose, float duration)
        {
            // Stopping the previous animation keeps two coroutines from writing to the transform
            // at once.
            if (_animateCoroutine != null) StopCoroutine(_animateCoroutine);
            _animateCoroutine = StartCoroutine(AnimatePoseCoroutine(pose, duration));
        }

        private IEnumerator AnimatePoseCoroutine(Pose pose, float duration)
        {
            var currentTime = 0.0f;
            var t = gameObject.transform;

            while (currentTime < duration)
            {
                currentTime += Time.deltaTime;
                // Each frame interpolates from the current pose, not the start pose, so the motion
                // slows as it nears the target.
                var position = Vector3.Lerp(t.position, pose.position, currentTime / duration);
                var rotation = Quaternion.Slerp(t.rotation, pose.rotation, currentTime / duration);
                transform.SetPositionAndRotation(position, rotation);

                yield return null;
            }

            // Snaps exactly to the target; a duration of zero or less skips the loop and jumps
            // straight here.
            t.SetPositionAndRotation(pose.position, pose.rotation);
        }

        private void OnDestroy()
        {
            if (_animateCoroutine != null) StopCoroutine(_animateCoroutine);
        }
    }
}

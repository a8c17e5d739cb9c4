/*
 * Loops a spawn-marker animation on two planes. Each plane grows from 0.001 to 0.025 scale over 3
 * s, while its color stays opaque for 2 s and then fades out over the last 1 s. Each coroutine
 * restarts itself through its end callback, so the scale and fade cycles both last 3 s and stay in
 * step. The second plane starts 1.5 s later and is hidden until then.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Zenlator.MobileSDK.Tools
{
    public class SpawnPointAnimator : MonoBehaviour
    {
        private const float AnimationSeconds = 3f;
        private const float FadeStartSeconds = 2f;
        private const float DelayBetweenPlanes = 1.5f;
        
        private readonly Vector3 MinScale = new Vector3(0.001f, 0.001f, 0.001f);
        private readonly Vector3 MaxScale = new Vector3(0.025f, 0.025f, 0.025f);
        private readonly Color OpaqueColor = new Color(1f, 1f, 1f, 1f);
        private readonly Color TransparentColor = new Color(1f, 1f, 1f, 0f);

        [SerializeField] private GameObject _plane1;
        [SerializeField] private GameObject _plane2;
        
        private void Start()
        {
            // The delegate is declared as null first so that the lambda can refer to itself and
            // restart the animation when it ends.
            Action<GameObject> scalePlane = null;
            scalePlane = plane => StartCoroutine(RunScale(plane, MinScale, MaxScale, AnimationSeconds, 
                () => scalePlane(plane)));
            
            Action<GameObject> fadePlane = null;
            fadePlane = plane => StartCoroutine(RunFade(plane, OpaqueColor, TransparentColor, FadeStartSeconds, 
                AnimationSeconds - FadeStartSeconds, () => fadePlane(plane)));

            // The second plane is hidden until its delayed scale starts, and RunScale reactivates
            // it.
            _plane2.SetActive(false);
            scalePlane(_plane1);
            fadePlane(_plane1);
            
            StartCoroutine(Delay(DelayBetweenPlanes, () =>
            {
                _plane2.SetActive(true);
                scalePlane(_plane2);
            }));
            
            // This delay runs at the same time as the one above, so the second plane's scale and
            // fade also start together at 1.5 s.
            StartCoroutine(Delay(DelayBetweenPlanes, () =>
            {
                fadePlane(_plane2);
            }));
        }

        private void OnDestroy()
        {
            // Reading Renderer.material creates a per-renderer material instance, which Unity does
            // not free with the object, so these instances are destroyed here.
            Destroy(_plane1.GetComponent<MeshRenderer>().material);
            Destroy(_plane2.GetComponent<MeshRenderer>().material);
        }

        private IEnumerator RunScale(GameObject obj, Vector3 startScale, Vector3 endScale, float time, Action onEnd)
        {
            obj.transform.localScale = startScale;
            obj.SetActive(true);

            var currentTime = 0f;

            while (currentTime < time)
            {
                currentTime += Time.deltaTime;
                // The last frame can overshoot the time, so the scale is snapped to endScale after
                // the loop.
                obj.transform.localScale = startScale + (endScale - startScale) * (currentTime / time);
                yield return null;
            }

            obj.transform.localScale = endScale;
            onEnd();
        }

        private IEnumerator RunFade(GameObject obj, Color initColor, Color endColor, float initialDelay, float time,
                                    Action onEnd)
        {
            var meshRenderer = obj.GetComponent<MeshRenderer>();
            // The color is reset to the start value before the delay, so each cycle begins fully
            // opaque.
            meshRenderer.material.color = initColor;

            yield return new WaitForSeconds(initialDelay);

            var currentTime = 0f;

            while (currentTime < time)
            {
                currentTime += Time.deltaTime;

                var t = currentTime / time;

                // Each channel is interpolated by hand with the same fraction t, including alpha,
                // which carries the fade.
                meshRenderer.material.color = new Color(
                    initColor.r + (endColor.r - initColor.r) * t,
                    initColor.g + (endColor.g - initColor.g) * t,
                    initColor.b + (endColor.b - initColor.b) * t,
                    initColor.a + (endColor.a - initColor.a) * t);

                yield return null;
            }

            meshRenderer.material.color = endColor;
            onEnd();
        }

        private IEnumerator Delay(float delay, Action onEnd)
        {
            yield return new WaitForSeconds(delay);
            onEnd();
        }
    }
}

/*
 * Shows a translucent full-width bar that sweeps up and down its parent rectangle while Scanning
 * is true. Start creates the bar as a child anchored to the parent's bottom edge, and the Scanning
 * setter starts or stops the sweep coroutine. The coroutine eases upward over the upward time with
 * SmoothStep and returns linearly over the downward time. It repeats until it is stopped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlator.MobileSDK.UI
{
    public class VerticalScanningUI : MonoBehaviour
    {
        [SerializeField] private float _upwardsScanningTime = 3.0f;
        [SerializeField] private float _downwardsScanningTime = 1.5f;
        [SerializeField] private float _scanningBarThickness = 220.0f;
        /// <summary>
        /// The default alpha of 94 out of 255 makes the bar partly see-through.
        /// </summary>
        [SerializeField] private Color _scanningBarColor = new Color32(255, 255, 255, 94); 

        private GameObject _bar;
        private RectTransform _barTransform;
        private Coroutine _scanningCoroutine;

        void Start()
        {
            // Create scanning bar
            GameObject scanningBar = new GameObject("ScanningBar");
            scanningBar.AddComponent<Image>().color = _scanningBarColor;
            scanningBar.transform.SetParent(gameObject.transform);
            _bar = scanningBar;

            RectTransform rectTransform = scanningBar.GetComponent<RectTransform>();
            // The anchors span the full width along the bottom edge and the pivot sits at the
            // bottom, so anchoredPosition.y is the bar's distance from the parent's bottom.
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(1, 0);
            rectTransform.pivot = new Vector2(0.5f, 0);
            // Zero width with stretched anchors makes the bar exactly as wide as the parent, with
            // a height of the set thickness.
            rectTransform.sizeDelta = new Vector2(0, _scanningBarThickness);
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.localScale = Vector3.one;
            _barTransform = rectTransform;

            // The bar stays hidden until Scanning is set to true.
            _bar.SetActive(false);
            _scanningCoroutine = null;
        }

        public bool Scanning
        {
            // Scanning counts as on exactly while a sweep coroutine handle is held.
            get => _scanningCoroutine != null;
            set
            {
                // The setter acts only when the value changes, so setting true twice does not
                // start a second coroutine.
                if ((_scanningCoroutine != null) != value)
                {
                    _bar.SetActive(value);
                    if (value)
                    {
                        _scanningCoroutine = StartCoroutine(ScanningCoroutine());
                    }
                    else
                    {
                        StopCoroutine(_scanningCoroutine);
                        // The handle is cleared so that the getter reports false and a later true
                        // starts a fresh sweep.
                        _scanningCoroutine = null;
                    }
                }
            }
        }

        private IEnumerator ScanningCoroutine()
        {
            var parentRectTransform = _bar.transform.parent.GetComponent<RectTransform>();
            while (true)
            {
                // Each cycle starts from the bottom edge.
                _barTransform.anchoredPosition = new Vector2(_barTransform.anchoredPosition.x, 0);
                var currentTime = 0.0f;

                while (currentTime < _upwardsScanningTime)
                {
                    currentTime += Time.deltaTime;
                    var t = currentTime / _upwardsScanningTime;
                    // SmoothStep eases the upward sweep in and out; the downward sweep below stays
                    // linear.
                    var adjustedT = Mathf.SmoothStep(0, 1, t);
                    // The travel distance is parent height minus bar height, recomputed every
                    // frame so a resized parent is followed; for example, 1000 - 220 = 780 units.
                    var totalDistance = parentRectTransform.rect.height - _barTransform.rect.height;
                    _barTransform.anchoredPosition = new Vector2(_barTransform.anchoredPosition.x, totalDistance * adjustedT);
                    yield return null;
                }

                var totalDistanceEnd = parentRectTransform.rect.height - _barTransform.rect.height;
                // Snaps to the top, since the last frame can overshoot the time.
                _barTransform.anchoredPosition = new Vector2(_barTransform.anchoredPosition.x, totalDistanceEnd);
                currentTime = 0.0f;

                while (currentTime < _downwardsScanningTime)
                {
                    currentTime += Time.deltaTime;
                    var t = currentTime / _downwardsScanningTime;
                    var totalDistance = parentRectTransform.rect.height - _barTransform.rect.height;
                    _barTransform.anchoredPosition = new Vector2(_barTransform.anchoredPosition.x, totalDistance - totalDistance * t);
                    yield return null;
                }

                // Snaps back to the bottom before the loop starts the next upward sweep.
                _barTransform.anchoredPosition = new Vector2(_barTransform.anchoredPosition.x, 0);
            }
        }
    }
}

using UnityEngine;

namespace SceneTrackingPlayer.UI.Components
{
    /// <summary>
    /// Sweeps its bar from the bottom of this rect to the top and back while enabled; the bar is
    /// hidden while disabled.
    /// </summary>
    public class ScannerBar : MonoBehaviour
    {
        [SerializeField] private RectTransform _bar;
        [SerializeField] private float _sweepTime = 1.5f;

        private float _time;

        private void OnEnable()
        {
            _time = 0f;
            _bar.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            _bar.gameObject.SetActive(false);
        }

        private void Update()
        {
            _time += Time.deltaTime;
            var phase = _time / _sweepTime % 2f;
            var height = GetComponent<RectTransform>().rect.height;
            _bar.anchoredPosition = new Vector2(0f, height * (phase <= 1f ? phase : 2f - phase));
        }
    }
}

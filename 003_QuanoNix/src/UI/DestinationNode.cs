using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuanoNix.UI
{
    /// <summary>
    /// Flag-shaped node to be located in route endpoints.
    /// </summary>
    public class DestinationNode : RouteElement
    {
        /// <summary>
        /// Size of transition animations, in seconds.
        /// </summary>
        private const float AnimationSizeSeconds = 0.6f;

        /// <summary>
        /// Text to display as destination.
        /// </summary>
        public string Destination
        {
            get { return _destinationText.text; }
            set { _destinationText.text = value; }
        }

        /// <summary>
        /// Inside green circle.
        /// </summary>
        [SerializeField]
        private RectTransform _insideCircle;

        /// <summary>
        /// Outside white circle.
        /// </summary>
        [SerializeField]
        private RectTransform _outsideCircle;

        /// <summary>
        /// White flag.
        /// </summary>
        [SerializeField]
        private RectTransform _flag;

        /// <summary>
        /// Destination label.
        /// </summary>
        [SerializeField]
        private Text _destinationText;

        /// <summary>
        /// Parent node of the billboard graphics.
        /// </summary>
        [SerializeField]
        private GameObject _billboardNode;

        /// <summary>
        /// Normal size of the inside cirlce.
        /// </summary>
        private Vector2 _insideSize;

        /// <summary>
        /// Normal size of the outside cirlce.
        /// </summary>
        private Vector2 _outsideSize;

        /// <summary>
        /// Normal size of the flag.
        /// </summary>
        private Vector2 _flagSize;

        /// <summary>
        /// Signals if the node is currently visible or not.
        /// </summary>
        private bool _visible;

        /// <summary>
        /// Loads initial size of the graphics.
        /// </summary>
        protected override void Awake()
        {
            // Sizes are cached here, before any Show or Hide runs, because Show animates back to
            // these values; reading them after a hide would cache zero.
            base.Awake();
            _insideSize = _insideCircle.sizeDelta;
            _outsideSize = _outsideCircle.sizeDelta;
            _flagSize = _flag.sizeDelta;
        }

        /// <summary>
        /// Points billboard graphics towards the camera.
        /// </summary>
        private void Update()
        {
            // Camera.main is null when no enabled camera is tagged MainCamera; the billboard then
            // keeps its last orientation.
            if (Camera.main != null) _billboardNode.transform.LookAt(Camera.main.transform);
        }

        /// <summary>
        /// Hides the node if it is visible with animation.
        /// </summary>
        protected override void Hide()
        {
            // The flag guard keeps repeated calls from restarting an animation already heading to
            // the same size.
            if (_visible)
            {
                _visible = false;
                // Stopping first keeps a running grow and a new shrink from writing the same
                // sizeDelta in alternate frames.
                StopAllCoroutines();
                StartCoroutine(SizeTransformCoroutine(_insideCircle, Vector2.zero, AnimationSizeSeconds));
                StartCoroutine(SizeTransformCoroutine(_outsideCircle, Vector2.zero, AnimationSizeSeconds));
                StartCoroutine(SizeTransformCoroutine(_flag, Vector2.zero, AnimationSizeSeconds));
            }
        }

        /// <summary>
        /// Shows the node if it is not visible with animation.
        /// </summary>
        protected override void Show()
        {
            if (!_visible)
            {
                _visible = true;
                StopAllCoroutines();
                StartCoroutine(SizeTransformCoroutine(_insideCircle, _insideSize, AnimationSizeSeconds));
                StartCoroutine(SizeTransformCoroutine(_outsideCircle, _outsideSize, AnimationSizeSeconds));
                StartCoroutine(SizeTransformCoroutine(_flag, _flagSize, AnimationSizeSeconds));
            }
        }

        /// <summary>
        /// Updates current node visibility according to <see cref="CurrentVisibility"/>.
        /// </summary>
        protected override void UpdateVisibility()
        {
            StopAllCoroutines();
            // Cleared so the Show call below is not skipped by its visibility guard, and so a
            // later Show after a reset always animates.
            _visible = false;
            switch (CurrentVisibility)
            {
                case Visibility.KeepHidden:
                    gameObject.SetActive(false);
                    _outsideCircle.sizeDelta = _outsideSize;
                    _insideCircle.sizeDelta = _insideSize;
                    break;
                case Visibility.VisibleWhenNear:
                    gameObject.SetActive(true);
                    // Starting at zero lets the first Show grow the circles and the flag from nothing.
                    _outsideCircle.sizeDelta = Vector2.zero;
                    _insideCircle.sizeDelta = Vector2.zero;
                    _flag.sizeDelta = Vector2.zero;
                    break;
                case Visibility.AlwaysVisible:
                    gameObject.SetActive(true);
                    _outsideCircle.sizeDelta = _outsideSize;
                    _insideCircle.sizeDelta = _insideSize;
                    Show();
                    break;
            }
        }

        /// <summary>
        /// Performs a smooth size change to a transform.
        /// </summary>
        /// <param name="t">Transform to be scaled</param>
        /// <param name="endSize">Target size</param>
        /// <param name="time">Time to reach target size</param>
        private IEnumerator SizeTransformCoroutine(RectTransform t, Vector2 endSize, float time)
        {
            // Starting from the current rect size lets an interrupted animation continue from what
            // is on screen instead of jumping.
            Vector2 startSize = t.rect.size;
            for (float elapsed = 0.0f; elapsed < time;)
            {
                // Example: a time of 0.6 at 60 frames per second takes about 36 frames. With
                // Time.timeScale at 0, deltaTime is 0 and the loop never advances.
                elapsed += Time.deltaTime;
                float ratio = elapsed / time;
                t.sizeDelta = startSize + (endSize - startSize) * ratio;
                yield return null;
            }

            // Snaps to the exact target, since the last frame's ratio rarely lands exactly on 1.
            t.sizeDelta = endSize;
        }
    }
}

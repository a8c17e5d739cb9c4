using System.Collections.Generic;
using System.Linq;
using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.SDK.Gestures
{
    /// <summary>
    /// Reports, each frame in which exactly the required number of fingers move, their mean
    /// movement in screen pixels.
    /// </summary>
    public class SwipeGestureRecognizer : MonoBehaviour
    {
        private readonly Dictionary<int, Vector2> _lastPositions = new Dictionary<int, Vector2>();

        public int FingersRequired { get; set; } = 1;

        public EventSubscriptor<Vector2> OnSwipe { get; set; } = new EventSubscriptor<Vector2>();

        private void Update()
        {
            var touches = Input.touches;
            // Every touching finger needs a position from the last frame, so a finger that has
            // just landed gives no jump.
            if (touches.Length == FingersRequired && touches.All(t => _lastPositions.ContainsKey(t.fingerId)))
            {
                var delta = Vector2.zero;
                foreach (var touch in touches)
                {
                    delta += touch.position - _lastPositions[touch.fingerId];
                }
                // This is the mean, not the sum: two fingers each moving 10 px report 10 px.
                delta /= touches.Length;
                if (delta.x != 0f || delta.y != 0f)
                {
                    OnSwipe.Invoke(delta);
                }
            }
            // Positions refresh every frame, matching or not, so they are never older than one
            // frame.
            _lastPositions.Clear();
            foreach (var touch in touches)
            {
                _lastPositions[touch.fingerId] = touch.position;
            }
        }
    }
}

using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.SDK.Gestures
{
    /// <summary>
    /// Reports, each frame in which two fingers change their distance, the factor by which it
    /// changed (above 1 when they spread).
    /// </summary>
    public class PinchGestureRecognizer : MonoBehaviour
    {
        private float _lastDistance;

        public EventSubscriptor<float> OnPinch { get; set; } = new EventSubscriptor<float>();

        private void Update()
        {
            var touches = Input.touches;
            if (touches.Length != 2)
            {
                _lastDistance = 0f;
                return;
            }
            var distance = Vector3.Distance(touches[0].position, touches[1].position);
            if (_lastDistance > 0f && distance > 0f && distance != _lastDistance)
            {
                OnPinch.Invoke(distance / _lastDistance);
            }
            _lastDistance = distance;
        }
    }
}

using UnityEngine;
using UnityEngine.XR.ARFoundation;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// While enabled, sets the intensity of the Light on its object to the brightness the AR camera
    /// estimates for each frame.
    /// </summary>
    public class LightEstimation : MonoBehaviour
    {
        private ARCameraManager _cameraManager;
        private Light _light;

        public ARCameraManager CameraManager
        {
            set
            {
                // The handler moves only while enabled. Otherwise OnEnable subscribes the current
                // manager later, so the handler is never added twice.
                if (_cameraManager == value) return;
                if (isActiveAndEnabled && _cameraManager != null) _cameraManager.frameReceived -= FrameChanged;
                _cameraManager = value;
                if (isActiveAndEnabled && _cameraManager != null) _cameraManager.frameReceived += FrameChanged;
            }
        }

        private void Awake()
        {
            // The Light is looked up once; without one, every frame is ignored.
            _light = GetComponent<Light>();
        }

        private void OnEnable()
        {
            if (_cameraManager != null) _cameraManager.frameReceived += FrameChanged;
        }

        private void OnDisable()
        {
            if (_cameraManager != null) _cameraManager.frameReceived -= FrameChanged;
        }

        private void FrameChanged(ARCameraFrameEventArgs args)
        {
            var brightness = args.lightEstimation.averageBrightness;
            // Frames without a brightness estimate leave the intensity unchanged.
            if (brightness.HasValue && _light != null) _light.intensity = brightness.Value;
        }
    }
}

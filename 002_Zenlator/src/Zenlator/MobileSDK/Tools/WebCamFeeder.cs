using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

#if UNITY_ANDROID
using UnityEngine.Android;
#endif

namespace Zenlator.MobileSDK.Tools
{
    public class WebCamFeeder : MonoBehaviour
    {
        // Inspector
        [SerializeField, HideInInspector] private Size _size = Size.Custom;
        [SerializeField, HideInInspector] private int _pixelsWidth = 640;
        [SerializeField, HideInInspector] private int _pixelsHeight = 480;

        private Coroutine _enableCoroutine;
        
        public WebCamTexture CameraTexture { get; private set; }
        public float AspectRatio { get; private set; }
        public bool Running { get; private set; }
        public Action<string> OnAndroidPermissionError { get; set; }

        #region MonoBehaviour

        private void OnEnable()
        {
            if (_enableCoroutine != null) StopCoroutine(_enableCoroutine);
            _enableCoroutine = StartCoroutine(OnEnableCoroutine());
        }

        private void OnDisable()
        {
            Running = false;
         
            if (_enableCoroutine != null) {
                StopCoroutine(_enableCoroutine);
                _enableCoroutine = null;
            }
            
            if (CameraTexture != null) {
                CameraTexture.Stop();
                Destroy(CameraTexture);
                CameraTexture = null;
            }
        }

        #endregion
        
        #region Public Methods

        public async Task WaitUntilRunningAsync()
        {
            while (!Running) {
                await Task.Delay(25);
            }
        }

        #endregion
        
        #region Private Methods

        private System.Collections.IEnumerator OnEnableCoroutine()
        {
            // First check and request CAMERA permission
#if UNITY_ANDROID
            string cameraPermission = Permission.Camera;
            while (!Permission.HasUserAuthorizedPermission(cameraPermission)) {
                Permission.RequestUserPermission(cameraPermission);
                yield return new WaitForSeconds(1);
                if (!Permission.HasUserAuthorizedPermission(cameraPermission)) OnAndroidPermissionError?.Invoke(cameraPermission);
            }
#endif
            
            // Now we can setup the camera
            var devices = WebCamTexture.devices;
            int width = _size == Size.Custom ? _pixelsWidth : Screen.width;
            int height = _size == Size.Custom ? _pixelsHeight : Screen.height;
            if (devices.Length != 0)
            {
                var backCam = devices.Length > 1
                    ? devices.FirstOrDefault(cam => !cam.isFrontFacing)
                    : devices[0];
                CameraTexture = new WebCamTexture(backCam.name, width, height);
            }
            else
            {
                CameraTexture = new WebCamTexture(width, height);
            }

            CameraTexture.filterMode = FilterMode.Bilinear;
            CameraTexture.Play();

            yield return new WaitUntil(() => CameraTexture.width > 16 && CameraTexture.height > 16);

            AspectRatio = (float)CameraTexture.width / CameraTexture.height;

            Running = true;
        }

        #endregion
        
        public enum Size
        {
            Screen,
            Custom
        }
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlator.MobileSDK.Tools
{
    /// <summary>
    /// TESTING USE ONLY.
    /// This class draws the contents of the WebCamTexture as a RawImage.
    /// Uses the older Unity UI (Legacy)
    /// </summary>
    public class LegacyCanvasDrawer : MonoBehaviour
    {
        [SerializeField] private RawImage _rawTexture;

        private WebCamFeeder _feeder;

        private void Awake()
        {
            // Requires a WebCamFeeder on the same GameObject.
            _feeder = GetComponent<WebCamFeeder>();
        }

        private void OnEnable()
        {
            // Restarts on every enable. It waits without limit, so the RawImage stays unassigned
            // while the feeder never runs.
            StartCoroutine(WaitForFeeder());
        }

        private void Update()
        {
            if (_feeder.Running)
            {
                var webcamTexture = _feeder.CameraTexture;
                var rectTransform = _rawTexture.rectTransform;

                // Rotation
                var vMirrored = webcamTexture.videoVerticallyMirrored ? -1 : 1;
                // A negative Y scale flips a vertically mirrored feed back upright.
                rectTransform.localScale = new Vector3(1f, vMirrored, 1f);
                // The feed's rotation is undone by negating it, so the branches below only see 0,
                // -90, -180 or -270.
                var rotation = -webcamTexture.videoRotationAngle;
                rectTransform.localEulerAngles = new Vector3(0, 0, rotation);

                var parentRect = rectTransform.parent.GetComponent<RectTransform>().rect;
                var rectRatio = parentRect.width / parentRect.height;

                // Scale
                if (rotation == 0 || rotation == -180)
                {
                    // Cover the parent. If it is narrower than the feed, match its height and let
                    // the width overflow, e.g. a 1080x1920 parent and 16:9 feed give 3413x1920.
                    if (rectRatio < _feeder.AspectRatio)
                    {
                        rectTransform.sizeDelta = new Vector2(parentRect.height * _feeder.AspectRatio, parentRect.height);
                    }
                    else
                    {
                        rectTransform.sizeDelta = new Vector2(parentRect.width, parentRect.width / _feeder.AspectRatio);
                    }
                }
                else if (rotation == -90 || rotation == -270)
                {
                    // The rect is turned a quarter here, so its own width lies along the parent's
                    // height and the axes are swapped: the parent's ratio is set against the
                    // inverse aspect.
                    if (rectRatio < 1f / _feeder.AspectRatio)
                    {
                        rectTransform.sizeDelta = new Vector2(parentRect.height, parentRect.height / _feeder.AspectRatio);
                    }
                    else
                    {
                        rectTransform.sizeDelta = new Vector2(parentRect.width * _feeder.AspectRatio, parentRect.width);
                    }
                }
            }
        }

        private IEnumerator WaitForFeeder()
        {
            yield return new WaitUntil(() => _feeder.Running);
            _rawTexture.enabled = true;
            _rawTexture.texture = _feeder.CameraTexture;
        }
    }
}

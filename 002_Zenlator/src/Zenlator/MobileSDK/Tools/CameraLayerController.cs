/*
 * Every LateUpdate, makes a second camera copy a reference camera, clear only depth, and cull to
 * listed layers; for example, layers 8 and 9 give mask 256 | 512 = 768.
 */
using UnityEngine;

namespace Zenlator.MobileSDK.Tools
{
    public class CameraLayerController : MonoBehaviour
    {
        [SerializeField] private Camera _referenceCamera;
        [SerializeField] private Camera _camera;
        [SerializeField] private int _depth;
        [SerializeField] private int[] _layersToDraw;
        
        private void LateUpdate()
        {
            // CopyFrom overwrites every setting, so the overrides below must follow it each frame.
            _camera.CopyFrom(_referenceCamera);
            _camera.clearFlags = CameraClearFlags.Depth;
            _camera.depth = _depth;
            var layermask = 0;
            foreach (var layer in _layersToDraw)
            {
                layermask |= 1 << layer;
            }

            _camera.cullingMask = layermask;
        }
    }
}

using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.XR.ARSubsystems;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// A camera frame as raw pixels the native trackers read: one byte per pixel (grayscale) from an
    /// AR camera image, four (RGBA) from a webcam. Disposing it frees the pixels and releases the AR
    /// camera image.
    /// </summary>
    public class ImagePtr : IDisposable
    {
        /// <summary>
        /// Channels per pixel.
        /// </summary>
        public enum Type
        {
            Grayscale = 1,
            Color = 4
        }

        private XRCameraImage? _cameraImage;
        private GCHandle _pixelsHandle;
        private bool _ownsPtr;

        public IntPtr Ptr { get; private set; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Pixels in CPU memory, never in a GPU texture.
        /// </summary>
        public bool GPU => false;

        public ImagePtr(XRCameraImage image)
        {
            _cameraImage = image;
            Width = image.width;
            Height = image.height;
            var conversionParams = new XRCameraImageConversionParams
            {
                inputRect = new RectInt(0, 0, Width, Height),
                outputDimensions = image.dimensions,
                outputFormat = TextureFormat.R8
            };
            var size = image.GetConvertedDataSize(conversionParams);
            Ptr = Marshal.AllocHGlobal(size);
            _ownsPtr = true;
            image.Convert(conversionParams, Ptr, size);
        }

        public ImagePtr(WebCamTexture texture)
        {
            Width = texture.width;
            Height = texture.height;
            _pixelsHandle = GCHandle.Alloc(texture.GetPixels32(), GCHandleType.Pinned);
            Ptr = _pixelsHandle.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            if (_ownsPtr) Marshal.FreeHGlobal(Ptr);
            if (_pixelsHandle.IsAllocated) _pixelsHandle.Free();
            _cameraImage?.Dispose();
            _cameraImage = null;
            _ownsPtr = false;
            Ptr = IntPtr.Zero;
        }
    }
}

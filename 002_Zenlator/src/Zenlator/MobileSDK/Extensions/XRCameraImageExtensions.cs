/*
 * Converts an AR camera image into an RGB24 byte buffer scaled to the requested dimensions and
 * mirrored on Y. The buffer is sized from the same conversion parameters before the image is
 * converted into it.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.XR.ARSubsystems;

namespace Zenlator.MobileSDK.Extensions
{
    public static class XRCameraImageExtensions
    {
        public static unsafe NativeArray<byte> ToRGB(this XRCameraImage image, Vector2Int dimensions)
        {
            var conversionParams = new XRCameraImageConversionParams {
                inputRect = new RectInt(0, 0, image.width, image.height),
                outputDimensions = dimensions,
                outputFormat = TextureFormat.RGB24,
                transformation = CameraImageTransformation.MirrorY
            };
            
            var size = image.GetConvertedDataSize(conversionParams);
            // Allocator.Temp memory lasts only for the current frame, so callers must use or copy
            // the returned array before then.
            var buffer = new NativeArray<byte>(size, Allocator.Temp, NativeArrayOptions.ClearMemory);
            image.Convert(conversionParams, new IntPtr(buffer.GetUnsafePtr()), buffer.Length);
            
            return buffer;
        }
    }
}

/*
 * Keeps a colored point cloud keyed by AR point identifier, where each point's color is sampled
 * from the current camera image at the spot where the point projects on screen. AddPointsToCloud
 * converts the camera image to RGB bytes and projects every tracked position to screen space. It
 * then maps that position into the capture area and either recolors and moves a known point or
 * inserts a new one. Only newly inserted points are announced through OnPointsAdded, while Clear
 * empties the dictionary and raises OnClear. getPixel turns a capture-area position into a byte
 * offset in the RGB buffer.
 */
using System;
using System.Collections.Generic;
using QuanoNix.Util;
using Zenlator.MobileSDK.Extensions;
using Zenlator.SDK.Util;
using Unity.Collections;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using Void = QuanoNix.Util.Void;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// Colored point cloud independent of feature points.
    /// To do so, the center of the camera is used to recolor points dynamically.
    /// </summary>
    public class StaticPointCloud
    {
        public Dictionary<ulong, CloudPoint> PointCloud { get; } = new Dictionary<ulong, CloudPoint>();
        public EventSubscriptor<CloudPoint[]> OnPointsAdded { get; set; } = new EventSubscriptor<CloudPoint[]>();
        public EventSubscriptor<Void> OnClear { get; set; } = new EventSubscriptor<Void>();

        /// <summary>
        /// Adds new points to the cloud based on the given ARPointCloud.
        /// It also updates colors for the static cloud points.
        /// </summary>
        public void AddPointsToCloud(XRCameraImage camImage, ARPointCloud cloud, Camera cam)
        {
            // With no cloud there is nothing to sample, so neither the dictionary nor the events
            // are touched.
            if (cloud == null) return;

            var newPoints = new List<CloudPoint>();
            // In portrait the camera image's width and height are swapped so that they line up
            // with the screen axes.
            var imageDims = Screen.orientation == ScreenOrientation.Portrait
                ? new Vector2Int(camImage.height, camImage.width)
                : camImage.dimensions;

            var realCaptureDims = GeometryUtils.Fit(new Vector2Int(Screen.width, Screen.height), imageDims);
            var widthRatio = (float) realCaptureDims.x / Screen.width;
            // The RGB buffer is a native allocation, and the finally block below frees it even
            // when getPixel throws.
            var image = camImage.ToRGB(camImage.dimensions);
            
            try
            {
                for (var i = 0; i < cloud.identifiers.Value.Length; i++)
                {
                    var pointScreen = cam.WorldToScreenPoint(cloud.positions.Value[i]);
                    // Screen coordinates are scaled by the single width ratio on both axes, then
                    // shifted from the capture-area center to the image center.
                    var pixelPosition = new Vector2Int((int) (pointScreen.x * widthRatio), (int) (pointScreen.y * widthRatio))
                                        - realCaptureDims.Divide(2) + (imageDims.Divide(2));

                    // Points that project outside the capture area are skipped entirely: they are
                    // neither added nor recolored.
                    if (pixelPosition.x < 0 || pixelPosition.x >= realCaptureDims.x || pixelPosition.y < 0 ||
                        pixelPosition.y >= realCaptureDims.y) continue;

                    if (PointCloud.TryGetValue(cloud.identifiers.Value[i], out var point))
                    {
                        point.Position = cloud.positions.Value[i];
                        point.Color = getPixel(image, pixelPosition, realCaptureDims, camImage.dimensions);
                        // The value read by TryGetValue is stored back under the same identifier
                        // so that the new position and color are kept.
                        PointCloud[cloud.identifiers.Value[i]] = point;
                    }
                    else
                    {
                        var newPoint = new CloudPoint
                        {
                            Identifier = cloud.identifiers.Value[i],
                            Position = cloud.positions.Value[i],
                            Color = getPixel(image, pixelPosition, realCaptureDims, camImage.dimensions)
                        };
                        PointCloud.Add(cloud.identifiers.Value[i], newPoint);
                        newPoints.Add(newPoint);
                    }
                }

                // Points that were only updated raise no event; subscribers receive just the
                // points added in this call.
                if (newPoints.Count> 0) OnPointsAdded?.Invoke(newPoints.ToArray());
            }
            finally
            {
                image.Dispose();
            }
        }

        private Color32 getPixel(NativeArray<byte> image, Vector2Int position, Vector2 screenDimensions,
                                 Vector2 camDimensions)
        {
            // The offset from the screen center is rotated by the negated device rotation angle
            // and then re-centered on the camera image. Centers use (size - 1) / 2, so a width of
            // 640 has its center at 319.5.
            var rotationAngle = -GeometryUtils.GetRotationAngle();
            var screenCenter = (screenDimensions - Vector2.one) / 2f;
            var camCenter = (camDimensions - Vector2.one) / 2f;
            var uvCorrectPixel = (position - screenCenter).Rotate(rotationAngle) + camCenter;
            var correctedPosition = uvCorrectPixel.ToVector2Int();

            // Each pixel takes three bytes in row-major order. For example, at x = 10, y = 2 in a
            // 640-wide image the index is (2 * 640 + 10) * 3 = 3870, giving bytes 3870 to 3872.
            var pixelIndex = (correctedPosition.y * (int) camDimensions.x + correctedPosition.x) * 3;

            if (pixelIndex < 0 || pixelIndex + 2 >= image.Length) throw new Exception("Invalid array access");

            return new Color32(image[pixelIndex], image[pixelIndex + 1], image[pixelIndex + 2], 255);
        }

        public void Clear()
        {
            PointCloud.Clear();
            // OnClear carries no payload, so null is passed.
            OnClear?.Invoke(null);
        }
    }
}

/*
 * Finds a surface to place content on and keeps a crosshair on it. After Start stores the mode and
 * callbacks, each OnFrame takes one of two paths. It either raycasts AR Foundation planes from the
 * screen center, or, in gyroscope mode, intersects the device's forward ray with a fixed virtual
 * floor. Both paths keep at most one tracked plane and fire the detected callback when a plane is
 * found. They fire the lost callback when it goes away or is replaced, and hand the crosshair the
 * current plane every frame.
 */
using System;
using Zenlator.SDK.Util;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

namespace Zenlator.MobileSDK.ARManager {
    public class SurfacesMode : Mode {
        private const float MaxGyroPlaneDistance = 2.5f;

        private Action<PlaneInfo> _onPlaneDetected;
        private Action<PlaneInfo> _onPlaneLost;
        private ARMode _mode;
        private PlaneInfo _trackingPlane;
        private ARCrosshair _arCrosshair;
        /// <summary>
        /// Works from the camera transform and gyroscope, so camera images are never requested.
        /// </summary>
        public override bool ReadFrame => false;

        public SurfacesMode(ARCrosshair crosshair, ARMode supportedModes, GameObject arFoundationInstance) : base(supportedModes,
            arFoundationInstance) {
            _arCrosshair = crosshair;
        }

        public void Start(Transform camera, RotateFlags rotation, Action<PlaneInfo> onPlaneDetected, Action<PlaneInfo> onPlaneLost, ARMode mode) {
            if(mode != ARMode.GyroscopeSurfaceDetection && mode != ARMode.ARFoundation)
                throw new InvalidOperationException("Invalid AR Mode");
            
            _onPlaneDetected = onPlaneDetected;
            _onPlaneLost = onPlaneLost;
            _mode = mode;
        }

        public override void Stop() {
            // Hides the crosshair and forgets the plane without firing the lost callback.
            _arCrosshair.gameObject.SetActive(false);
            _trackingPlane = null;
        }

        public override void OnFrame(Transform camera, ImagePtr image = null, int channels = 0) {
            // Any other mode does nothing each frame.
            switch (_mode) {
                case ARMode.ARFoundation:
                    UpdateWorldSurfaceDetection(camera);
                    return;
                case ARMode.GyroscopeSurfaceDetection:
                    UpdateGyroscopeSurfaceDetection(camera);
                    return;
            }
        }

        #region Surface Tracking

        private void UpdateWorldSurfaceDetection(Transform camera) {
            if (RaycastWorldSurfaces(camera,
                new Vector2(Screen.width / 2f, Screen.height / 2f),
                out var plane)) {
                // While the same plane stays under the center, the PlaneInfo from the first hit is
                // kept and no callback fires. A different trackable id counts as lost, then
                // detected.
                if (_trackingPlane == null) {
                    _trackingPlane = plane;
                    _onPlaneDetected?.Invoke(_trackingPlane);
                }
                else if (_trackingPlane.Plane.trackableId != plane.Plane.trackableId) {
                    _onPlaneLost?.Invoke(_trackingPlane);
                    _trackingPlane = plane;
                    _onPlaneDetected?.Invoke(_trackingPlane);
                }
            }
            else if (_trackingPlane != null) {
                _onPlaneLost?.Invoke(_trackingPlane);
                _trackingPlane = null;
            }

            // After a miss the out value is null, so the crosshair is given null.
            _arCrosshair.Move(plane);
        }

        private bool RaycastWorldSurfaces(Transform camera,
            Vector2 screenPoint,
            out PlaneInfo planeInfo) {
            if (_mode == ARMode.ARFoundation && _arRaycastManager.Raycast(screenPoint, _raycastHits,
                TrackableType.PlaneWithinPolygon)) {
                planeInfo = new PlaneInfo();
                var result = _raycastHits[0];
                var trackedPlane = _arPlaneManager.GetPlane(result.trackableId);
                // store plane info
                planeInfo.Position = result.pose.position;
                planeInfo.Normal = trackedPlane.normal;
                planeInfo.Plane = trackedPlane;

                if (trackedPlane.alignment == PlaneAlignment.Vertical) {
                    planeInfo.Orientation = Vector3.ProjectOnPlane(Vector3.down, trackedPlane.normal);
                }
                else {
                    // Same orientation rules as the plane helper in Mode, except that the
                    // bird's-eye fallback uses the camera transform's down axis.
                    Vector3 camToPlaneDir = camera.position - result.pose.position;

                    // camera bird's eye view
                    if (Vector3.Angle(camToPlaneDir, trackedPlane.normal) < DegreesEpsilon)
                        camToPlaneDir = -camera.up;

                    camToPlaneDir.Normalize();
                    planeInfo.Orientation = Vector3.ProjectOnPlane(camToPlaneDir, trackedPlane.normal).normalized;
                }

                return true;
            }

            planeInfo = null;
            return false;
        }

        private void UpdateGyroscopeSurfaceDetection(Transform camera) {
            var rotation = GyroscopeToUnity(Input.gyro.attitude);
            camera.transform.rotation = rotation;
            var forwardVector = rotation * Vector3.forward;
            // A virtual floor half a unit below the origin, facing up; the camera is treated as
            // sitting at the origin.
            var plane = new Plane(Vector3.up, new Vector3(0, -0.5f, 0));
            var ray = new Ray(Vector3.zero, forwardVector);

            // The ray only hits while looking downward. At 30° below horizontal, dist = 0.5 / sin
            // 30° = 1.0, which is accepted; shallower than about 11.5°, dist passes 2.5 and counts
            // as no surface.
            if (plane.Raycast(ray, out var dist) && dist < MaxGyroPlaneDistance) {
                var isNewPlane = false;
                if (_trackingPlane == null) {
                    _trackingPlane = new PlaneInfo();
                    isNewPlane = true;
                }

                // Orientation points back toward the viewer along the floor. When looking almost
                // straight down, the flattened forward would be near zero, so the camera's down
                // axis is used.
                var planeOrientation = -camera.transform.forward;
                if (Vector3.Angle(planeOrientation, plane.normal) < DegreesEpsilon) {
                    planeOrientation = -camera.transform.up;
                }

                planeOrientation = Vector3.ProjectOnPlane(planeOrientation, plane.normal).normalized;
                _trackingPlane.Normal = plane.normal;
                // The camera rotation was just set from the gyroscope, so its forward equals the
                // ray direction and this is the hit point.
                _trackingPlane.Position = camera.transform.forward * dist;
                _trackingPlane.Orientation = planeOrientation;
                // The same PlaneInfo instance is updated in place every frame, and the detected
                // callback fires only when it is first created.
                if (isNewPlane) {
                    _onPlaneDetected?.Invoke(_trackingPlane);
                }
            }
            else if (_trackingPlane != null) {
                _onPlaneLost?.Invoke(_trackingPlane);
                _trackingPlane = null;
            }

            _arCrosshair.Move(_trackingPlane);
        }

        #endregion
    }
}

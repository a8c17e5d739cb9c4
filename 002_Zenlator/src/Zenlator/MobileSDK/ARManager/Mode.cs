/*
 * Common base for the AR modes. It holds the supported-mode flags and, when an AR Foundation
 * object is given, that object's plane and raycast managers. It also offers helpers the subclasses
 * share: camera flip flags for tracker parameters, snapping a tracked marker pose onto a detected
 * AR plane, and converting a gyroscope attitude into a Unity rotation.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenlator.SDK.Util;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

namespace Zenlator.MobileSDK.ARManager {
    public abstract class Mode {
        protected const int MarkerTargetWidth = 640;
        protected const int MarkerTargetHeight = 480;
        
        /// <summary>
        /// Reused for every raycast so that no new list is allocated per call; only the first entry
        /// is read.
        /// </summary>
        protected readonly List<ARRaycastHit> _raycastHits = new List<ARRaycastHit>();

        /// <summary>
        /// Null when no AR Foundation object is passed, so the plane helpers below need one.
        /// </summary>
        protected readonly ARRaycastManager _arRaycastManager;
        protected readonly ARPlaneManager _arPlaneManager;
        protected readonly ARMode _supportedModes;

        public abstract bool ReadFrame { get; }

        protected const float DegreesEpsilon = 15.0f;
        public RotateFlags Rotation = RotateFlags.None;

        protected Mode(ARMode supportedModes, GameObject arFoundationInstance = null) {
            _supportedModes = supportedModes;

            if (arFoundationInstance != null) {
                _arPlaneManager = arFoundationInstance.GetComponent<ARPlaneManager>();
                _arRaycastManager = arFoundationInstance.GetComponent<ARRaycastManager>();
            }
        }

        public abstract void Stop();
        public abstract void OnFrame(Transform camera, [CanBeNull] ImagePtr image = null, int channels = 0);

        /// <summary>
        /// Only image-marker tracking mirrors the image horizontally; every other mode reports no
        /// flip, as vertical flipping always does.
        /// </summary>
        protected bool GetCameraFlippedHorizontally(ARMode mode) {
            switch (mode) {
                case ARMode.ARFoundation:
                    return false;
                case ARMode.ImageMarkerTracking:
                    return true;
                default:
                    return false;
            }
        }

        protected bool GetCameraFlippedVertically(ARMode mode) {
            return false;
        }

        /// <summary>
        /// Method that returns the nearest plane pose to the tracked pose.
        /// </summary>
        /// <param name="markerPose">Marker pose.</param>
        /// <param name="arPose">AR camera pose.</param>
        /// <param name="newPose">The pose of the matching plane.</param>
        /// <returns>Whether a matching plane was found.</returns>
        protected bool FindMatchingARPlane(Pose markerPose, Pose arPose, out Pose newPose) {
            var cameraPosition = arPose.position;
            // The tracker pose is the camera in marker space, so the AR camera pose times its
            // inverse gives the marker's pose in world space.
            var contraRotatedPose = (arPose.ToMatrix() * markerPose.ToMatrix().inverse).ToPose();
            var direction = (contraRotatedPose.position - cameraPosition).normalized;
            var ray = new Ray(cameraPosition, direction);

            newPose = default(Pose);

            if (_arRaycastManager.Raycast(ray, _raycastHits, TrackableType.PlaneWithinPolygon)) {
                var result = _raycastHits[0];
                var infoPlane = new PlaneInfo();
                GetPlaneInfoFromRaycast(arPose, result, ref infoPlane);

                // The plane is accepted only if the marker's up axis lies within 15° of the plane
                // normal, so a marker tilted 20° off a floor is rejected.
                if (Vector3.Angle(contraRotatedPose.up, infoPlane.Normal) < DegreesEpsilon) {
                    var projOrientation = Vector3.ProjectOnPlane(contraRotatedPose.forward, infoPlane.Normal);

                    var newRot = new Quaternion();
                    // The marker's forward, flattened onto the plane, keeps its heading while the
                    // plane normal becomes up. The position is the raycast hit on the plane, not
                    // the marker estimate.
                    newRot.SetLookRotation(projOrientation, infoPlane.Normal);

                    newPose.position = infoPlane.Position;
                    newPose.rotation = newRot;

                    return true;
                }
            }


            return false;
        }


        private void GetPlaneInfoFromRaycast(Pose origin, ARRaycastHit hit, ref PlaneInfo planeInfo) {
            var trackedPlane = _arPlaneManager.GetPlane(hit.trackableId);
            // obtain plane info
            planeInfo.Position = hit.pose.position;
            planeInfo.Normal = trackedPlane.normal;
            if (trackedPlane.alignment == PlaneAlignment.Vertical) {
                planeInfo.Orientation = Vector3.ProjectOnPlane(Vector3.down, trackedPlane.normal);
            }
            else {
                // On non-vertical planes the orientation points from the hit toward the camera,
                // flattened onto the plane. When the camera looks nearly straight down, that
                // vector would project to almost nothing, so the camera's own down axis is used
                // instead.
                var camToPlaneDir = origin.position - hit.pose.position;

                // camera bird's eye view
                if (Vector3.Angle(camToPlaneDir, trackedPlane.normal) < DegreesEpsilon)
                    camToPlaneDir = origin.rotation * Vector3.down;

                camToPlaneDir.Normalize();
                planeInfo.Orientation = Vector3.ProjectOnPlane(camToPlaneDir, trackedPlane.normal).normalized;
            }
        }

        protected static Quaternion GyroscopeToUnity(Quaternion q) {
            // Negating z and w flips the handedness of the device attitude, and the 90° turn about
            // X pre-rotates it to Unity's camera axes.
            var rot = new Quaternion(q.x, q.y, -q.z, -q.w);
            return Quaternion.Euler(90f, 0f, 0f) * rot;
        }
    }
}

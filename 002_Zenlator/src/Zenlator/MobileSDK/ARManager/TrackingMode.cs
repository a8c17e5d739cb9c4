/*
 * Shared flow for the marker and QR trackers. Start wraps the caller's detected and lost callbacks
 * and creates a pose estimator; the native tracker then calls OnDetection and OnPose with a pose
 * matrix. In AR Foundation mode, a pose is first corrected for image rotation and snapped onto a
 * detected plane, falling back to the estimator, and a placement stops tracking. In image-marker
 * mode, poses move the camera relative to one spawn point per target. Reset destroys those spawn
 * points.
 */
using System;
using System.Collections.Generic;
using QuanoNix.Util;
using Zenlator.MobileSDK.Extensions;
using Zenlator.MobileSDK.NativeSDK;
using Zenlator.MobileSDK.Tools;
using Zenlator.SDK.Util;
using UnityEngine;
using UnityEngine.XR.ARFoundation;

namespace Zenlator.MobileSDK.ARManager {
    public abstract class TrackingMode : Mode {
        protected ARMode ARMode;
        protected Action<string, Pose> OnDetected;
        protected Action<string> OnLost;
        /// <summary>
        /// Created in Start, so Reset needs Start to have run first.
        /// </summary>
        protected MarkerPoseEstimator PoseEstimator;

        /// <summary>
        /// Target of the latest detection, used when a pose arrives without an id.
        /// </summary>
        private string lastDetectedTargetId;

        protected readonly float XFocalLength;

        private readonly Dictionary<string, SpawnPoint> _trackingSpawnPoints = new Dictionary<string, SpawnPoint>();

        private Transform _camera;

        protected TrackingMode(ARMode supportedModes, float focalLength,
            GameObject arFoundationInstance = null) : base(supportedModes, arFoundationInstance) {
            XFocalLength = focalLength;
        }

        protected void Start(Transform camera, Action<string, SpawnPoint> onDetected, Action<string> onLost, ARMode mode) {
            if (mode != ARMode.ImageMarkerTracking && mode != ARMode.ARFoundation)
                throw new InvalidOperationException("Invalid AR Mode");
            
            this._camera = camera;
            ARMode = mode;
            
            OnDetected = (id, pose) => {
                lastDetectedTargetId = id;
                // Image-marker mode keeps the content still and moves the camera. The spawn point
                // is created and reported once per id, and every pose after that is inverted back
                // onto the camera.
                if (mode == ARMode.ImageMarkerTracking) {
                    var modifiedPose =
                        Matrix4x4.TRS(pose.position, pose.rotation, Vector3.one).inverse.ToPose();
                    if (!_trackingSpawnPoints.ContainsKey(id)) {
                        var spawnPoint = ZenlatorSpawnPointManager.Instance.CreateSpawnPoint();
                        _trackingSpawnPoints[id] = spawnPoint;
                        onDetected(id, spawnPoint);
                    }

                    modifiedPose.ApplyToGameObject(_camera.gameObject);
                }
                else
                    onDetected(id, pose.CreateSpawnPoint());
            };
            OnLost = (id) => {
                if (_trackingSpawnPoints.TryGetValue(id, out var spawnPoint)) {
                    _trackingSpawnPoints.Remove(id);
                    // Unity's overloaded bool check skips spawn points already destroyed
                    // elsewhere.
                    if (spawnPoint)
                        GameObject.Destroy(spawnPoint.gameObject);
                }

                // The caller is told of the loss even when no spawn point was tracked for the id.
                onLost(id);
            };
            PoseEstimator = new MarkerPoseEstimator((pose) => {
                // Estimated poses are only used while a tracker is still running. Stopping right
                // afterwards means each run places content once.
                if (_isRunning) {
                    OnDetected?.Invoke(lastDetectedTargetId, pose);
                    Stop();
                }
            });
        }

        /// <summary>
        /// Checks both tracker singletons, whichever subclass is active.
        /// </summary>
        private bool _isRunning => MarkerTracker.Instance.TrackerStatus == MarkerTracker.Status.Running ||
                                    QRCodeTracker.Instance.TrackerStatus == QRCodeTracker.Status.Running;

        protected void OnDetection(string target, Matrix4x4 tx, bool relocalized) {
            lastDetectedTargetId = target;
            // In image-marker mode only the id is recorded; the pose arrives through OnPose.
            if (ARMode == ARMode.ARFoundation) {
                var markerPose = CompensateRotation(
                    tx, Rotation
                ).ToPose();
                var arPose = _camera.ToPose();
                // A plane match places the content immediately and stops tracking; otherwise the
                // pose goes to the estimator.
                if (FindMatchingARPlane(markerPose, arPose, out var newPose)) {
                    OnDetected?.Invoke(lastDetectedTargetId, newPose);
                    Stop();
                }
                else {
                    PoseEstimator.OnPose(markerPose, arPose);
                }
            }
        }

        protected void OnPose(Matrix4x4 tx) {
            if (ARMode == ARMode.ARFoundation) {
                // Apply Pose estimator
                var markerPose = CompensateRotation(
                    tx, Rotation
                ).ToPose();
                var arPose = _camera.ToPose();
                if (FindMatchingARPlane(markerPose, arPose, out var newPose)) {
                    OnDetected?.Invoke(lastDetectedTargetId, newPose);
                    Stop();
                }
                else {
                    PoseEstimator.OnPose(markerPose, arPose);
                }
            }
            else {
                // In image-marker mode the tracker's pose is the camera's pose in the marker's
                // space, as in the AR Foundation path; its inverse is the marker's pose relative
                // to the camera, which OnDetected inverts back onto the camera.
                OnDetected?.Invoke(lastDetectedTargetId, CompensateRotation(
                    tx, Rotation
                ).inverse.ToPose());
            }
        }

        public virtual void Reset() {
            Debug.Log("Reset");
            foreach (var spawnPoint in _trackingSpawnPoints.Values)
                if (spawnPoint)
                    GameObject.Destroy(spawnPoint.gameObject);
            _trackingSpawnPoints.Clear();
            PoseEstimator.Reset();
        }

        #region Aux Functions

        /// <summary>
        /// Undoes the image rotation by turning the pose about Z, right-multiplied so that it acts
        /// in the pose's own frame. Rotate90 maps to 270° (that is, −90°) and Rotate270 maps to
        /// 90°.
        /// </summary>
        private Matrix4x4 CompensateRotation(Matrix4x4 pose, RotateFlags rotation) {
            int angle = 0;
            switch (rotation) {
                case RotateFlags.Rotate180:
                    angle = 180;
                    break;
                case RotateFlags.Rotate90:
                    angle = 270;
                    break;
                case RotateFlags.Rotate270:
                    angle = 90;
                    break;
                case RotateFlags.None:
                default:
                    break;
            }
            
            var compensateRot = Matrix4x4.Rotate(Quaternion.Euler(0, 0, angle));
            return pose * compensateRot;
        }

        #endregion
    }
}

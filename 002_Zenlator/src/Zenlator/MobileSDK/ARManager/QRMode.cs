/*
 * Runs the native QR code tracker through the shared TrackingMode flow. Start records the camera
 * and callbacks, initializes the tracker with 640x480 target parameters, starts it and returns
 * whether it started. OnFrame feeds it camera images, and Reset restarts it after clearing placed
 * spawn points.
 */
using System;
using QuanoNix.Util;
using Zenlator.MobileSDK.NativeSDK;
using UnityEngine;

namespace Zenlator.MobileSDK.ARManager {
    public class QRMode : TrackingMode {
        /// <summary>
        /// Frames are only read while the QR tracker runs.
        /// </summary>
        public override bool ReadFrame => QRCodeTracker.Instance.TrackerStatus == QRCodeTracker.Status.Running;
        private RotateFlags _rotation; 

        public QRMode(ARMode supportedModes, float focalLength, GameObject arFoundationInstance) : base(supportedModes,
            focalLength, arFoundationInstance) {
        }


        private QRCodeTracker.Params GetParamsForQRCodeTracking(ARMode mode)
        {
            return new QRCodeTracker.Params(
                MarkerTargetWidth,
                MarkerTargetHeight,
                GetCameraFlippedHorizontally(mode),
                GetCameraFlippedVertically(mode),
                XFocalLength);
        }
        public bool Start(Transform camera, Action<string, SpawnPoint> onDetected, Action<string> onLost, ARMode mode) {
            base.Start(camera, onDetected, onLost, mode);
            // Unlike MarkerMode, there is no vocabulary or OTF load, and the tracker is
            // initialized on every Start.
            QRCodeTracker.Instance.Initialize(GetParamsForQRCodeTracking(mode));
            return QRCodeTracker.Instance.Start(
                QRCodeTracker.Mode.OpticalFlow,
                   OnDetection,
                OnPose,
                (id) => OnLost(id)
            );
        }
        public override void Reset(){
            QRCodeTracker.Instance.Stop();
            QRCodeTracker.Instance.Start(
                QRCodeTracker.Mode.OpticalFlow,
                   OnDetection,
                OnPose,
                (id) => OnLost(id)
            );
            base.Reset();
        }
        public override void Stop() {
           QRCodeTracker.Instance.Stop();
        }

        public override void OnFrame(Transform camera, ImagePtr image = null, int channels = 0) {
            if (image != null) {
                QRCodeTracker.Instance.ProcessFrame(image, channels);
            }
        }
    }
}

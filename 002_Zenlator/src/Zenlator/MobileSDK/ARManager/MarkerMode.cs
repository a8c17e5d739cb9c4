/*
 * Drives the native marker tracker for image-marker or AR Foundation placement. Start first
 * records the camera and callbacks through TrackingMode. PreconfigureMarkerDetection then makes
 * sure the tracker is initialized with matching parameters and loads the project's OTF data. Only
 * when that load succeeds is the tracker started with the shared detection, pose and lost
 * handlers. OnFrame then feeds camera images to the tracker.
 */
using System;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using Zenlator.MobileSDK.NativeSDK;
using UnityEngine;

namespace Zenlator.MobileSDK.ARManager {
    public class MarkerMode : TrackingMode {
        // Vocabulary path
        private readonly string _vocabularyPath;
        
        /// <summary>
        /// Frames are only worth sending while the tracker is running.
        /// </summary>
        public override bool ReadFrame => MarkerTracker.Instance.TrackerStatus == MarkerTracker.Status.Running;
        private RotateFlags _rotation;

        public MarkerMode(ARMode supportedModes, float focalLength, string vocabularyPath,
            GameObject arFoundationInstance = null) : base(supportedModes, focalLength,
            arFoundationInstance) {
            _vocabularyPath = vocabularyPath;
        }

        public void PreconfigureMarkerDetection(Project project, ARMode mode, Action<bool> onDone, string otfFile = null) {
            if (mode != ARMode.ImageMarkerTracking && mode != ARMode.ARFoundation)
                throw new InvalidOperationException("Invalid AR Mode");

            // A mode outside the supported flags is reported as failure through onDone instead of
            // being thrown.
            if (!((_supportedModes & mode) != 0 && mode != ARMode.None))
                onDone(false);
            else {
                if (MarkerTracker.Instance.TrackerStatus == MarkerTracker.Status.Uninitialized) {
                    var trackerParams = GetParamsForMarkerTracking(mode);
                    MarkerTracker.Instance.Initialize(trackerParams);
                }
                else {
                    var newParams = GetParamsForMarkerTracking(mode);
                    // An initialized tracker is torn down and rebuilt unless its stored params are
                    // the same instance as the ones just built.
                    if (!ReferenceEquals(MarkerTracker.Instance.TrackerParams, newParams)) {
                        MarkerTracker.Instance.Destroy();
                        MarkerTracker.Instance.Initialize(newParams);
                    }
                }

                // With no file given, the OTF path arrives asynchronously from the REST service,
                // so onDone may run after this method returns.
                if (string.IsNullOrEmpty(otfFile))
                    ZenlatorRestService.Instance.GetProjectOtf(project,
                        otfPath => { onDone(MarkerTracker.Instance.LoadOTF(otfPath)); });
                else
                    onDone(MarkerTracker.Instance.LoadOTF(otfFile));
            }
        }
        
        
        /// <summary>
        /// Tracker input is a 640x480 target, mirrored horizontally only in image-marker mode, with
        /// the configured X focal length.
        /// </summary>
        private MarkerTracker.Params GetParamsForMarkerTracking(ARMode mode) {
            return new MarkerTracker.Params(
                _vocabularyPath,
                MarkerTargetWidth,
                MarkerTargetHeight,
                GetCameraFlippedHorizontally(mode),
                GetCameraFlippedVertically(mode),
                 XFocalLength);
        }

       
        public void Start(Project project, Transform camera, Action<string, SpawnPoint> onDetected, Action<string> onLost, ARMode mode,
            Action<bool> onDone, string otfFile = null) {
            // This must run before the tracker starts, so that the camera, mode and wrapped
            // callbacks used by OnDetection and OnPose are already in place.
            Start(camera, onDetected, onLost, mode);
            PreconfigureMarkerDetection(project, mode, success => {
                if (success) {
                    MarkerTracker.Instance.Start(
                        MarkerTracker.Mode.OpticalFlow,
                        OnDetection,
                        OnPose,
                        (id) => OnLost(id)
                    );
                    onDone(true);
                }
                else {
                    onDone(false);
                }
            }, otfFile);
        }

        public override void Reset() {
            MarkerTracker.Instance.Stop();
            MarkerTracker.Instance.Start(
                MarkerTracker.Mode.OpticalFlow,
                OnDetection,
                OnPose,
                id => OnLost(id)
            );
            base.Reset();
        }

        public override void Stop() {
            MarkerTracker.Instance.Stop();
        }

        public override void OnFrame(Transform camera, ImagePtr image = null, int channels = 0) {
            if (image != null)
                MarkerTracker.Instance.ProcessFrame(image, channels);
        }
    }
}

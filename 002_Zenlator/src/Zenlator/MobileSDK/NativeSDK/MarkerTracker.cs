/*
 * Singleton wrapper around the native marker tracker that keeps a status. Initialize sets
 * Initialized, a successful LoadOTF sets Ready, a successful Start sets Running, Stop returns to
 * Ready, and Destroy returns to Uninitialized. Start stores the managed handlers and hands static
 * callbacks to native code, which route each detection, pose update or loss through Instance to
 * those handlers, with poses converted by NativeUtils. Frames are pushed in with ProcessFrame, and
 * keypoints are read back as a flat array.
 */
using System;
using System.Runtime.InteropServices;
using AOT;
using QuanoNix.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;
    
namespace Zenlator.MobileSDK.NativeSDK
{
    public class MarkerTracker : SingletonBase<MarkerTracker>
    {
        public delegate void OnMarkerDetected(string oid, Matrix4x4 pose, bool relocalized);
        public delegate void OnMarkerPose(Matrix4x4 pose); // Called after OnMarkerDetected when marker is pose is updated
        public delegate void OnMarkerLost(string oid);
        
        public enum Status {
            Uninitialized,
            Initialized,
            Ready,
            Running
        }
        
        /// <summary>
        /// Sent to native Start as its uint value.
        /// </summary>
        public enum Mode
        {
            None = 0,
            OpticalFlow = 1,
        }

        public class Params
        {
            public Params(string vocabularyPath, uint targetWidth, uint targetHeight, bool flipHorizontally, bool flipVertically, float focalDistance)
            {
                VocabularyPath = vocabularyPath;
                TargetWidth = targetWidth;
                TargetHeight = targetHeight;
                FlipHorizontally = flipHorizontally;
                FlipVertically = flipVertically;
                FocalDistance = focalDistance;
            }
            
            public string VocabularyPath { get; private set; }
            public uint TargetWidth { get; private set; }
            public uint TargetHeight { get; private set; }
            public bool FlipHorizontally { get; private set; }
            public bool FlipVertically { get; private set; }
            public float FocalDistance { get; private set; }
        }

        /// <summary>
        /// Set by Start and invoked by the static native callbacks below.
        /// </summary>
        private OnMarkerDetected _onMarkerDetected;
        private OnMarkerPose _onMarkerPose;
        private OnMarkerLost _onMarkerLost;

        /// <summary>
        /// Path of the last OTF the native side accepted; Destroy clears it, and LoadOTF compares
        /// against it to skip reloading.
        /// </summary>
        public string LoadedOTF { get; private set; }
        public Status TrackerStatus { get; private set; }
        public Params TrackerParams { get; private set; }

        public void Initialize(Params trackerParams)
        {
            ZenlatorNativeSDK.MarkerTracker_Initialize(trackerParams.VocabularyPath, trackerParams.TargetWidth, trackerParams.TargetHeight, trackerParams.FlipHorizontally, trackerParams.FlipVertically, trackerParams.FocalDistance);
            TrackerParams = trackerParams;
            TrackerStatus = Status.Initialized;
        }

        public void Destroy()
        {
            Debug.Log("MarkerTracker Destroy");
            LoadedOTF = null;
            TrackerStatus = Status.Uninitialized;
            ZenlatorNativeSDK.MarkerTracker_Destroy();
        }

        /// <summary>
        /// Returns false for a null or empty path, or when the status is Uninitialized or Running.
        /// When Ready with the same path, it returns true without a native call. Otherwise a native
        /// success sets Ready and records the path, and a native failure changes nothing.
        /// </summary>
        public bool LoadOTF(string otfPath)
        {
            Debug.Log($"MarkerTracker LoadOTF: {otfPath}");
            if (!string.IsNullOrEmpty(otfPath) && 
                (TrackerStatus == Status.Initialized || TrackerStatus == Status.Ready))
            {
                if (TrackerStatus == Status.Ready && string.Equals(otfPath, LoadedOTF))
                {
                    Debug.Log($"Load OTF already loaded: {otfPath}");
                    return true;
                }

                if (ZenlatorNativeSDK.MarkerTracker_LoadOTF(otfPath))
                {
                    TrackerStatus = Status.Ready;
                    LoadedOTF = otfPath;
                    Debug.Log($"Load OTF loaded: {otfPath}");
                    return true;
                }
            }
            
            return false;
        }
        
        public void ProcessFrame(ImagePtr image, int channels)
        {
            ZenlatorNativeSDK.MarkerTracker_ProcessFrame(image.Ptr, (uint)image.Width, (uint)image.Height, (ushort)channels, image.GPU);
        }
        
        public bool Start(Mode mode, OnMarkerDetected onDetected, OnMarkerPose onPose, OnMarkerLost onLost)
        {
            Debug.Log($"MarkerTracker Start: {mode}");
            _onMarkerDetected = onDetected;
            _onMarkerPose = onPose;
            _onMarkerLost = onLost;
            // Status becomes Running only on native success; on failure the handlers stay stored.
            if (ZenlatorNativeSDK.MarkerTracker_Start((uint)mode, OnMarkerDetectedNativeCallback, OnMarkerPoseNativeCallback, OnMarkerLostNativeCallback)) {
                TrackerStatus = Status.Running;
                return true;
            }

            return false;
        }
        
        public void Stop()
        {
            // Does nothing unless the status is Running, so a second call is a no-op.
            if (TrackerStatus == Status.Running) {
                ZenlatorNativeSDK.MarkerTracker_Stop();
                TrackerStatus = Status.Ready;
            }
        }
        
        /// <summary>
        /// size counts points of two doubles each, so 3 points copy 6 values; returns null when the
        /// native call fails.
        /// </summary>
        public double[] GetKeypoints()
        {
            var ptr = IntPtr.Zero;
            var size = 0;
            if (ZenlatorNativeSDK.MarkerTracker_GetKeypoints(ref ptr, ref size)) {
                var points = new double[size * 2];
                Marshal.Copy(ptr, points, 0, size * 2);
                return points;
            }

            return null;
        }
        
        /// <summary>
        /// Static so native code can keep a plain function pointer, and the attribute lets AOT
        /// builds emit it; the handler is reached through Instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(ZenlatorNativeSDK.OnMarkerDetectedNative))]
        private static void OnMarkerDetectedNativeCallback(string target, IntPtr pose, bool relocalized)
        {
            // Converts with the OpenCV fix flag set; a null pose pointer yields a zero matrix.
            Instance._onMarkerDetected.Invoke(target, NativeUtils.IntPtrToMatrix(pose, true), relocalized);
        }

        [MonoPInvokeCallback(typeof(ZenlatorNativeSDK.OnMarkerLostNative))]
        private static void OnMarkerLostNativeCallback(string target)
        {
            Instance._onMarkerLost.Invoke(target);
        }
        
        [MonoPInvokeCallback(typeof(ZenlatorNativeSDK.OnMarkerPoseNative))]
        private static void OnMarkerPoseNativeCallback(IntPtr pose)
        {
            Instance._onMarkerPose.Invoke(NativeUtils.IntPtrToMatrix(pose, true));
        }
    }
}

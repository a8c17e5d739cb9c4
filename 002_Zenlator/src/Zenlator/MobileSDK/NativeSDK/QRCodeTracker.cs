/*
 * Singleton wrapper around the native QR code tracker, shaped like the marker tracker but with no
 * file loading. Initialize goes straight to Ready, Start moves to Running on native success, Stop
 * returns to Ready, and Destroy returns to Uninitialized. Start stores the managed handlers and
 * registers static callbacks. Native detections, pose updates and losses come back through
 * Instance, with poses converted by NativeUtils.
 */
using System;
using AOT;
using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.MobileSDK.NativeSDK
{
    public class QRCodeTracker : SingletonBase<QRCodeTracker>
    {
        public delegate void OnQRCodeDetected(string content, Matrix4x4 pose, bool relocalized);
        public delegate void OnQRCodePose(Matrix4x4 pose);
        public delegate void OnQRCodeLost(string content);
        
        public enum Status {
            Uninitialized,
            Ready,
            Running
        }
        
        /// <summary>
        /// Passed to native Start as its uint value.
        /// </summary>
        public enum Mode
        {
            None = 0,
            OpticalFlow = 1,
        }
        
        public class Params
        {
            public Params(uint targetWidth, uint targetHeight, bool flipHorizontally, bool flipVertically, float focalDistance)
            {
                TargetWidth = targetWidth;
                TargetHeight = targetHeight;
                FlipHorizontally = flipHorizontally;
                FlipVertically = flipVertically;
                FocalDistance = focalDistance;
            }

            public uint TargetWidth { get; private set; }
            public uint TargetHeight { get; private set; }
            public bool FlipHorizontally { get; private set; }
            public bool FlipVertically { get; private set; }
            public float FocalDistance { get; private set; }
        }
        
        private OnQRCodeDetected _onQRCodeDetected;
        private OnQRCodePose _onQRCodePose;
        private OnQRCodeLost _onQRCodeLost;
        
        public Status TrackerStatus { get; private set; }
        public Params TrackerParams { get; private set; }

        /// <summary>
        /// Native initialize returns nothing, so the status becomes Ready unconditionally.
        /// </summary>
        public void Initialize(Params trackerParams)
        {
            ZenlatorNativeSDK.QRCodeTracker_Initialize(trackerParams.TargetWidth, trackerParams.TargetHeight, trackerParams.FlipHorizontally, trackerParams.FlipVertically, trackerParams.FocalDistance);
            TrackerParams = trackerParams;
            TrackerStatus = Status.Ready;
        }

        public void Destroy()
        {
            TrackerStatus = Status.Uninitialized;
            ZenlatorNativeSDK.QRCodeTracker_Destroy();
        }

        public void ProcessFrame(ImagePtr image, int channels)
        {
            // Width and height are cast to uint and channels to ushort for the native call.
            ZenlatorNativeSDK.QRCodeTracker_ProcessFrame(image.Ptr, (uint)image.Width, (uint)image.Height, (ushort)channels, image.GPU);
        }
        
        public bool Start(Mode mode, OnQRCodeDetected onDetected, OnQRCodePose onPose, OnQRCodeLost onLost)
        {
            _onQRCodeDetected = onDetected;
            _onQRCodePose = onPose;
            _onQRCodeLost = onLost;
            // Status becomes Running only on native success; a failure keeps the stored handlers
            // and the previous status.
            if (ZenlatorNativeSDK.QRCodeTracker_Start((uint)mode, OnQRCodeDetectedNativeCallback, OnQRCodePoseNativeCallback, OnQRCodeLostNativeCallback)) {
                TrackerStatus = Status.Running;
                return true;
            }

            return false;
        }
        
        public void Stop()
        {
            // Only a Running tracker is stopped; otherwise nothing happens.
            if (TrackerStatus == Status.Running) {
                ZenlatorNativeSDK.QRCodeTracker_Stop();
                TrackerStatus = Status.Ready;
            }
        }
        
        /// <summary>
        /// Static so native code can hold it as a function pointer under AOT; it forwards through
        /// Instance to the handler set by Start.
        /// </summary>
        [MonoPInvokeCallback(typeof(ZenlatorNativeSDK.OnQRCodeDetectedNative))]
        private static void OnQRCodeDetectedNativeCallback(string target, IntPtr pose, bool relocalized)
        {
            // The pose is converted with the OpenCV fix flag; a null pointer yields a zero matrix.
            Instance._onQRCodeDetected.Invoke(target, NativeUtils.IntPtrToMatrix(pose, true), relocalized);
        }

        [MonoPInvokeCallback(typeof(ZenlatorNativeSDK.OnQRCodeLostNative))]
        private static void OnQRCodeLostNativeCallback(string target)
        {
            Instance._onQRCodeLost.Invoke(target);
        }
        
        [MonoPInvokeCallback(typeof(ZenlatorNativeSDK.OnQRCodePoseNative))]
        private static void OnQRCodePoseNativeCallback(IntPtr pose)
        {
            Instance._onQRCodePose.Invoke(NativeUtils.IntPtrToMatrix(pose, true));
        }
    }
}

/*
 * Declares the P/Invoke entry points of the native tracking library and the delegate types it
 * calls back with. The marker and QR tracker functions share one lifecycle: initialize, process
 * frames, start with three callbacks, stop and destroy. The marker tracker adds OTF loading and
 * keypoint readout. SetDebugCallback registers a log hook.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlator.MobileSDK.NativeSDK
{
    public class ZenlatorNativeSDK
    {
        /// <summary>
        /// Library name shared by every import below.
        /// </summary>
        private const string DllImport = "zenlator_native_sdk";
        
        // Callbacks
        public delegate void DebugCallbackNative(string message);
        
        /// <summary>
        /// The pose arrives as a pointer to 16 doubles, which the wrappers read with
        /// NativeUtils.IntPtrToMatrix.
        /// </summary>
        public delegate void OnMarkerDetectedNative(string marker, IntPtr pose, bool relocalized);
        public delegate void OnMarkerPoseNative(IntPtr pose);
        public delegate void OnMarkerLostNative(string marker);
        public delegate void OnQRCodeDetectedNative(string content, IntPtr pose, bool relocalized);
        public delegate void OnQRCodePoseNative(IntPtr pose);
        public delegate void OnQRCodeLostNative(string content);
        
        // Marker Tracker
        [DllImport(DllImport, EntryPoint = "MarkerTracker_Initialize")]
        public static extern void MarkerTracker_Initialize(string vocabularyPath, uint targetWidth, uint targetHeight, bool flipFramesH, bool flipFramesV, double focalDistance);
        
        [DllImport(DllImport, EntryPoint = "MarkerTracker_Destroy")]
        public static extern void MarkerTracker_Destroy();
        
        /// <summary>
        /// With no MarshalAs attribute, the bool return marshals as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(DllImport, EntryPoint = "MarkerTracker_LoadOTF")]
        public static extern bool MarkerTracker_LoadOTF(string otfPath);
        
        /// <summary>
        /// width, height and channels describe the pixel layout behind frame.
        /// </summary>
        [DllImport(DllImport, EntryPoint = "MarkerTracker_ProcessFrame")]
        public static extern void MarkerTracker_ProcessFrame(IntPtr frame, uint width, uint height, ushort channels, bool gpu);

        [DllImport(DllImport, EntryPoint = "MarkerTracker_Start")]
        public static extern bool MarkerTracker_Start(uint mode, OnMarkerDetectedNative onDetected, OnMarkerPoseNative onPose, OnMarkerLostNative onLost);

        [DllImport(DllImport, EntryPoint = "MarkerTracker_Stop")]
        public static extern void MarkerTracker_Stop();
        
        /// <summary>
        /// On success, address points to native memory holding size pairs of doubles, which
        /// MarkerTracker copies out.
        /// </summary>
        [DllImport(DllImport, EntryPoint = "MarkerTracker_GetKeypoints")]
        public static extern bool MarkerTracker_GetKeypoints(ref IntPtr address, ref int size);
        
        // QRCode Tracker
        [DllImport(DllImport, EntryPoint = "QRCodeTracker_Initialize")]
        public static extern void QRCodeTracker_Initialize(uint targetWidth, uint targetHeight, bool flipFramesH, bool flipFramesV, double focalDistance);
        
        [DllImport(DllImport, EntryPoint = "QRCodeTracker_Destroy")]
        public static extern void QRCodeTracker_Destroy();
        
        [DllImport(DllImport, EntryPoint = "QRCodeTracker_ProcessFrame")]
        public static extern void QRCodeTracker_ProcessFrame(IntPtr frame, uint width, uint height, ushort channels, bool gpu);
        
        [DllImport(DllImport, EntryPoint = "QRCodeTracker_Start")]
        public static extern bool QRCodeTracker_Start(uint mode, OnQRCodeDetectedNative onDetected, OnQRCodePoseNative onPose, OnQRCodeLostNative onLost);
        
        [DllImport(DllImport, EntryPoint = "QRCodeTracker_Stop")]
        public static extern void QRCodeTracker_Stop();
        
        // Debug
        [DllImport(DllImport, EntryPoint = "SetDebugCallback")]
        public static extern void SetDebugCallback(DebugCallbackNative callback);
    }
}

/*
 * Reads 16 doubles from native memory and converts them to a Matrix4x4 with FromArray, optionally
 * applying the OpenCV fix; a null pointer gives Matrix4x4.zero.
 */
using System;
using System.Runtime.InteropServices;
using Zenlator.SDK.Util;
using UnityEngine;
using UnityEngine.XR.ARSubsystems;

namespace Zenlator.MobileSDK.NativeSDK
{
    public class NativeUtils
    {
        public static Matrix4x4 IntPtrToMatrix(IntPtr ptr, bool fixOpencv) {
            if (ptr == IntPtr.Zero) return Matrix4x4.zero;
            
            var mat = new double[16];
            Marshal.Copy(ptr, mat, 0, 16);
            return mat.FromArray(fixOpencv);
        }
    }
}

/*
 * Declares the managed handler for sensor fingerprint requests and a native stdcall callback type
 * taking a cookie and argument pointer.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

namespace Microsoft.Azure.SpatialAnchors
{
    public delegate void UpdatedSensorFingerprintRequiredDelegate( object sender, SensorFingerprintEventArgs args );

    [UnmanagedFunctionPointer( CallingConvention.StdCall )]
    internal delegate void UpdatedSensorFingerprintRequiredDelegateNative(UInt64 cookie, IntPtr args);
}

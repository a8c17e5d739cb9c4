using System;
using System.Runtime.InteropServices;
using AOT;

namespace Microsoft.Azure.SpatialAnchors
{
    /// <summary>
    /// Public managed form of the debug log callback; the native counterpart below delivers the
    /// same event through a cookie and a raw pointer.
    /// </summary>
    public delegate void OnLogDebugDelegate(object sender, OnLogDebugEventArgs args);

    //the args are actually a struct Pointer
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void OnLogDebugDelegateNative(UInt64 cookie, IntPtr args);
}

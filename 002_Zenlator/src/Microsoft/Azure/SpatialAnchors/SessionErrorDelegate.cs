/*
 * Declares the managed session error handler and its stdcall native counterpart, which takes a
 * cookie and argument pointer.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

namespace Microsoft.Azure.SpatialAnchors
{
    public delegate void SessionErrorDelegate(object sender, SessionErrorEventArgs args);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void SessionErrorDelegateNative(UInt64 cookie, IntPtr args);
}

/*
 * Pairs the managed session update handler with a native callback type receiving a 64-bit cookie
 * and raw argument pointer.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

namespace Microsoft.Azure.SpatialAnchors
{
    public delegate void SessionUpdatedDelegate( object sender, SessionUpdatedEventArgs args );

    [UnmanagedFunctionPointer( CallingConvention.StdCall )]
    internal delegate void SessionUpdatedDelegateNative(UInt64 cookie, IntPtr args);
}

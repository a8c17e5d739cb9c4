/*
 * Pairs the managed token request handler with a native stdcall callback type taking a 64-bit
 * cookie and argument pointer.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

namespace Microsoft.Azure.SpatialAnchors
{
    public delegate void TokenRequiredDelegate( object sender, TokenRequiredEventArgs args );

    [UnmanagedFunctionPointer( CallingConvention.StdCall )]
    internal delegate void TokenRequiredDelegateNative(UInt64 cookie, IntPtr args);
}

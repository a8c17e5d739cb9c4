/*
 * Holds two raw pointers, kept in declared order by sequential layout when the struct is
 * marshalled.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;


namespace Microsoft.Azure.SpatialAnchors.Unity
{
    [StructLayout(LayoutKind.Sequential)] 
    internal struct UnityPointer
    {
        public IntPtr UnityInternal;
        public IntPtr platformPointer;
    }
}

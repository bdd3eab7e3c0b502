/*
 * Owns one CoreFoundation reference and calls CFRelease on it when disposed or finalized.
 */
namespace Unity.Licensing.Platform.MacOS.Interop;

using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal sealed class SafeCFHandle : SafeHandle
{
    /// <summary>
    /// The parameterless constructor lets the interop marshaller build the handle for CF objects
    /// returned by native calls.
    /// </summary>
    public SafeCFHandle() : base(IntPtr.Zero, ownsHandle: true)
    {
    }

    internal SafeCFHandle(IntPtr ptr) : base(IntPtr.Zero, ownsHandle: true)
    {
        this.SetHandle(ptr);
    }

    protected override bool ReleaseHandle()
    {
        CoreFoundation.CFRelease(this.handle);
        return true;
    }

    public override bool IsInvalid => this.handle == IntPtr.Zero;
}

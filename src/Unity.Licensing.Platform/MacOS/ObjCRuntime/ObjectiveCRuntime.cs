/*
 * Binds Objective-C runtime functions for sending messages, looking up classes and registering
 * selectors. Selector.GetHandle copies a managed name into a UTF-8 buffer, registers it, and frees
 * the buffer in a finally block.
 */
namespace Unity.Licensing.Platform.MacOS.ObjCRuntime;

using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

[SupportedOSPlatform("macOS")]
internal static partial class ObjectiveCRuntime
{
    /// <summary>
    /// This signature fits only selectors that take no arguments and return a pointer-sized value.
    /// </summary>
    [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    public static extern IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector);

    [LibraryImport("/usr/lib/libobjc.A.dylib", StringMarshalling = StringMarshalling.Utf8)]
    public static partial IntPtr objc_getClass(string className);

    [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "sel_registerName")]
    public static extern IntPtr sel_registerName(IntPtr selectorName);
}

[SupportedOSPlatform("macOS")]
public struct Selector
{
    public static IntPtr GetHandle(string name)
    {
        var mem = Marshal.StringToCoTaskMemUTF8(name);
        try
        {
            return ObjectiveCRuntime.sel_registerName(mem);
        }
        finally
        {
            Marshal.FreeCoTaskMem(mem);
        }
    }
}

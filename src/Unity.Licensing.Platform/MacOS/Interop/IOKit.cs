/*
 * Declares IOKit registry imports plus zero constants used as the default master port and
 * allocator arguments.
 */
namespace Unity.Licensing.Platform.MacOS.Interop;

using System;
using System.Runtime.InteropServices;

internal static partial class IOKit
{
    [LibraryImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
    internal static partial int IOObjectRelease(IntPtr obj);

    [LibraryImport("/System/Library/Frameworks/IOKit.framework/IOKit", StringMarshalling = StringMarshalling.Utf8)]
    internal static partial IntPtr IORegistryEntryFromPath(IntPtr masterPort, string path);

    /// <summary>
    /// The property comes back in a SafeCFHandle, so CFRelease runs on dispose; key is a raw
    /// CFString pointer.
    /// </summary>
    [LibraryImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
    internal static partial SafeCFHandle IORegistryEntryCreateCFProperty(IntPtr entry, IntPtr key, IntPtr allocator, int options);

    internal const IntPtr kIOMasterPortDefault = 0;
    internal const IntPtr kCFAllocatorDefault = 0;
}

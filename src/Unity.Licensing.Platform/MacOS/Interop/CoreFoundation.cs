/*
 * Declares CoreFoundation imports and converts between managed strings and CFString objects.
 * CFStringToString first asks for a direct UTF-8 C string pointer. If CoreFoundation can't supply
 * one, it copies the string into a UTF-8 CFData buffer and decodes those bytes. CF objects
 * returned here come back as SafeCFHandle, which releases them with CFRelease.
 */
namespace Unity.Licensing.Platform.MacOS.Interop;

using System;
using System.Runtime.InteropServices;

internal static partial class CoreFoundation
{
    /// <summary>
    /// Numeric CFStringEncoding values passed to CoreFoundation; only the UTF-8 member is used in
    /// this class.
    /// </summary>
    private enum CFStringBuiltInEncodings : uint
    {
        kCFStringEncodingMacRoman = 0,
        kCFStringEncodingWindowsLatin1 = 0x0500,
        kCFStringEncodingISOLatin1 = 0x0201,
        kCFStringEncodingNextStepLatin = 0x0B01,
        kCFStringEncodingASCII = 0x0600,
        kCFStringEncodingUnicode = 0x0100,
        kCFStringEncodingUTF8 = 0x08000100,
        kCFStringEncodingNonLossyASCII = 0x0BFF,
        kCFStringEncodingUTF16 = 0x0100,
        kCFStringEncodingUTF16BE = 0x10000100,
        kCFStringEncodingUTF16LE = 0x14000100,
        kCFStringEncodingUTF32 = 0x0c000100,
        kCFStringEncodingUTF32BE = 0x18000100,
        kCFStringEncodingUTF32LE = 0x1c000100
    }

    [LibraryImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    internal static partial void CFRelease(IntPtr ptr);

    [LibraryImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    private static unsafe partial byte* CFDataGetBytePtr(SafeCFHandle cfData);

    [LibraryImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    private static partial nint CFDataGetLength(SafeCFHandle cfData);

    [LibraryImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    private static partial nint CFStringGetCStringPtr(SafeCFHandle cfString, CFStringBuiltInEncodings encoding);

    [LibraryImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    private static partial SafeCFHandle CFStringCreateExternalRepresentation(
        nint alloc, SafeCFHandle theString, CFStringBuiltInEncodings encoding, byte lossByte);

    internal static unsafe string CFStringToString(SafeCFHandle cfString)
    {
        // CoreFoundation returns a zero pointer when its internal storage can't be handed out as
        // UTF-8, so this is only a fast path.
        var ptr = CFStringGetCStringPtr(cfString, CFStringBuiltInEncodings.kCFStringEncodingUTF8);
        if (ptr != IntPtr.Zero)
        {
            return Marshal.PtrToStringUTF8(ptr);
        }

        // Allocator zero selects the default allocator; the CFData is released when data is
        // disposed as the method exits.
        using var data = CFStringCreateExternalRepresentation(
            IntPtr.Zero, cfString, CFStringBuiltInEncodings.kCFStringEncodingUTF8, 0);

        var addedRef = false;
        try
        {
            // The manual reference keeps the CFData alive while its raw byte pointer is read and
            // decoded; the finally block drops the reference only if it was taken.
            data.DangerousAddRef(ref addedRef);
            return System.Text.Encoding.UTF8.GetString(
                CFDataGetBytePtr(data), CFDataGetLength(data).ToInt32());
        }
        finally
        {
            if (addedRef)
            {
                data.DangerousRelease();
            }
        }
    }

    [LibraryImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", StringMarshalling = StringMarshalling.Utf8)]
    private static partial SafeCFHandle CFStringCreateWithCString(IntPtr allocator, string str, CFStringBuiltInEncodings encoding);

    /// <summary>
    /// Uses the default allocator; the caller owns the new CFString and releases it by disposing
    /// the handle.
    /// </summary>
    internal static SafeCFHandle CFStringCreateWithCString(string str)
    {
        return CFStringCreateWithCString(IntPtr.Zero, str, CFStringBuiltInEncodings.kCFStringEncodingUTF8);
    }
}

/*
 * Wraps a raw NSString pointer without owning it, converts back to IntPtr implicitly, and fetches
 * its UTF-8 C string by message send.
 */
namespace Unity.Licensing.Platform.MacOS.Foundation;

using Unity.Licensing.Platform.MacOS.ObjCRuntime;
using System;
using System.Runtime.Versioning;

[SupportedOSPlatform("macOS")]
public readonly struct NSString
{
    readonly IntPtr m_NativePtr;

    private const string k_Utf8String = "UTF8String";

    public static implicit operator IntPtr(NSString obj) => obj.m_NativePtr;

    public NSString(IntPtr ptr)
    {
        this.m_NativePtr = ptr;
    }

    /// <summary>
    /// Each read registers the selector again and sends a new message.
    /// </summary>
    public IntPtr Utf8String => ObjectiveCRuntime.IntPtr_objc_msgSend(this.m_NativePtr, Selector.GetHandle(k_Utf8String));
}

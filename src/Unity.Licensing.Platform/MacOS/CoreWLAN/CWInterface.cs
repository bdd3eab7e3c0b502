/*
 * Reads string properties from a native Objective-C CWInterface object held as a raw pointer. Each
 * property sends a no-argument selector, wraps the returned object as an NSString, asks it for its
 * UTF-8 C string and copies that into a managed string.
 */
namespace Unity.Licensing.Platform.MacOS.CoreWLAN;

using Unity.Licensing.Platform.MacOS.Foundation;
using Unity.Licensing.Platform.MacOS.ObjCRuntime;
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

[SupportedOSPlatform("macOS")]
public class CWInterface
{
    readonly IntPtr m_Instance;

    public CWInterface(IntPtr instance)
    {
        this.m_Instance = instance;
    }

    public string HardwareAddress
    {
        get
        {
            return this.GetUtf8StringFromSelector(CWInterfaceSelectorNames.HardwareAddress);
        }
    }

    public string InterfaceName
    {
        get
        {
            return this.GetUtf8StringFromSelector(CWInterfaceSelectorNames.InterfaceName);
        }
    }

    private string GetUtf8StringFromSelector(string selectorName)
    {
        // A zero instance yields null without sending any message.
        if (this.m_Instance == IntPtr.Zero)
        {
            return null;
        }
        var nsString = new NSString(ObjectiveCRuntime.IntPtr_objc_msgSend(this.m_Instance, Selector.GetHandle(selectorName)));
        // A nil result gives a zero pointer here, which PtrToStringUTF8 turns into null.
        return Marshal.PtrToStringUTF8(nsString.Utf8String);
    }
}

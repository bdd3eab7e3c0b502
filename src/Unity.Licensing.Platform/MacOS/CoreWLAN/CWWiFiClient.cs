/*
 * Wraps the CoreWLAN shared Wi-Fi client through the Objective-C runtime. Construction looks up
 * the class, asks it for its shared instance, then wraps that instance's interface object for
 * callers.
 */
using System;
using System.Runtime.Versioning;
using Unity.Licensing.Platform.MacOS.ObjCRuntime;

namespace Unity.Licensing.Platform.MacOS.CoreWLAN
{
    [SupportedOSPlatform("macOS")]
    public class CWWiFiClient
    {
        public CWWiFiClient()
        {
            var CWWiFiClient_class = ObjectiveCRuntime.objc_getClass("CWWiFiClient");
            // A zero class handle means the runtime has no class by that name, so construction
            // stops before any message is sent.
            if (CWWiFiClient_class == IntPtr.Zero)
            {
                throw new Exception("Unable to load CWWiFiClient class. It might be that CoreWLAN library isn't loaded.");
            }
            var CWWiFiClient_handle = ObjectiveCRuntime.IntPtr_objc_msgSend(CWWiFiClient_class, Selector.GetHandle("sharedWiFiClient"));
            if (CWWiFiClient_handle == IntPtr.Zero)
            {
                throw new Exception("Unable to get sharedWiFiClient instance.");
            }
            var CWInterface_handle = ObjectiveCRuntime.IntPtr_objc_msgSend(CWWiFiClient_handle, Selector.GetHandle("interface"));
            Interface = new CWInterface(CWInterface_handle);
        }

        public CWInterface Interface { get; }
    }
}

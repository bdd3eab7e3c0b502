/*
 * Returns the Wi-Fi interface's hardware address, keeping CoreWLAN loaded only for the lookup, or
 * null when the client reports no interface.
 */
namespace Unity.Licensing.Platform.MacOS
{
    using Unity.Licensing.Platform.MacOS.CoreWLAN;
    using System.Runtime.Versioning;

    [SupportedOSPlatform("MacOS")]
    public class MacOsCoreWlanService : IMacOsCoreWlanService
    {
        public string GetMacAddress()
        {
            using (FrameworkLoaderFactory.LinkCoreWlan())
            {
                var client = new CWWiFiClient();
                return client.Interface?.HardwareAddress;
            }
        }
    }
}

/*
 * Selector names sent to a CWInterface object to read its address and name.
 */
namespace Unity.Licensing.Platform.MacOS.CoreWLAN;

internal class CWInterfaceSelectorNames
{
    public const string HardwareAddress = "hardwareAddress";
    public const string InterfaceName = "interfaceName";
}

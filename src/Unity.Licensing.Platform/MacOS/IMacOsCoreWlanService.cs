namespace Unity.Licensing.Platform.MacOS
{
    public interface IMacOsCoreWlanService
    {
        /// <summary>
        /// The hardware (MAC) address of this Mac's Wi-Fi interface.
        /// </summary>
        string GetMacAddress();
    }
}

namespace Unity.Licensing.Platform
{
    /// <summary>
    /// One instance is shared by every caller and created when the class is first used.
    /// </summary>
    public static class PlatformHelper
    {
        /// <summary>
        /// The runtime information of this process.
        /// </summary>
        public static IRuntimeInfo RuntimeInfo { get; } = new RuntimeInfo();
    }
}

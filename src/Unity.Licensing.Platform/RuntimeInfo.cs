/*
 * Answers which operating system this process runs on, along with its description and its runtime
 * identifier.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Unity.Licensing.Platform
{
    /// <summary>
    /// RuntimeInfo
    /// The operating system and runtime this process runs on.
    /// </summary>
    public class RuntimeInfo : IRuntimeInfo
    {
        /// <summary>
        /// The guard attributes let the platform analyzer treat code behind a true check as running
        /// on that platform.
        /// </summary>
        [SupportedOSPlatformGuard("Windows")]
        public bool IsWindows => OperatingSystem.IsWindows();

        [SupportedOSPlatformGuard("MacOS")]
        public bool IsOSX => OperatingSystem.IsMacOS();

        [SupportedOSPlatformGuard("Linux")]
        public bool IsLinux => OperatingSystem.IsLinux();

        public bool IsWindows10OrGreater => OperatingSystem.IsWindowsVersionAtLeast(10);

        public string OSVersion => RuntimeInformation.OSDescription;

        public string RuntimeIdentifier => RuntimeInformation.RuntimeIdentifier;
    }
}

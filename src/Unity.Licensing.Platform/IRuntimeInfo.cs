using System.Runtime.Versioning;

namespace Unity.Licensing.Platform
{
    public interface IRuntimeInfo
    {
        /// <summary>
        /// These guard attributes let the platform analyzer treat code behind a true check as
        /// running on that OS.
        /// </summary>
        [SupportedOSPlatformGuard("Windows")]
        bool IsWindows { get; }

        [SupportedOSPlatformGuard("MacOS")]
        bool IsOSX { get; }
        
        [SupportedOSPlatformGuard("Linux")]
        bool IsLinux { get; }

        /// <summary>
        /// Returns true if the OS version is Windows 10 or greater
        /// </summary>
        bool IsWindows10OrGreater { get; }

        string OSVersion { get; }

        string RuntimeIdentifier { get; }
    }
}

/*
 * Resolves, once per process through the static constructor, the directories the licensing code
 * uses: a machine-wide common directory, a per-user directory, a log directory, an extra Linux
 * common path and the Hub user folder. Each base directory comes from an environment variable when
 * set, otherwise from a per-platform default, and the common, user and log setters write the value
 * back to that variable. Derived members such as LicensePaths and GlobalUnityLicensesFolderPath
 * combine these values on each read and branch on PlatformHelper.RuntimeInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Unity.Licensing.Platform.FileSystem
{
    public static class UnityPaths
    {
        public const string HubConfigFolderName = "UnityHub";
        public const string LicensesFolderName = "licenses";
        public const string DelegationsFolderName = "delegations";
        public const string ConfigFolderName = "config";
        public const string ServicesConfigFileName = "services-config.json";
        public const string UserServicesConfigFileName = "user-services-config.json";

        /// <summary>
        /// Runs Initialize before the first member access, so every getter sees resolved paths.
        /// </summary>
        static UnityPaths()
        {
            Initialize();
        }

        private static string m_CommonDirectory;
        public static string UnityCommonDirectory
        {
            get => m_CommonDirectory;
            // Writing the environment variable means a later Initialize call, and processes
            // started afterwards that inherit the environment, read this value back instead of the
            // default.
            internal set
            {
                m_CommonDirectory = value;
                Environment.SetEnvironmentVariable("UNITY_COMMON_DIR", m_CommonDirectory);
            }
        }

        private static string m_UserDirectory;
        public static string UnityUserDirectory
        {
            get => m_UserDirectory;
            internal set
            {
                m_UserDirectory = value;
                Environment.SetEnvironmentVariable("UNITY_USER_DIR", m_UserDirectory);
            }
        }

        private static string m_LogfileDirectory;
        public static string LogfileDirectory
        {
            get => m_LogfileDirectory;
            internal set
            {
                m_LogfileDirectory = value;
                Environment.SetEnvironmentVariable("UNITY_LOGS_DIR", m_LogfileDirectory);
            }
        }

        /// <summary>
        /// Services config path under the common config folder; on Linux Initialize points it at
        /// the extra Linux common path instead.
        /// </summary>
        public static string ServicesConfigurationFile { get; internal set; }

        /// <summary>
        /// Unlike the three directories above, this value is not written back to an environment
        /// variable.
        /// </summary>
        public static string LinuxExtraCommonPath { get; internal set; }

        /// <summary>
        /// Example: for "staging" this yields &lt;user dir&gt;/config/staging.json.
        /// </summary>
        public static string GetCachedRemoteServicesConfigurationFilePath(string currentEnvironment = CloudEnvironmentName.Production)
        {
            return Path.Combine(UnityUserDirectory, ConfigFolderName, currentEnvironment + ".json");
        }

        public static string HubUserDirectory { get; internal set; }

        public static string UlfLicensePath => Path.Combine(UnityCommonDirectory, "Unity_lic.ulf");

        /// <summary>
        /// A new set is built on every read, and the HashSet drops duplicates, so if the user and
        /// common directories are the same path it appears once; on Linux three candidates are
        /// collected, elsewhere two.
        /// </summary>
        public static IEnumerable<string> LicensePaths
        {
            get
            {
                HashSet<string> paths = new HashSet<string>() { UnityUserDirectory };
                if (PlatformHelper.RuntimeInfo.IsLinux)
                    paths.Add(LinuxExtraCommonPath);
                paths.Add(UnityCommonDirectory);
                return paths;
            }
        }
        public static string GlobalUnityLicensesFolderPath
        {
            get
            {
                // On Linux licenses live under the extra common path, e.g.
                // <CommonApplicationData>/unity3d/licenses when UNITY_LINUX_COMMON_DIR is unset;
                // elsewhere under the common directory.
                return Path.Combine(PlatformHelper.RuntimeInfo.IsLinux ? LinuxExtraCommonPath : UnityCommonDirectory, LicensesFolderName);
            }
        }

        /// <summary>
        /// One delegations folder per license path, e.g. &lt;user dir&gt;/licenses/delegations.
        /// </summary>
        public static IEnumerable<string> LicenseDelegationPaths => LicensePaths.Select(lp => Path.Combine(lp, LicensesFolderName, DelegationsFolderName));

        /// <summary>
        /// Order matters: the log directory falls back to the user directory, so that must be
        /// resolved first, and the Linux services path below needs LinuxExtraCommonPath.
        /// </summary>
        internal static void Initialize()
        {
            InitializeUnityCommonDirectory();
            InitializeUnityUserDirectory();
            InitializeLogsDirectory();
            InitializeLinuxUnityCommonDirectory();
            ServicesConfigurationFile = Path.Combine(UnityCommonDirectory, ConfigFolderName, ServicesConfigFileName);
            // Default Hub folder, replaced below on macOS and Linux.
            HubUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                HubConfigFolderName);

            if (PlatformHelper.RuntimeInfo.IsOSX)
            {
                HubUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Library", "Application Support", HubConfigFolderName);
            }
            else if (PlatformHelper.RuntimeInfo.IsLinux)
            {
                ServicesConfigurationFile = Path.Combine(LinuxExtraCommonPath, ConfigFolderName, ServicesConfigFileName);
                // SpecialFolderOption.Create has the runtime create the folder if it is missing.
                HubUserDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                        Environment.SpecialFolderOption.Create),
                    HubConfigFolderName);
            }
        }

        private static void InitializeLinuxUnityCommonDirectory()
        {
            // Whitespace-only values count as unset and fall back to the default.
            LinuxExtraCommonPath = Environment.GetEnvironmentVariable("UNITY_LINUX_COMMON_DIR");
            if (!string.IsNullOrWhiteSpace(LinuxExtraCommonPath))
            {
                return;
            }

            LinuxExtraCommonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "unity3d");
        }

        private static void InitializeUnityCommonDirectory()
        {
            UnityCommonDirectory = Environment.GetEnvironmentVariable("UNITY_COMMON_DIR");
            if (!string.IsNullOrWhiteSpace(UnityCommonDirectory))
            {
                return;
            }

            // The Windows default is assigned first and then replaced on macOS or Linux.
            UnityCommonDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Unity");

            if (PlatformHelper.RuntimeInfo.IsOSX)
            {
                // On macOS the common directory is the system-wide /Library/Application
                // Support/Unity, not a per-user folder.
                UnityCommonDirectory = Path.Combine("/", "Library", "Application Support", "Unity");
            }
            else if (PlatformHelper.RuntimeInfo.IsLinux)
            {
                UnityCommonDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "Unity");
            }
        }

        private static void InitializeUnityUserDirectory()
        {
            UnityUserDirectory = Environment.GetEnvironmentVariable("UNITY_USER_DIR");
            if (!string.IsNullOrWhiteSpace(UnityUserDirectory))
            {
                return;
            }

            UnityUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Unity");

            if (PlatformHelper.RuntimeInfo.IsOSX)
            {
                UnityUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Unity");
            }
            else if (PlatformHelper.RuntimeInfo.IsLinux)
            {
                UnityUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "Unity");
            }
        }

        private static void InitializeLogsDirectory()
        {
            LogfileDirectory = Environment.GetEnvironmentVariable("UNITY_LOGS_DIR");
            if (!string.IsNullOrWhiteSpace(LogfileDirectory))
            {
                return;
            }

            // Logs default to the user directory, except on macOS where they go to
            // ~/Library/Logs/Unity.
            LogfileDirectory = UnityUserDirectory;

            if (PlatformHelper.RuntimeInfo.IsOSX)
            {
                LogfileDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Logs", "Unity");
            }
        }

        public static string GetMutexPath(string mutexName)
        {
            // Empty names are rejected as well as null, both with ArgumentNullException; a
            // whitespace name passes.
            if (string.IsNullOrEmpty(mutexName))
            {
                throw new ArgumentNullException(nameof(mutexName));
            }

            // Example with '/' as separator: "/locks/lic/" trims to "locks/lic" and becomes
            // "locks.lic", returned as Global\locks.lic.
            string mutexPath = mutexName.Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '.');

            return @"Global\" + mutexPath;
        }
    }
}

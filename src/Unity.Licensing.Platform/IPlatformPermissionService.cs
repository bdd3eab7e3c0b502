using System.Runtime.Versioning;

namespace Unity.Licensing.Platform
{
    public interface IPlatformPermissionService
    {
        /// <summary>
        /// Assigns directory ownership to the owner of the user launching the application (working process owner),
        /// typically needed after changing directory ownership to root by the unityhub_updater executable
        /// </summary>
        /// <param name="directoryToUpdate"> Full path of the directory to update, all paths must be NULL-terminated(*nix platforms only) </param>
        /// <return> Success: 0, Failure: errno</return>
        public int? DropDirectoryOwnership(string directoryToUpdate);

        /// <summary>
        /// Check whether the current user has access to the directory described by pathname.
        /// </summary>
        /// <param name="pathname"> Absolute path </param>
        /// <param name="mode">File accessibility check type.</param>
        /// <returns>0 if successful, -1 on failure. </returns>
        public int CheckPosixFileAccess(string pathname, int mode);

        /// <summary>
        /// Create a directory with full access for apps in all user_groups on macos
        /// </summary>
        /// <param name="path"> Path of directory to be created</param>
        /// <returns> 0 success error code failed </returns>
        [SupportedOSPlatform("MacOS")]
        public int OsxCreateLicenseDirectoryWithAccess(string path);

        /// <summary>
        /// Execute command with root privilege (will prompt root password)
        /// </summary>
        /// <param name="binPath"> Binary path of the command to be executed</param>
        /// <param name="arguments"> Arguments for running the command </param>
        /// <returns> execute return code</returns>
        [SupportedOSPlatform("MacOS")]
        public int OsxExecuteWithPrivilege(string binPath, string[] arguments);
    }
}

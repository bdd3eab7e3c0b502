/*
 * Makes sure a file or folder exists with the permissions a PermissionCommand describes, falling
 * back to elevated operations when the normal ones are refused. The combined entry point resolves
 * the full path and handles the parent folder first, then the file only if that succeeds. Each
 * single-path method gets a fresh helper from the factory and passes HandlePermission five kinds
 * of callback: existence test, plain create, plain set, elevated set and elevated create. Only
 * UnauthorizedAccessException leads to elevation, and only when NeedToAskElevatedPermission
 * agrees; otherwise the refusal is swallowed and reported as Ok.
 */
using Microsoft.Extensions.Logging;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform.FileSystem;

namespace Unity.Licensing.Platform.Permissions
{
    /// <summary>
    /// PermissionService
    /// Class in charge of setting the permissions of a file or a folder.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        private readonly IFileSystem m_FileSystem;
        private readonly ILogger<PermissionService> m_Logger;
        private readonly IPermissionHelperFactory m_PermissionHelperFactory;
        public const string ErrorUserCancelled = "User cancelled elevated permission request";

        public PermissionService(IFileSystem fileSystem, IPermissionHelperFactory permissionHelperFactory, ILogger<PermissionService> logger)
        {
            m_FileSystem = fileSystem;
            m_Logger = logger;
            m_PermissionHelperFactory = permissionHelperFactory;
        }

        public Result EnsureFileAndFolderExistWithPermission(string path, PermissionCommand command)
        {
            // Resolving first anchors a relative path to the current directory, so the folder step
            // and the file step work on the same absolute location.
            var filePath = Path.GetFullPath(path);
            var folderPath = Path.GetDirectoryName(filePath);
            m_Logger.LogInformation("Ensuring path with permissions: {FullPath}", filePath);
            // OnSuccess runs the file step only when the folder step returned Ok; a failed folder
            // result is returned unchanged.
            return EnsureFolderWithPermission(folderPath!, command)
                .OnSuccess(() => EnsureFileWithPermission(filePath, command));
        }

        public Result EnsureFolderWithPermission(string folderPath, PermissionCommand command)
        {
            // A new helper per call; the factory casts the command, so it must be the subclass for
            // the running platform.
            var helper = m_PermissionHelperFactory.Create(command);

            return HandlePermission(() => NeedToAskElevatedPermission(folderPath, command.OnlyAskElevatedPrivilegeIfCannotWrite),
                    () => m_FileSystem.DirectoryExists(folderPath),
                    () => m_FileSystem.CreateDirectory(folderPath),
                    () => helper.SetFolderPermissions(folderPath),
                    () => helper.SetFolderPermissionWithElevatedPermissions(folderPath),
                    () => helper.CreateFolderWithElevatedPermissions(folderPath))
                .OnFailure(x => { m_Logger.LogWarning("Couldn't create or set permission on folder: {}", folderPath); });
        }

        public Result EnsureFileWithPermission(string filePath, PermissionCommand command)
        {
            var helper = m_PermissionHelperFactory.Create(command);

            return HandlePermission(() =>
                    NeedToAskElevatedPermission(filePath, command.OnlyAskElevatedPrivilegeIfCannotWrite),
                    () => m_FileSystem.FileExists(filePath),
                    () => m_FileSystem.CreateFile(filePath),
                    () => helper.SetFilePermissions(filePath),
                    () => helper.SetFilePermissionWithElevatedPermissions(filePath),
                    () => helper.CreateFileWithElevatedPermissions(filePath))
                .OnFailure(x => { m_Logger.LogWarning("Couldn't create or set permission on file: {}", filePath); });
        }

        /// <summary>
        /// If the target exists, only its permission is set; otherwise it is created and then set.
        /// The elevation test is a callback, so the write check runs only after a refusal.
        /// Exceptions other than UnauthorizedAccessException are not caught and reach the caller.
        /// </summary>
        private static Result HandlePermission(
            Func<bool> shouldAskForElevatedPermission,
            Func<bool> checkIfExist,
            Action create,
            Action setPermission,
            Func<Result> setPermissionWithElevatedPermission,
            Func<Result> createWithElevatedPermission)
        {
            if (checkIfExist.Invoke())
            {
                try
                {
                    setPermission.Invoke();
                    return Result.Ok();
                }
                catch (UnauthorizedAccessException)
                {
                    // When no elevation is needed, the refusal counts as success, so an Ok result
                    // does not prove the permissions were applied.
                    if (shouldAskForElevatedPermission.Invoke())
                        return setPermissionWithElevatedPermission();
                    return Result.Ok();
                }
            }

            try
            {
                // A refusal from either the create or the set step lands in the same catch, so the
                // elevated path starts with the elevated create even when only the set step was
                // refused.
                create.Invoke();
                setPermission.Invoke();
                return Result.Ok();
            }
            catch (UnauthorizedAccessException)
            {
                return shouldAskForElevatedPermission.Invoke()
                    ? createWithElevatedPermission.Invoke().OnSuccess(() =>
                    {
                        try
                        {
                            // After an elevated create, the normal set is tried first, and the
                            // elevated set is used only if that is refused too; a failed elevated
                            // create skips both.
                            setPermission.Invoke();
                            return Result.Ok();
                        }
                        catch (UnauthorizedAccessException)
                        {
                            return setPermissionWithElevatedPermission();
                        }
                    })
                    : Result.Ok();
            }
        }

        /// <summary>
        /// NeedToAskElevatedPermission
        /// If permission was set as we need to try at least once for setting permission.
        /// If asking elevate privilege only if can't write is set, then we only need to ask elevate permissions
        /// if we can't write.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="onlyAskElevatedPrivilegeIfCannotWrite"></param>
        /// <returns></returns>
        private bool NeedToAskElevatedPermission(string filePath, bool onlyAskElevatedPrivilegeIfCannotWrite)
        {
            // Example: with the flag false the result is true and no write check runs; with it
            // true, a writable path gives false and an unwritable one gives true.
            return !onlyAskElevatedPrivilegeIfCannotWrite ||
                   !m_FileSystem.HasAuthorizationToWriteToPath(filePath);
        }
    }
}

using Unity.Licensing.Infrastructure;

namespace Unity.Licensing.Platform.Permissions
{
    /// <summary>
    /// IPermissionService
    /// Ensures that files and folders exist with the permissions a command asks for.
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// Ensures the parent folder first and then the file, stopping at the first failure.
        /// </summary>
        Result EnsureFileAndFolderExistWithPermission(string path, PermissionCommand command);

        Result EnsureFolderWithPermission(string folderPath, PermissionCommand command);

        Result EnsureFileWithPermission(string filePath, PermissionCommand command);
    }
}

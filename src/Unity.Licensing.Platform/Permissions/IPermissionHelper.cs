using Unity.Licensing.Infrastructure;

namespace Unity.Licensing.Platform.Permissions;

/// <summary>
/// IPermissionHelper
/// Sets and checks the permissions of a command on one platform.
/// </summary>
public interface IPermissionHelper
{
    void SetFilePermissions(string filePath);

    void SetFolderPermissions(string folderPath);

    bool CheckIfPermissionsSet(string path);

    /// <summary>
    /// PermissionService calls the plain methods first. It falls back to these only when a plain
    /// call throws UnauthorizedAccessException.
    /// </summary>
    Result CreateFolderWithElevatedPermissions(string folderPath);

    Result CreateFileWithElevatedPermissions(string filePath);

    Result SetFolderPermissionWithElevatedPermissions(string folderPath);

    Result SetFilePermissionWithElevatedPermissions(string filePath);
}

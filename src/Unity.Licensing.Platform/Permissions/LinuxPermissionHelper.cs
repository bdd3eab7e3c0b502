/*
 * Applies a UnixPermissionCommand's file and folder modes on Linux by passing them to
 * UnixPermissionUtils. The plain set and check methods change or read real modes. The four
 * elevated-permission methods only log a warning and return Ok, so PermissionService's elevated
 * fallback ends there as a success without changing anything.
 */
using System.IO;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Unity.Licensing.Infrastructure;

namespace Unity.Licensing.Platform.Permissions;

[SupportedOSPlatform("Linux")]
public class LinuxPermissionHelper : IPermissionHelper
{
    private readonly ILogger m_Logger;
    /// <summary>
    /// Supplies the file mode, folder mode and recursive flag that every set and check call reads;
    /// only the constructor assigns it.
    /// </summary>
    private UnixPermissionCommand m_Command;

    public LinuxPermissionHelper(ILogger<LinuxPermissionHelper> logger, UnixPermissionCommand command)
    {
        m_Logger = logger;
        m_Command = command;
    }

    public void SetFilePermissions(string filePath)
    {
        // Passes false for recursion whatever the command says, so only this one path is checked
        // and, if it lacks a required bit, changed.
        UnixPermissionUtils.SetPermission(filePath, m_Command.FileUnixPermission, m_Command.FolderUnixPermission, false);
    }

    public bool CheckIfPermissionsSet(string path)
    {
        return UnixPermissionUtils.CheckPermissionInternal(path, m_Command.FileUnixPermission, m_Command.FolderUnixPermission, m_Command.ApplyRecursive);
    }

    public Result CreateFolderWithElevatedPermissions(string folderPath)
    {
        // Nothing is created here, yet the Ok result lets the caller's chain go on as if the
        // folder now existed.
        m_Logger.LogWarning("Cannot create folder with elevated permission on {}", folderPath);
        return Result.Ok();
    }

    public Result CreateFileWithElevatedPermissions(string filePath)
    {
        m_Logger.LogWarning("Cannot create file with elevated permission on {}", filePath);
        return Result.Ok();
    }

    public Result SetFolderPermissionWithElevatedPermissions(string folderPath)
    {
        m_Logger.LogWarning("Cannot set permission on folder {}", folderPath);
        return Result.Ok();
    }

    public Result SetFilePermissionWithElevatedPermissions(string filePath)
    {
        m_Logger.LogWarning("Cannot set permission on file {}", filePath);
        return Result.Ok();
    }

    public void SetFolderPermissions(string folderPath)
    {
        UnixPermissionUtils.SetFolderPermission(folderPath, m_Command.FileUnixPermission, m_Command.FolderUnixPermission, m_Command.ApplyRecursive);
    }
}

/*
 * Applies a Unix permission command on macOS. Plain mode changes and checks go through
 * UnixPermissionUtils with the command's file and folder modes. The elevated methods run touch or
 * chmod through OsxNativeBindings behind the administrator prompt, and turn the returned status
 * into a Result.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.MacOS;

namespace Unity.Licensing.Platform.Permissions;

/// <summary>
/// OsxPermissionHelper
/// Sets modes as the Linux helper does; when elevated rights are needed, asks for them
/// (the administrator password prompt) through <see cref="OsxNativeBindings"/>.
/// </summary>
[SupportedOSPlatform("MacOS")]
public class OsxPermissionHelper : IPermissionHelper
{
    private const string k_TouchPath = "/usr/bin/touch";
    private const string k_ChmodPath = "/bin/chmod";

    private readonly ILogger m_Logger;
    private UnixPermissionCommand m_Command;

    public OsxPermissionHelper(ILogger<OsxPermissionHelper> logger, UnixPermissionCommand command)
    {
        m_Logger = logger;
        m_Command = command;
    }

    public void SetFilePermissions(string filePath)
    {
        // A file has nothing beneath it, so recursion is always off here.
        UnixPermissionUtils.SetPermission(filePath, m_Command.FileUnixPermission, m_Command.FolderUnixPermission, false);
    }

    public void SetFolderPermissions(string folderPath)
    {
        UnixPermissionUtils.SetFolderPermission(folderPath, m_Command.FileUnixPermission, m_Command.FolderUnixPermission, m_Command.ApplyRecursive);
    }

    public bool CheckIfPermissionsSet(string path)
    {
        return UnixPermissionUtils.CheckPermissionInternal(path, m_Command.FileUnixPermission, m_Command.FolderUnixPermission, m_Command.ApplyRecursive);
    }

    public Result CreateFolderWithElevatedPermissions(string folderPath)
    {
        m_Logger.LogInformation("Creating folder with elevated permission: {}", folderPath);
        return ToResult(OsxNativeBindings.CreateLicenseDirectory(folderPath), folderPath);
    }

    public Result CreateFileWithElevatedPermissions(string filePath)
    {
        m_Logger.LogInformation("Creating file with elevated permission: {}", filePath);
        // touch makes the file, then the file mode is set with elevated rights. OnSuccess skips
        // that second step when the create failed or was cancelled.
        return ToResult(OsxNativeBindings.ExecuteWithPrivilege(k_TouchPath, new[] { filePath }), filePath)
            .OnSuccess(() => SetFilePermissionWithElevatedPermissions(filePath));
    }

    public Result SetFolderPermissionWithElevatedPermissions(string folderPath)
    {
        return ChangeModeWithElevatedPermissions(folderPath, m_Command.FolderUnixPermission, m_Command.ApplyRecursive);
    }

    public Result SetFilePermissionWithElevatedPermissions(string filePath)
    {
        return ChangeModeWithElevatedPermissions(filePath, m_Command.FileUnixPermission, false);
    }

    private Result ChangeModeWithElevatedPermissions(string path, UnixFileMode mode, bool recursive)
    {
        m_Logger.LogInformation("Setting mode {} with elevated permission on {}", mode.ToOctalString(), path);
        // For a folder mode of 775 applied recursively, this runs chmod -R 775 path, and chmod -R
        // gives that one mode to every entry below, files included.
        var arguments = recursive
            ? new[] { "-R", mode.ToOctalString(), path }
            : new[] { mode.ToOctalString(), path };
        return ToResult(OsxNativeBindings.ExecuteWithPrivilege(k_ChmodPath, arguments), path);
    }

    /// <summary>
    /// Status 0 becomes success. The cancel status -60006 becomes the shared ErrorUserCancelled
    /// text, so callers can tell a cancel from a failure. Any other code, such as -1, becomes a
    /// failure naming the path and the code.
    /// </summary>
    private static Result ToResult(int returnCode, string path)
    {
        if (returnCode == (int)AuthorizationStatus.Success)
            return Result.Ok();
        if (returnCode == (int)AuthorizationStatus.Canceled)
            return Result.Fail(PermissionService.ErrorUserCancelled);
        return Result.Fail($"Elevated command on {path} failed with code {returnCode}");
    }
}

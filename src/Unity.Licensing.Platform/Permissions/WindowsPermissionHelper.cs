/*
 * Grants Windows access-control entries to the security identifiers held by the injected
 * WindowsPermissionCommand and checks whether a directory already carries them.
 * CheckIfPermissionsSet reads the directory's rules and compares them with the command's
 * identifiers and rights. SetFolderPermissions and SetFilePermissions add FullControl allow rules,
 * with the command's ApplyRecursive flag deciding folder inheritance.
 */
namespace Unity.Licensing.Platform.Permissions;

using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Infrastructure;

[SupportedOSPlatform("Windows")]
public class WindowsPermissionHelper : IPermissionHelper
{
    private readonly ILogger m_Logger;

    private WindowsPermissionCommand m_Command;

    public WindowsPermissionHelper(ILogger<WindowsPermissionHelper> logger, WindowsPermissionCommand command)
    {
        this.m_Logger = logger;
        this.m_Command = command;
    }

    /// <summary>
    /// If the command's rights are a subset of FullControl, a directory set by SetFolderPermissions
    /// passes this check.
    /// </summary>
    public bool CheckIfPermissionsSet(string path)
    {
        var accounts = this.m_Command.SecurityIdentifiers;
        return CheckDirectorySecurity(path, accounts, this.m_Command.FileSystemRights, AccessControlType.Allow);
    }

    public Result CreateFolderWithElevatedPermissions(string folderPath)
    {
        this.m_Logger.LogWarning("Cannot create folder with elevated permission on {}", folderPath);

        return Result.Ok();
    }

    public Result CreateFileWithElevatedPermissions(string filePath)
    {
        this.m_Logger.LogWarning("Cannot create file with elevated permission on {}", filePath);

        return Result.Ok();
    }

    public Result SetFolderPermissionWithElevatedPermissions(string folderPath)
    {
        this.m_Logger.LogWarning("Cannot set permission on folder {}", folderPath);

        return Result.Ok();
    }

    public Result SetFilePermissionWithElevatedPermissions(string filePath)
    {
        this.m_Logger.LogWarning("Cannot set permission on file {}", filePath);

        return Result.Ok();
    }

    public void SetFolderPermissions(string folderPath)
    {
        AddDirectorySecurity(folderPath, this.m_Command.SecurityIdentifiers, FileSystemRights.FullControl,
            AccessControlType.Allow, this.m_Command.ApplyRecursive);
    }

    public void SetFilePermissions(string filePath)
    {
        AddFileSecurity(filePath, this.m_Command.SecurityIdentifiers, FileSystemRights.FullControl,
            AccessControlType.Allow);
    }

    /// <summary>
    /// Inherited and explicit rules both count. Each account needs one allow rule whose rights
    /// contain every requested bit. For example, a FullControl rule satisfies Modify because
    /// FullControl &amp; Modify equals Modify. An empty account list returns true.
    /// </summary>
    static bool CheckDirectorySecurity(string directoryPath, IEnumerable<SecurityIdentifier> accounts,
        FileSystemRights rights, AccessControlType controlType)
    {
        var ds = new DirectoryInfo(directoryPath).GetAccessControl();
        var acl = ds.GetAccessRules(true, true, typeof(SecurityIdentifier));

        return accounts.All(x => acl.Cast<FileSystemAccessRule>().Any(rule => rule.IdentityReference.Value == x.Value
                                                                              && rule.AccessControlType ==
                                                                              controlType
                                                                              && (rule.FileSystemRights & rights) ==
                                                                              rights
        ));
    }

    /// <summary>
    /// A recursive call uses ContainerInherit | ObjectInherit, so subfolders and files inherit the
    /// rule. Otherwise the rule applies only to this directory.
    /// </summary>
    static void AddDirectorySecurity(string directoryPath, IEnumerable<SecurityIdentifier> accounts,
        FileSystemRights rights, AccessControlType controlType, bool applyRecursively)
    {
        var dirInfo = new DirectoryInfo(directoryPath);
        var ds = dirInfo.GetAccessControl();
        var inheritanceFlags = applyRecursively ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
        var propagationFlags = applyRecursively ? PropagationFlags.None : PropagationFlags.NoPropagateInherit;

        foreach (var account in accounts)
        {
            ds.AddAccessRule(new FileSystemAccessRule(account, rights,
                inheritanceFlags,
                propagationFlags,
                controlType));
            // The descriptor accumulates rules, so each write stores every rule added so far.
            dirInfo.SetAccessControl(ds);
        }
    }

    /// <summary>
    /// File rules take no inheritance flags, and each account's rule is written immediately.
    /// </summary>
    static void AddFileSecurity(string filePath, IEnumerable<SecurityIdentifier> accounts, FileSystemRights rights,
        AccessControlType controlType)
    {
        var fInfo = new FileInfo(filePath);
        var fs = fInfo.GetAccessControl();
        foreach (var account in accounts)
        {
            fs.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            fInfo.SetAccessControl(fs);
        }
    }
}

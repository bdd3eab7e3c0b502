/*
 * Checks and sets Unix permission bits on one path or on a directory tree through the .NET File
 * Unix mode APIs. Callers pass one mode for files and one for folders. Setting checks the current
 * state first and changes modes only when the check fails. A non-recursive check needs every
 * required bit on the single path, while the recursive check walks directories depth first and
 * stops at the first mismatch.
 */
using System.IO;
using System.Runtime.Versioning;
using Unity.Licensing.Platform.FileSystem;

namespace Unity.Licensing.Platform.Permissions;


[SupportedOSPlatform("Linux")]
[SupportedOSPlatform("MacOS")]
public static class UnixPermissionUtils
{
    public static void SetPermission(string path, UnixFileMode fileMode, UnixFileMode folderMode, bool doRecursiveCheck)
    {
        // Skipping the write when the check passes leaves alone any path that already holds the
        // required bits.
        var needToChangeFiles = !CheckPermissionInternal(path, fileMode, folderMode, doRecursiveCheck);

        // In the recursive case the file and folder modes are applied to the whole tree under
        // path, not just to path.
        if (needToChangeFiles && doRecursiveCheck)
            SetFolderPermission(path, fileMode, folderMode, true);
        else if (needToChangeFiles)
            File.SetUnixFileMode(path, fileMode);
    }

    /// <summary>
    /// Sets the folder mode on a folder; when recursive, the folder mode on it and its sub-folders and the file mode on its files.
    /// </summary>
    public static void SetFolderPermission(string folderPath, UnixFileMode fileMode, UnixFileMode folderMode, bool recursive)
    {
        if (recursive)
        {
            IFileSystem.ApplyActionToAllDirAndFiles(folderPath,
                p =>
                {
                    // File.Exists is false for directories, so they get the folder mode and files
                    // get the file mode.
                    File.SetUnixFileMode(p,
                        File.Exists(p)
                            ? fileMode
                            : folderMode);
                });
        }
        else
        {
            // Passes the folder mode as both modes, so the non-recursive SetPermission checks and
            // sets the folder itself with it.
            SetPermission(folderPath, folderMode, folderMode, false);
        }
    }

    public static bool CheckPermissionInternal(string path, UnixFileMode fileMode, UnixFileMode folderMode, bool doRecursiveCheck)
    {
        //if recursive check on files and folders
        if (doRecursiveCheck)
            return CheckPermissionRecursive(path, fileMode, folderMode);
        
        //if not recursive, either folder or file
        var filePermissions = File.GetUnixFileMode(path);

        if (File.Exists(path))
        {
            // HasFlag is true when every bit of the required mode is set, and extra bits are
            // allowed: an actual 0777 passes a required 0775, while 0755 fails.
            return filePermissions.HasFlag(fileMode);
        }
        else
        {//when folder, execute flags is required
            return filePermissions.HasFlag(folderMode);
        }
    }

    private static bool CheckPermissionRecursive(string path, UnixFileMode fileMode, UnixFileMode folderMode)
    {
        if (!File.GetUnixFileMode(path).HasFlag(folderMode))
        {
            return false;
        }

        foreach (var directory in Directory.EnumerateDirectories(path))
        {
            if (!CheckPermissionRecursive(directory, fileMode, folderMode))
            {
                return false;
            }
        }

        foreach (var file in Directory.EnumerateFiles(path))
        {
            // Files must equal the file mode exactly, unlike folders where extra bits pass, so a
            // file with more bits than required also fails the check.
            if (File.GetUnixFileMode(file) != fileMode)
            {
                return false;
            }
        }

        return true;
    }
}

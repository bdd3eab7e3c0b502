/*
 * Describes which permissions to apply and to whom, configured by chaining builder calls on a
 * platform-specific subclass. Make picks the Windows or Unix subclass from runtime checks. The
 * Unix variant carries one UnixFileMode mask for files and one for folders, while the Windows
 * variant carries a FileSystemRights value plus a list of security identifiers. ApplyRecursive and
 * OnlyAskElevatedPrivilegeIfCannotWrite live on the base, so the permission service can read them
 * without knowing the platform. Builders change and return the same instance, so a command is
 * configured in place before it is handed on.
 */
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Unity.Licensing.Platform.Permissions
{
    /// <summary>
    /// PermissionCommand
    /// Builder for PermissionCommand.
    /// </summary>
    public abstract class PermissionCommand
    {
        /// <summary>
        /// AllRightsEveryoneNonRecursive
        /// Set permission to all rights with the 'Everyone' user group. Ignoring the recursive flag.
        /// </summary>
        public abstract PermissionCommand AllRightsEveryoneNonRecursive();

        /// <summary>
        /// Returns an unconfigured command for the current OS; its modes or rights stay at their
        /// defaults until a builder method is called. Any OS that is not Windows, Linux or macOS
        /// gets PlatformNotSupportedException.
        /// </summary>
        public static PermissionCommand Make(IRuntimeInfo runtimeInfo)
        {
            if (runtimeInfo.IsWindows)
            {
                return new WindowsPermissionCommand();
            }
            else if (PlatformHelper.RuntimeInfo.IsLinux || PlatformHelper.RuntimeInfo.IsOSX)
            {
                return new UnixPermissionCommand();
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
        }

        /// <summary>
        /// Only subclass builders set this. It stays false unless WithRecursive is called, and the
        /// Unix AllRightsEveryoneNonRecursive forces it back to false.
        /// </summary>
        public bool ApplyRecursive { get; protected set; }

        /// <summary>
        /// Publicly settable, unlike the recursive flag; when true, the permission service asks for
        /// elevation only if the path is not writable.
        /// </summary>
        public bool OnlyAskElevatedPrivilegeIfCannotWrite { get; set; }

        protected PermissionCommand()
        {
        }
    }

    [SupportedOSPlatform("Linux")]
    [SupportedOSPlatform("MacOS")]
    public class UnixPermissionCommand : PermissionCommand
    {
        public System.IO.UnixFileMode FileUnixPermission { get; set; }

        public System.IO.UnixFileMode FolderUnixPermission { get; set; }

        /// <summary>
        /// Read, write and execute for owner, group and others, the mode written as 0777;
        /// AllRightsEveryoneNonRecursive uses it for both files and folders.
        /// </summary>
        const System.IO.UnixFileMode k_FullReadWriteFileMode = System.IO.UnixFileMode.OtherExecute |
                                                               System.IO.UnixFileMode.OtherWrite | 
                                                               System.IO.UnixFileMode.OtherRead |
                                                               System.IO.UnixFileMode.GroupExecute |
                                                               System.IO.UnixFileMode.GroupWrite |
                                                               System.IO.UnixFileMode.GroupRead |
                                                               System.IO.UnixFileMode.UserExecute |
                                                               System.IO.UnixFileMode.UserWrite |
                                                               System.IO.UnixFileMode.UserRead;

        /// <summary>
        /// Owner and group get read, write and execute, while others get only read (0774).
        /// </summary>
        const System.IO.UnixFileMode k_FilePermissionToGroup = System.IO.UnixFileMode.OtherRead |
                                                               System.IO.UnixFileMode.GroupExecute | 
                                                               System.IO.UnixFileMode.GroupWrite | 
                                                               System.IO.UnixFileMode.GroupRead | 
                                                               System.IO.UnixFileMode.UserExecute | 
                                                               System.IO.UnixFileMode.UserWrite | 
                                                               System.IO.UnixFileMode.UserRead;

        /// <summary>
        /// The file mode plus execute for others (0775), which on a directory lets others enter and
        /// traverse it as well as list it.
        /// </summary>
        const System.IO.UnixFileMode k_FolderPermissionToGroup = System.IO.UnixFileMode.OtherExecute |
                                                               System.IO.UnixFileMode.OtherRead |
                                                               System.IO.UnixFileMode.GroupExecute |
                                                               System.IO.UnixFileMode.GroupWrite |
                                                               System.IO.UnixFileMode.GroupRead |
                                                               System.IO.UnixFileMode.UserExecute |
                                                               System.IO.UnixFileMode.UserWrite |
                                                               System.IO.UnixFileMode.UserRead;
        /// <summary>
        /// Only sets the flag, so its order relative to WithReadWriteToGroup does not matter; a
        /// later AllRightsEveryoneNonRecursive clears it again.
        /// </summary>
        public UnixPermissionCommand WithRecursive()
        {
            ApplyRecursive = true;
            return this;
        }
        
        /// <summary>
        /// AllRightsEveryoneNonRecursive
        /// Set permission to all rights with the 'Everyone' user group. Ignoring the recursive flag.
        /// </summary>
        public override UnixPermissionCommand AllRightsEveryoneNonRecursive()
        {
            // The same full mode goes to files and folders, and recursion is switched off even if
            // WithRecursive was called earlier.
            FileUnixPermission = k_FullReadWriteFileMode;
            FolderUnixPermission = k_FullReadWriteFileMode;
            ApplyRecursive = false;
            return this;
        }

        /// <summary>
        /// Leaves ApplyRecursive as it was, so chain WithRecursive to have the group modes applied
        /// to a whole tree.
        /// </summary>
        public UnixPermissionCommand WithReadWriteToGroup()
        {
            FileUnixPermission = k_FilePermissionToGroup;
            FolderUnixPermission = k_FolderPermissionToGroup;
            return this;
        }
    }

    [SupportedOSPlatform("Windows")]
    public class WindowsPermissionCommand : PermissionCommand
    {
        /// <summary>
        /// In FileSystemRights, ListDirectory, CreateFiles and AppendData share values with
        /// ReadData, WriteData and CreateDirectories. This mask therefore grants reading, writing,
        /// appending, creating subfolders and deleting.
        /// </summary>
        const FileSystemRights k_FullReadWriteRights = FileSystemRights.ListDirectory |
                                                       FileSystemRights.CreateFiles |
                                                       FileSystemRights.AppendData |
                                                       FileSystemRights.Delete;
        public FileSystemRights FileSystemRights { get; set; }

        /// <summary>
        /// Starts empty. The group methods append to it, so adding the same group twice leaves a
        /// duplicate entry.
        /// </summary>
        public IList<SecurityIdentifier> SecurityIdentifiers { get; set; } = new List<SecurityIdentifier>();
        
        /// <summary>
        /// AllRightsEveryoneNonRecursive
        /// Set permission to all rights with the 'Everyone' user group. Ignoring the recursive flag.
        /// </summary>
        public override PermissionCommand AllRightsEveryoneNonRecursive()
        {
            FileSystemRights = k_FullReadWriteRights;
            // Replaces the list instead of appending, so any identifiers added before this call
            // are dropped; add groups after it, not before.
            SecurityIdentifiers = new List<SecurityIdentifier>
            {
                new(WellKnownSidType.WorldSid, null!)
            };
            return this;
        }

        public WindowsPermissionCommand WithRecursive()
        {
            ApplyRecursive = true;
            return this;
        }

        public WindowsPermissionCommand WithFullControl()
        {
            // Sets the same rights as AllRightsEveryoneNonRecursive but keeps the current
            // identifier list and recursive flag.
            FileSystemRights = k_FullReadWriteRights;
            return this;            
        }

        public WindowsPermissionCommand WithWindowsAdminGroup()
        {
            SecurityIdentifiers.Add(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null!));
            return this;
        }

        public WindowsPermissionCommand WithCurrentUser()
        {
            // Adds the SID of the user the process runs as, read from the current process token.
            SecurityIdentifiers.Add(WindowsIdentity.GetCurrent().User);
            return this;
        }

        public WindowsPermissionCommand WithWindowsNetworkServiceGroup()
        {
            SecurityIdentifiers.Add(new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null!));
            return this;
        }
    }
}

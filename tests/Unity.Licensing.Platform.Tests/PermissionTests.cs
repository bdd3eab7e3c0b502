/*
 * Tests PermissionService and the platform helper, first on real files in a temp folder. It then
 * uses TestDouble fakes in which the file system refuses every change, and checks which helper
 * members the service calls and in what order. A failed elevated step must end the run with its
 * error.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.Permissions;
using Xunit;
using FileSystemService = Unity.Licensing.Platform.FileSystem.FileSystem;

namespace Unity.Licensing.Platform.Tests;

public sealed class PermissionTests : IDisposable
{
    private readonly TempFolder m_Temp = new();
    private readonly RuntimeInfo m_RuntimeInfo = new();
    private readonly PermissionHelperFactory m_Factory;
    private readonly PermissionService m_Service;

    public PermissionTests()
    {
        // The factory picks the helper from the real runtime, so the real-file tests run against
        // this platform's helper.
        m_Factory = new PermissionHelperFactory(m_RuntimeInfo, NullLoggerFactory.Instance);
        var fileSystem = new FileSystemService(m_RuntimeInfo, NullLogger<FileSystemService>.Instance);
        m_Service = new PermissionService(fileSystem, m_Factory, NullLogger<PermissionService>.Instance);
    }

    public void Dispose() => m_Temp.Dispose();

    /// <summary>
    /// The cast holds only where Make returns a Unix command. The group variant gives files 774 and
    /// folders 775, as the asserts below show.
    /// </summary>
    private UnixPermissionCommand GroupCommand() =>
        ((UnixPermissionCommand)PermissionCommand.Make(m_RuntimeInfo)).WithReadWriteToGroup();

    private static string Mode(string path) => File.GetUnixFileMode(path).ToOctalString();

    [Fact]
    public void EnsureFileAndFolder_CreatesBothWithTheGroupModes()
    {
        var file = m_Temp.Combine("new", "Unity_lic.ulf");

        var result = m_Service.EnsureFileAndFolderExistWithPermission(file, GroupCommand());

        Assert.True(result.IsSuccess);
        // Both the missing folder and the file are created, each with its own mode.
        Assert.Equal("774", Mode(file));
        Assert.Equal("775", Mode(m_Temp.Combine("new")));
    }

    [Fact]
    public void CheckIfPermissionsSet_IsFalseOnOtherModesAndTrueOnceSet()
    {
        var file = m_Temp.Combine("licence");
        File.WriteAllText(file, "");
        // Mode 600 differs from 774, so the first check fails.
        File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        var helper = m_Factory.Create(GroupCommand());

        Assert.False(helper.CheckIfPermissionsSet(file));
        helper.SetFilePermissions(file);
        Assert.True(helper.CheckIfPermissionsSet(file));
    }

    [Fact]
    public void RecursiveFolderCommand_SetsFolderModeOnSubFoldersAndFileModeOnFiles()
    {
        Directory.CreateDirectory(m_Temp.Combine("root", "sub"));
        File.WriteAllText(m_Temp.Combine("root", "sub", "licence"), "");
        var command = GroupCommand().WithRecursive();

        var result = m_Service.EnsureFolderWithPermission(m_Temp.Combine("root"), command);

        Assert.True(result.IsSuccess);
        Assert.Equal("775", Mode(m_Temp.Combine("root", "sub")));
        Assert.Equal("774", Mode(m_Temp.Combine("root", "sub", "licence")));
        // A recursive check passes only once every sub folder and file holds its mode.
        Assert.True(m_Factory.Create(command).CheckIfPermissionsSet(m_Temp.Combine("root")));
    }

    [Fact]
    public void RecursiveCheck_FailsOnASubFolderWithoutTheFolderMode_AndRecursiveSetMendsIt()
    {
        var root = m_Temp.Combine("root");
        Directory.CreateDirectory(m_Temp.Combine("root", "sub"));
        var command = GroupCommand().WithRecursive();
        var helper = m_Factory.Create(command);
        helper.SetFolderPermissions(root);
        // The sub folder gets 774, which lacks the others' execute bit of 775, so the recursive
        // check fails.
        File.SetUnixFileMode(m_Temp.Combine("root", "sub"), command.FileUnixPermission);

        Assert.False(helper.CheckIfPermissionsSet(root));
        // A recursive set gives the sub folder back the folder mode, after which the check passes.
        UnixPermissionUtils.SetPermission(root, command.FileUnixPermission, command.FolderUnixPermission, true);
        Assert.Equal("775", Mode(m_Temp.Combine("root", "sub")));
        Assert.True(helper.CheckIfPermissionsSet(root));
    }

    /// <summary>
    /// Returns the same helper for every command, so one double records every call.
    /// </summary>
    private sealed class HelperFactory(IPermissionHelper helper) : IPermissionHelperFactory
    {
        public IPermissionHelper Create<T>(T cmd) where T : PermissionCommand => helper;
    }

    // A file system where nothing exists and creating is refused.
    private static (PermissionService, TestDouble<IPermissionHelper>, TestDouble<IFileSystem>) RefusingService(
        Result elevatedFolderResult, bool canWrite, bool setRefused = false)
    {
        // Write checks answer canWrite and existence checks answer false. Every other member
        // throws UnauthorizedAccessException, as a file system that refuses to create would.
        var (fileSystem, fileSystemDouble) = TestDouble<IFileSystem>.Create(name => name switch
        {
            nameof(IFileSystem.HasAuthorizationToWriteToPath) => canWrite,
            nameof(IFileSystem.DirectoryExists) or nameof(IFileSystem.FileExists) => false,
            _ => throw new UnauthorizedAccessException(),
        });
        // The elevated folder create answers the given result, and the other elevated members
        // succeed. The plain members throw when setRefused is true, and otherwise return null.
        var (helper, helperDouble) = TestDouble<IPermissionHelper>.Create(name =>
            name == nameof(IPermissionHelper.CreateFolderWithElevatedPermissions) ? elevatedFolderResult
            : name.EndsWith("WithElevatedPermissions") ? Result.Ok()
            : setRefused ? throw new UnauthorizedAccessException() : null);
        var service = new PermissionService(fileSystem, new HelperFactory(helper), NullLogger<PermissionService>.Instance);
        return (service, helperDouble, fileSystemDouble);
    }

    [Fact]
    public void RefusedCreate_AsksTheHelperToCreateWithElevatedPermissions()
    {
        var (service, helper, _) = RefusingService(Result.Ok(), canWrite: false);

        var result = service.EnsureFileAndFolderExistWithPermission(m_Temp.Combine("dir", "file"), GroupCommand());

        Assert.True(result.IsSuccess);
        // Each refused create falls back to the elevated create, followed by a plain mode set, and
        // the folder comes before the file.
        Assert.Equal(
            new[] { "CreateFolderWithElevatedPermissions", "SetFolderPermissions", "CreateFileWithElevatedPermissions", "SetFilePermissions" },
            helper.Calls);
    }

    [Fact]
    public void RefusedSetAfterElevatedCreate_SetsWithElevatedPermissions()
    {
        var (service, helper, _) = RefusingService(Result.Ok(), canWrite: false, setRefused: true);

        var result = service.EnsureFolderWithPermission(m_Temp.Combine("dir"), GroupCommand());

        Assert.True(result.IsSuccess);
        // The plain set throws, so the service retries it with elevated permissions.
        Assert.Equal(
            new[] { "CreateFolderWithElevatedPermissions", "SetFolderPermissions", "SetFolderPermissionWithElevatedPermissions" },
            helper.Calls);
    }

    [Fact]
    public void RefusedCreate_OnAWritablePath_DoesNotAskWhenOnlyAskingIfCannotWrite()
    {
        var (service, helper, _) = RefusingService(Result.Ok(), canWrite: true);
        var command = GroupCommand();
        // With this flag and a writable path, the service does not ask for elevation even though
        // creating is refused.
        command.OnlyAskElevatedPrivilegeIfCannotWrite = true;

        var result = service.EnsureFolderWithPermission(m_Temp.Path, command);

        Assert.True(result.IsSuccess);
        Assert.DoesNotContain("CreateFolderWithElevatedPermissions", helper.Calls);
    }

    [Fact]
    public void FailedElevatedFolderStep_ReturnsTheFailureAndSkipsTheFile()
    {
        var (service, helper, fileSystem) = RefusingService(Result.Fail(PermissionService.ErrorUserCancelled), canWrite: false);

        var result = service.EnsureFileAndFolderExistWithPermission(m_Temp.Combine("dir", "file"), GroupCommand());

        Assert.False(result.IsSuccess);
        Assert.Equal(PermissionService.ErrorUserCancelled, result.Error);
        Assert.Equal(new[] { "CreateFolderWithElevatedPermissions" }, helper.Calls);
        // FileExists is never queried, so the file step never started.
        Assert.DoesNotContain(nameof(IFileSystem.FileExists), fileSystem.Calls);
    }
}

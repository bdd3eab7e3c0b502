// Ensures a licence file with group read/write permissions, shows its modes and the licence
// folders of this machine, then reports changes in the file's folder until stdin closes.
using Microsoft.Extensions.Logging;
using Unity.Licensing.Platform;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.Permissions;

// The code below reads Unix file modes and casts to UnixPermissionCommand, so it runs only on
// Linux or macOS and only with exactly one argument.
if (args.Length != 1 || !(OperatingSystem.IsLinux() || OperatingSystem.IsMacOS()))
{
    Console.Error.WriteLine("usage (Linux, macOS): LicenseFolder <licence file path>");
    return 1;
}

using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
var runtimeInfo = new RuntimeInfo();
var fileSystem = new FileSystem(runtimeInfo, loggerFactory.CreateLogger<FileSystem>());
var helperFactory = new PermissionHelperFactory(runtimeInfo, loggerFactory);
var permissionService = new PermissionService(fileSystem, helperFactory, loggerFactory.CreateLogger<PermissionService>());

// GetFullPath resolves a relative argument against the working directory, so GetDirectoryName
// yields a real folder; it returns null only for a root path.
var filePath = Path.GetFullPath(args[0]);
var folderPath = Path.GetDirectoryName(filePath)!;
// The cast throws InvalidCastException if Make returns any other command type.
var command = ((UnixPermissionCommand)PermissionCommand.Make(runtimeInfo)).WithReadWriteToGroup();
var result = permissionService.EnsureFileAndFolderExistWithPermission(filePath, command);
if (!result.IsSuccess)
{
    Console.Error.WriteLine(result.Error);
    return 1;
}

// Because the helper is built from the same command, each "set" column checks the group read/write
// request just applied.
var helper = helperFactory.Create(command);
Console.WriteLine($"file {filePath}: {File.GetUnixFileMode(filePath).ToOctalString()}, set: {helper.CheckIfPermissionsSet(filePath)}");
Console.WriteLine($"folder {folderPath}: {File.GetUnixFileMode(folderPath).ToOctalString()}, set: {helper.CheckIfPermissionsSet(folderPath)}");
Console.WriteLine("licence paths: " + string.Join(", ", UnityPaths.LicensePaths));

using var watcher = new DirectoryWatcher(fileSystem, folderPath);
watcher.OnDirectoryUpdate += (_, update) => Console.WriteLine(
    $"added: [{string.Join(", ", update.AddedFiles.Select(f => f.Name))}] " +
    $"updated: [{string.Join(", ", update.UpdateFiles.Select(f => f.Name))}] " +
    $"deleted: [{string.Join(", ", update.DeletedFiles.Select(Path.GetFileName))}]");
Console.WriteLine($"watching {folderPath}; close stdin (Ctrl+D) to stop");
// ReadToEnd blocks until stdin closes, which keeps the process, and with it the watcher's
// callbacks, alive. When it returns, the using declarations dispose the watcher and the logger
// factory.
Console.In.ReadToEnd();
return 0;

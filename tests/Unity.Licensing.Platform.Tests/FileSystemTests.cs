/*
 * Tests FileSystem and DirectoryWatcher against real files. xUnit builds a new instance for each
 * test, so each test gets its own TempFolder, deleted in Dispose. The watcher tests collect its
 * events from another thread and wait for the ones that match.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging.Abstractions;
using Unity.Licensing.Platform.FileSystem;
using Xunit;
using FileSystemService = Unity.Licensing.Platform.FileSystem.FileSystem;

namespace Unity.Licensing.Platform.Tests;

public sealed class FileSystemTests : IDisposable
{
    private readonly TempFolder m_Temp = new();
    private readonly FileSystemService m_FileSystem = new(new RuntimeInfo(), NullLogger<FileSystemService>.Instance);

    public void Dispose() => m_Temp.Dispose();

    /// <summary>
    /// Gives the relative paths of every entry below the folder, sorted, so two trees compare equal
    /// whatever the enumeration order.
    /// </summary>
    private static string[] Entries(string folder) =>
        Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories)
            .Select(p => Path.GetRelativePath(folder, p)).Order().ToArray();

    [Fact]
    public void CopyFile_WithoutOverwrite_KeepsBothFilesUnderAFreeName()
    {
        var source = m_Temp.Combine("source.ulf");
        var dest = m_Temp.Combine("Unity_lic.ulf");
        File.WriteAllText(source, "new");
        File.WriteAllText(dest, "old");

        // Dest already exists, so the first copy goes to 'Unity_lic (1).ulf'. The second finds
        // that name taken too and goes to 'Unity_lic (2).ulf', while dest keeps its old text.
        m_FileSystem.CopyFile(source, dest);
        m_FileSystem.CopyFile(source, dest);

        Assert.Equal("old", File.ReadAllText(dest));
        Assert.Equal("new", File.ReadAllText(m_Temp.Combine("Unity_lic (1).ulf")));
        Assert.Equal("new", File.ReadAllText(m_Temp.Combine("Unity_lic (2).ulf")));
    }

    [Fact]
    public void DirectoryReplace_CopiesTheSourceAndRemovesWhatItLacks()
    {
        var source = m_Temp.Combine("source");
        var dest = m_Temp.Combine("dest");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        Directory.CreateDirectory(Path.Combine(dest, "extra"));
        File.WriteAllText(Path.Combine(source, "a"), "new");
        File.WriteAllText(Path.Combine(source, "sub", "b"), "b");
        File.WriteAllText(Path.Combine(dest, "a"), "old");
        File.WriteAllText(Path.Combine(dest, "c"), "c");
        File.WriteAllText(Path.Combine(dest, "extra", "d"), "d");

        // Dest holds a, c and extra/d, and after the call it must match source exactly. So c and
        // extra are removed, and a is overwritten.
        m_FileSystem.DirectoryReplace(source, dest, true, true);

        Assert.Equal(Entries(source), Entries(dest));
        Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "a")));
    }

    [Fact]
    public void HasAuthorizationToWriteToPath_OnAFolderAndANewFile_LeavesNothingBehind()
    {
        var newFile = m_Temp.Combine("new.ulf");

        Assert.True(m_FileSystem.HasAuthorizationToWriteToPath(m_Temp.Path));
        Assert.True(m_FileSystem.HasAuthorizationToWriteToPath(newFile));
        // Neither probe leaves a file behind, and probing a missing file does not create it.
        Assert.Empty(Directory.GetFileSystemEntries(m_Temp.Path));
    }

    // The watcher reports from a thread of its own: the updates are queued and waited for.
    private static DirectoryUpdateEventArgs WaitFor(BlockingCollection<DirectoryUpdateEventArgs> updates,
        Func<DirectoryUpdateEventArgs, bool> match)
    {
        // When the timeout fires, the consuming enumeration throws, so a missing update fails the
        // test instead of hanging it. Updates that do not match are consumed and skipped.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        return updates.GetConsumingEnumerable(timeout.Token).First(match);
    }

    private static void RewriteInPlace(string path, string text)
    {
        // FileMode.Open writes over the start of the existing file without truncating or
        // recreating it, so the watcher sees a change to the same file.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Write);
        stream.Write(System.Text.Encoding.UTF8.GetBytes(text));
    }

    [Fact]
    public void DirectoryWatcher_ReportsAddedChangedAndDeletedFiles()
    {
        var folder = Directory.CreateDirectory(m_Temp.Combine("licenses")).FullName;
        var licence = Path.Combine(folder, "a.ulf");
        File.WriteAllText(licence, "1");
        File.WriteAllText(m_Temp.Combine("b.ulf"), "b");
        var updates = new BlockingCollection<DirectoryUpdateEventArgs>();
        using var watcher = new DirectoryWatcher(m_FileSystem, folder);
        watcher.OnDirectoryUpdate += (_, update) => updates.Add(update);

        // b.ulf is written outside the folder and moved in, so it appears whole in one step.
        File.Move(m_Temp.Combine("b.ulf"), Path.Combine(folder, "b.ulf"));
        WaitFor(updates, u => u.AddedFiles.Any(f => f.Name == "b.ulf"));
        RewriteInPlace(licence, "2");
        WaitFor(updates, u => u.UpdateFiles.Any(f => f.Name == "a.ulf"));
        File.Delete(licence);
        // Deleted files are reported as full paths, while the other kinds are reported as entries
        // with a Name.
        WaitFor(updates, u => u.DeletedFiles.Contains(licence));
    }

    [Fact]
    public void DirectoryWatcher_StaysSilentWhenAFileIsRewrittenWithTheSameContent()
    {
        var folder = Directory.CreateDirectory(m_Temp.Combine("licenses")).FullName;
        File.WriteAllText(Path.Combine(folder, "a.ulf"), "same");
        File.WriteAllText(m_Temp.Combine("b.ulf"), "b");
        var updates = new BlockingCollection<DirectoryUpdateEventArgs>();
        using var watcher = new DirectoryWatcher(m_FileSystem, folder);
        watcher.OnDirectoryUpdate += (_, update) => updates.Add(update);

        RewriteInPlace(Path.Combine(folder, "a.ulf"), "same");
        File.Move(m_Temp.Combine("b.ulf"), Path.Combine(folder, "b.ulf"));
        // Only the first update is taken. Had the same-content rewrite been reported, that update
        // would come before the move and fail the asserts.
        var update = WaitFor(updates, _ => true);

        Assert.Equal(new[] { "b.ulf" }, update.AddedFiles.Select(f => f.Name));
        Assert.Empty(update.UpdateFiles);
    }
}

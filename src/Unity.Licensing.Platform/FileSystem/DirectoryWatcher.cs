/*
 * Watches one directory (top level only, filtered by a file name pattern) and raises
 * OnDirectoryUpdate with added, changed and deleted files, judged by SHA-1 content hashes rather
 * than by the raw change notifications. The constructor checks the path and resolves it to a full
 * path, then Init hashes every matching file into a shared map and registers a repeating change
 * callback. Each notification runs OnDirChange, which rescans the directory under a lock, compares
 * fresh hashes against the map, updates the map, and raises the event only when at least one list
 * is non-empty. Dispose tears down both the file provider and the callback registration.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Unity.Licensing.Platform.FileSystem
{
    /// <summary>
    /// This class is designed to watch the directory for licenses update/deletion,
    /// and when changes are detected, it will propagate the changes for its registered customers.
    /// The class will record the changed file names and its corresponding hash data.
    /// Then on triggering of the file modification event, the class will rehash the changed file names and
    /// compare their computed hash with the recorded ones. Only if their hash differs, the event will be propagated.
    /// Sometimes it is more convenient to combine multiple directoryWatchers and pass them to a single customer.
    /// </summary>
    public sealed class DirectoryWatcher : IDisposable
    {
        /// <summary>
        /// Pattern used when no filter is passed; it matches every file name.
        /// </summary>
        private const string k_DefaultFileFilter = "*";
        private IFileProvider m_FileProvider;
        /// <summary>
        /// Registration returned by ChangeToken.OnChange; disposing it stops further OnDirChange
        /// calls.
        /// </summary>
        private IDisposable m_ReloadToken;

        private readonly string m_DirectoryPath;
        private readonly string m_FileFilter;
        /// <summary>
        /// Maps a full file path to its last SHA-1 hash and is the baseline each rescan diffs
        /// against; files that could not be hashed never get an entry.
        /// </summary>
        private readonly IDictionary<string, byte[]> m_FileHashMap;
        /// <summary>
        /// Static, so only one rescan runs at a time across every DirectoryWatcher in the process,
        /// not just per instance.
        /// </summary>
        private static readonly object k_UpdateLock = new();// for thread-safe update
        private IFileSystem m_FileSystem;
        private ILogger m_Logger;

        public DirectoryWatcher(IFileSystem fileSystem, string directoryPath, string fileFilter = null, ILogger logger = null)
        {
            m_FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            m_Logger = logger;
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentException("value cannot be null or whitespace", nameof(directoryPath));
            }
            // Resolving to a full path means enumerated files come back absolute and match the
            // FileInfo.FullName keys used in OnDirChange; the physical file provider also needs an
            // absolute root.
            m_DirectoryPath = Path.GetFullPath(directoryPath);
            if (!m_FileSystem.DirectoryExists(m_DirectoryPath))
            {
                throw new DirectoryNotFoundException();
            }
            m_FileFilter = fileFilter ?? k_DefaultFileFilter;
            m_FileHashMap = new ConcurrentDictionary<string, byte[]>();
            Init();
        }

        public event EventHandler<DirectoryUpdateEventArgs> OnDirectoryUpdate;

        /// <summary>
        /// Evaluated on every access, so each use lists the directory afresh; subdirectories are
        /// not scanned.
        /// </summary>
        private IEnumerable<string> Files => m_FileSystem.DirectoryEnumerateFiles(m_DirectoryPath, m_FileFilter, SearchOption.TopDirectoryOnly);

        private void Init()
        {
            // The provider must exist before the change registration below, whose producer calls
            // Watch on it.
            m_FileProvider = m_FileSystem.GetFileProvider(m_DirectoryPath);
            // Init file registry at first run
            foreach (var file in Files)
            {
                if (TryComputeFileHash(file, out var hash))
                {
                    m_FileHashMap[file] = hash;
                }
            }

            // OnChange asks the producer for a change token, calls OnDirChange with the directory
            // path when the token fires, then asks for a new token, so watching continues until
            // m_ReloadToken is disposed.
            m_ReloadToken = ChangeToken.OnChange(
                () => m_FileProvider.Watch(m_FileFilter),
                OnDirChange,
                m_DirectoryPath);
        }

        /// <summary>
        /// Called each time the watch token fires; the whole rescan after the first log line runs
        /// under the shared static lock.
        /// </summary>
        private void OnDirChange(string dir)
        {
            m_Logger?.LogDebug("DirectoryWatcher: OnDirChange triggered for {dirPath} ", m_DirectoryPath);
            // Make sure to execute one update at a time
            lock (k_UpdateLock)
            {
                var addedFiles = new List<FileInfo>();
                var updatedFiles = new List<FileInfo>();
                // Starts as every known path; each file still found on disk is removed below, so
                // what remains at the end is the set of deleted files.
                var deletedFiles = new List<string>(m_FileHashMap.Keys);

                foreach (var file in Files)
                {
                    // A file can vanish between enumeration and this check; it is skipped and, if
                    // it was known, stays in the deleted list.
                    if (!m_FileSystem.FileExists(file))
                    {
                        m_Logger?.LogDebug("DirectoryWatcher: File does not exist: {file}", file);
                        continue;
                    }
                    var fileInfo = m_FileSystem.FileGetInfo(file);
                    var filePath = fileInfo.FullName;
                    // Removed before hashing, so a file that exists but cannot be hashed is not
                    // reported as deleted and keeps its old map entry.
                    deletedFiles.Remove(filePath);
                    if (!TryComputeFileHash(filePath, out var hash))
                    {
                        m_Logger?.LogDebug("DirectoryWatcher: Hashes don't match: {file}", filePath);
                        continue;
                    }
                    if (m_FileHashMap.TryGetValue(filePath, out var oldHash))
                    {
                        // Identical bytes give no event even when the file was rewritten or its
                        // timestamp changed.
                        if (!oldHash.SequenceEqual(hash))
                        {
                            updatedFiles.Add(fileInfo);
                            m_FileHashMap[filePath] = hash; // update maps
                        }
                    }
                    else
                    {
                        addedFiles.Add(fileInfo);
                        m_FileHashMap[filePath] = hash; // update map
                    }

                }
                // Check deleted files
                foreach (var deleted in deletedFiles)
                {
                    // Pruning the map means a file recreated later is reported as added again.
                    m_FileHashMap.Remove(deleted);
                }

                // Example: one new file and nothing else gives counts 1, 0, 0 and the event fires;
                // a notification caused only by a timestamp touch gives 0, 0, 0 and nothing is
                // raised.
                if (addedFiles.Count > 0 || updatedFiles.Count > 0 || deletedFiles.Count > 0)
                {
                    m_Logger?.LogDebug("DirectoryWatcher: number of files added: {added}, updated: {updated}, deleted: {deleted}", addedFiles.Count, updatedFiles.Count, deletedFiles.Count);
                    var args = new DirectoryUpdateEventArgs(addedFiles, updatedFiles, deletedFiles);
                    // Handlers run synchronously inside the static lock, so a slow handler delays
                    // the rescans of every other watcher.
                    OnDirectoryUpdate?.Invoke(this, args);
                }
                else
                {
                    m_Logger?.LogDebug("DirectoryWatcher: No changes detected");
                }
            }
        }

        /// <summary>
        /// Returns false for a missing file or after three failed reads; on success the out value
        /// is the newly computed hash.
        /// </summary>
        private bool TryComputeFileHash(string filePath, out byte[] fileHash)
        {
            // Array of the right length so the out parameter is assigned on every return path,
            // including failures.
            fileHash = new byte[SHA1.HashSizeInBytes];
            // Limit the number of retries with a fall back
            int maxRetries = 3;
            int retryCount = 1;
            // Only IOException is retried; waits are 2, 4 and 8 seconds (2 to the power of
            // retryCount), so a file locked throughout blocks this thread, and under OnDirChange
            // the shared lock, for about 14 seconds before giving up.
            while (retryCount <= maxRetries)
            {
                try
                {
                    if (m_FileSystem.FileExists(filePath))
                    {
                        using var stream = m_FileSystem.FileOpenRead(filePath);
                        using (var sha1 = SHA1.Create())
                        {
                            fileHash = sha1.ComputeHash(stream);
                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (IOException)
                {
                    // Exponential backoff for retries
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Pow(2, retryCount)));
                    retryCount++;
                }
            }
            // Reached only after all three attempts threw IOException.
            return false;
        }

        /// <summary>
        /// Releases the file provider when it is disposable, as the PhysicalFileProvider from
        /// FileSystem is, and the change callback registration.
        /// </summary>
        public void Dispose()
        {
            (m_FileProvider as IDisposable)?.Dispose();
            m_ReloadToken?.Dispose();
        }
    }

    /// <summary>
    /// Carries the lists built in one OnDirChange pass: added and updated files as FileInfo,
    /// deleted files as the full path strings that were map keys.
    /// </summary>
    public class DirectoryUpdateEventArgs : EventArgs
    {
        internal DirectoryUpdateEventArgs(IEnumerable<FileInfo> addedFiles, IEnumerable<FileInfo> updateFiles, IEnumerable<string> deletedFiles)
        {
            AddedFiles = addedFiles;
            UpdateFiles = updateFiles;
            DeletedFiles = deletedFiles;
        }

        public IEnumerable<FileInfo> AddedFiles { get; }
        public IEnumerable<FileInfo> UpdateFiles { get; }
        public IEnumerable<string> DeletedFiles { get; }
    }
}

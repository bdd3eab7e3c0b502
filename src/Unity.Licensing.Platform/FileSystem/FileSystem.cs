/*
 * Implements IFileSystem over the System.IO static APIs, so a caller such as DirectoryWatcher can
 * take this type or a substitute. Most members forward a single call; a few compose steps: a
 * write-permission probe, recursive directory copy, a replace that copies and then prunes extra
 * destination entries, and create-if-missing helpers. The only state is the injected runtime info
 * and logger, and the logger is read only by the permission probe.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Unity.Licensing.Platform.FileSystem
{
    public class FileSystem : IFileSystem
    {
        private readonly IRuntimeInfo m_RuntimeInfo;
        private readonly ILogger<FileSystem> m_Logger;

        public FileSystem(IRuntimeInfo runtimeInfo, ILogger<FileSystem> logger)
        {
            m_RuntimeInfo = runtimeInfo;
            m_Logger = logger;
        }

        /// <summary>
        /// Builds its own RuntimeInfo and a no-op logger, so errors caught by the permission probe
        /// go unlogged.
        /// </summary>
        internal FileSystem()
        {
            m_RuntimeInfo = new RuntimeInfo();
            m_Logger = NullLogger<FileSystem>.Instance;
        }

        /// <summary>
        /// Answers by actually opening the path for writing: an existing file is opened in place;
        /// otherwise a file is created and deleted when closed. Example: for an existing directory
        /// D it creates D/tmp_file.tmp and removes it on dispose; for a path that is neither file
        /// nor directory, the file at that path is created and removed.
        /// </summary>
        public bool HasAuthorizationToWriteToPath(string path)
        {
            var isPathDir = DirectoryExists(path);
            var isPathFile = FileExists(path);
            FileStream filestream = null;
            try
            {
                if (isPathFile)
                {
                    // May raise exception if is Read-only
                    filestream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                }
                else
                {
                    // Checking tempfile at the root of the path if the path is a directory
                    filestream = File.Create(isPathDir ? Path.Combine(path, "tmp_file.tmp") : path, 1, FileOptions.DeleteOnClose);
                }

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied is the only outcome read as no permission apart from the logged
                // case below.
                return false;
            }
            catch (IOException)
            {
                // Any other IOException, such as a sharing violation while the file is in use,
                // counts as having write permission.
                return true;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "Error while checking write access to path: {path}", path);
                return false;
            }
            finally
            {
                // Closing the stream also deletes the probe file, since it was created with
                // DeleteOnClose.
                filestream?.Dispose();
            }
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public virtual DirectoryInfo DirectoryCreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }

        public FileInfo FileGetInfo(string path)
        {
            return new FileInfo(path);
        }

        public FileAttributes FileGetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public Stream FileOpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public Task WriteAllTextAsync(string path, string text)
        {
            return File.WriteAllTextAsync(path, text);
        }

        public void WriteAllText(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Lets the caller pick mode, access and share flags, e.g. FileShare.None to keep other
        /// processes from changing the file while it is read; both reader and stream are disposed
        /// before returning.
        /// </summary>
        public string ReadAllText(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            using (var fileStream = new FileStream(path, fileMode, fileAccess, fileShare))
            {
                using (var textReader = new StreamReader(fileStream))
                    return textReader.ReadToEnd();
            }
        }

        public void WriteAllLines(string path, IEnumerable<string> lines)
        {
            // Null lines or a blank path is a silent no-op rather than an exception.
            if ((lines == null) || string.IsNullOrWhiteSpace(path))
                return;

            // StreamWriter(path) creates the file or overwrites an existing one.
            using (var outputStream = new StreamWriter(path))
            {
                foreach (var line in lines)
                {
                    outputStream.WriteLine(line);
                }
            }
        }

        public void CreateFile(string filePath)
        {
            // FileMode.Create truncates an existing file to zero length; the stream is closed at
            // once, leaving an empty file.
            using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fileStream.Close();
            }
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public void DeleteDirectory(string path, bool recursive = true)
        {
            Directory.Delete(path, recursive);
        }

        public void EnsureDirectoryPathToFile(string fullPath)
        {
            // Creates every missing parent folder of the file; existing folders are left as they
            // are.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
        }

        public void EnsureFile(string filePath, string fileContent)
        {
            // An existing file is never touched; only a missing file is written, after its folders
            // are created.
            if (!FileExists(filePath))
            {
                EnsureDirectoryPathToFile(filePath);
                WriteAllText(filePath, fileContent);
            }
        }

        public void CreateDirectory(string fullPath)
        {
            Directory.CreateDirectory(fullPath);
        }

        public void DirectoryReplace(string sourceDirPath, string destDirPath, bool copySubDirs, bool overrideFile)
        {
            // Both listings are recursive and taken before copying, so the prune list reflects the
            // destination as it was.
            var allSubFileAndDirFromSource = Directory.GetFileSystemEntries(sourceDirPath, "*", SearchOption.AllDirectories).ToList();
            var allSubFileAndDirFromDest = Directory.GetFileSystemEntries(destDirPath, "*", SearchOption.AllDirectories).ToList();
            // Paths are compared after stripping each root's length. Example: source /s holding
            // /s/a.txt and destination /d holding /d/a.txt and /d/b.txt give /a.txt versus /a.txt
            // and /b.txt, so only /d/b.txt is marked extra.
            var extraFileAndDirInDest =
                allSubFileAndDirFromDest.Where(x => !allSubFileAndDirFromSource.Select(y => y.Remove(0, sourceDirPath.Length)).Contains(x.Remove(0, destDirPath.Length))).ToList();
            // Copying happens before pruning, so entries present in both trees are overwritten or
            // kept according to overrideFile instead of being deleted.
            DirectoryCopy(sourceDirPath, destDirPath, copySubDirs, overrideFile);

            extraFileAndDirInDest.ForEach(x =>
            {
                // Each entry is checked again because deleting an extra directory recursively may
                // already have removed extra entries nested inside it.
                if (File.Exists(x))
                {
                    File.Delete(x);
                }
                else if (DirectoryExists(x))
                {
                    Directory.Delete(x, true);
                }
            });


        }

        public void CopyFile(string sourceFileName, string destFileName, bool overrideFile = false)
        {
            // When overwriting is off, the destination name goes through
            // CommonUtils.GetUniqueFileName first and the copy targets whatever name it returns.
            if (!overrideFile)
            {
                destFileName = CommonUtils.GetUniqueFileName(destFileName);
            }

            File.Copy(sourceFileName, destFileName, overrideFile);
        }

        public long GetAvailableDiskSpace(string path)
        {
            // The drive comes from the path's root, so any path on the same volume gives the same
            // answer.
            var info = new DriveInfo(Path.GetPathRoot(path));
            return info.AvailableFreeSpace;
        }

        public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overrideFile)
        {
            var srcDir = new DirectoryInfo(sourceDirName);

            if (!srcDir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination made
            // inside the source is not in this list at this level.
            var dirs = srcDir.GetDirectories();

            // Does nothing when the destination already exists.
            Directory.CreateDirectory(destDirName);

            var files = srcDir.GetFiles();
            foreach (var file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // With overrideFile false, an existing destination file makes CopyTo throw
                // IOException, stopping the copy partway.
                file.CopyTo(temppath, overrideFile);
            }

            // Recursion passes the same flags down; without copySubDirs only the top-level files
            // are copied.
            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs, overrideFile);
                }
            }
        }

        public IFileProvider GetFileProvider(string root, ExclusionFilters filters = ExclusionFilters.Sensitive)
        {
            // PhysicalFileProvider needs an absolute root; DirectoryWatcher passes the full path
            // it resolved.
            return new PhysicalFileProvider(root, filters);
        }
    }
}

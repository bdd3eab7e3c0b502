using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Unity.Licensing.Platform.FileSystem
{
    /// <summary>
    /// Handling throwing exception other than [ArgumentException | DirectoryNotFoundException | FileNotFoundException] is considered optional.
    /// All methods may not be thread safe.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Checks if the users has the authorization to write to a given path.
        /// This method doesn't guarantee that a write operation to the path will be
        /// 100% successful. As using the user token doesn't guarantee write permission
        /// when using admin tokens. Another good example is Windows' _AppData_ directory,
        /// that could normally (sometimes for admins too) be read only.
        /// </summary>
        /// <param name="path"> Path to a directory or a file that needs to be checked for permissions. </param>
        /// <returns></returns>
        bool HasAuthorizationToWriteToPath(string path);

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary> 
        /// <param name="path">The path to test.</param>
        /// <returns>true if path refers to an existing directory; false if the directory does not exist or an error occurs when trying to determine if the specified directory exists.</returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// Creates the directory if it does not exist or returns directory information if the directory already exists.
        /// Handling throwing exception other than (ArgumentException | NotSupportedException | PathTooLongException) is considered optional.
        /// </summary>
        /// <param name="path">path The path to create, relative to the current working directory.</param>
        DirectoryInfo DirectoryCreateDirectory(string path);

        /// <summary>
        /// Returns an enumerable collection of file names that match a search pattern in a specified path, and optionally searches subdirectories (Recursive).
        /// Handling throwing exception other than (ArgumentException | ArgumentNullException | SecurityException) is considered optional.
        /// </summary>
        /// <param name="path">path The directory to search. This directory is relative to the current working directory.</param>
        /// <param name="searchPattern">search pattern The search string to match against the names of files in path. If empty or NULL, use "*" as default.</param>
        /// <param name="searchOption">Specifies whether to search the current directory, or the current directory and all subdirectories.</param>
        IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption);

        /// <summary>
        /// Returns an object of FileInfo for a given full file path.
        /// </summary>
        /// <param name="path">The fully qualified name of the new file, or the relative file name.</param>
        FileInfo FileGetInfo(string path);

        /// <summary>
        /// Returns attributes of a file or directory with <see cref="FileAttributes"/> format.
        /// Handling throwing exception other than (FileNotFoundException|DirectoryNotFoundException|ArgumentException|ArgumentNullException|NotSupportedException|UnauthorizedAccessException) is considered optional.
        /// Note that for some scenarios, this method could return FileAttributes.Normal.
        /// Please use FileExists and/or DirectoryExists methods to determine if the path is an existing directory or file.
        /// </summary>
        /// <param name="path">The full path of the file or directory for which to obtain attributes.</param>
        FileAttributes FileGetAttributes(string path);

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="path">The file to check.</param>
        /// <returns>true if the caller has the required permissions and path contains the name of an existing file; otherwise, false.</returns>
        bool FileExists(string path);

        /// <summary>
        /// Opens an existing file for reading.
        /// </summary>
        /// <param name="path">path The file to be opened for reading</param>
        Stream FileOpenRead(string path);

        /// <summary>
        /// Creates a file in the specific path, writes the specified string to the file, and then closes the file.If the target file already exists, it is overwritten.
        /// A byte order mark isn't emitted at the start of the file.
        /// </summary>
        /// <param name="path">path The file to write to.</param>
        /// <param name="text">The string to write to the file.</param>
        Task WriteAllTextAsync(string path, string text);

        /// <summary>
        /// Creates a file in the specific path, write the specified string to the file, and close the file.If the target file already exists, it is overwritten.
        /// A byte order mark isn't emitted at the start of the file.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="text">The string to write to the file.</param>
        void WriteAllText(string path, string text);

        /// <summary>
        /// Creates a new file, write the collection of strings to the file, and then closes the file. A byte order mark is not emitted at the start of the file.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="lines">	The lines to write to the file.</param>
        void WriteAllLines(string path, IEnumerable<string> lines);

        /// <summary>
        /// Opens a text file, read all the text in the file, and then closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        string ReadAllText(string path);

        /// <summary>
        /// Opens a text file while providing explicit control over the file mode, access rights and read/write sharing mode.This allows precise control over restricting read-write access to the file while in open to the file owner. This can be useful to ensure that no other method can change the contents of the file while our system is processing it.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <param name="fileMode"><see cref="FileMode"/>Can only open the file if our application is creating it, can only open it if it already exists.</param>
        /// <param name="fileAccess"><see cref="FileAccess"/>How do we want to access this file. We will want to have read access to the file.</param>
        /// <param name="fileShare"><see cref="FileShare"/>Would also be nice to know how other processes and operations can access, if at all, this file. In this case no other process is allowed to write to, read from or delete this file.</param>
        string ReadAllText(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare);

        /// <summary>
        /// Check if a file path exists, creating it if not (Also create the directory containing the file).
        /// </summary>
        /// <param name="fullPath">The path of file and directory to ensure existing.</param>
        void EnsureDirectoryPathToFile(string fullPath);

        /// <summary>
        /// The directory is created and the content written only when no file exists at filePath;
        /// an existing file is never rewritten, whatever it holds.
        /// </summary>
        void EnsureFile(string filePath, string fileContent);

        /// <summary>
        /// Creates all directory and subdirectories in the specified path unless they already exist.
        /// Handling throwing exception other than (ArgumentException | NotSupportedException | PathTooLongException) is considered optional.
        /// </summary>
        /// <param name="fullPath">Full path of the directory to create, if exists, no creation will attempt.</param>
        void CreateDirectory(string fullPath);

        /// <summary>
        /// Creates or overwrites a file in the specified path.
        /// None of the file attributes will be applied, defaults will be used.
        /// </summary>
        /// <param name="filePath">The path and name of the file to create.</param>
        void CreateFile(string filePath);

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="path">The name of the file to be deleted. Wildcard characters are not supported.</param>
        void DeleteFile(string path);

        /// <summary>
        /// Deletes an empty directory or a directory and its contents from a specified path.
        /// Handling throwing exception other than (ArgumentException | ArgumentNullException | IOException | UnauthorizedAccessException) is considered optional.
        /// </summary>
        /// <param name="path">The name of the directory to remove(path-like pattern not supported).</param>
        /// <param name="recursive">true to remove directories, subdirectories, and files in path; otherwise, false.</param>
        void DeleteDirectory(string path, bool recursive = true);

        /// <summary>
        /// Copies a file to a new file.
        /// Handling throwing exception other than ( ArgumentNullException | PathTooLongException | DirectoryNotFoundException | IOException) is considered optional.
        /// </summary>
        /// <param name="sourceFileName">The file to copy.</param>
        /// <param name="destFileName">The file to copy to.</param>
        /// <param name="overrideFile">True if the destination file can be overwritten; otherwise, false.</param>
        void CopyFile(string sourceFileName, string destFileName, bool overrideFile = false);

        /// <summary>
        /// Copy all files from a directory to another directory.
        /// </summary>
        /// <param name="sourceDirName">Source directory to be copy from.</param>
        /// <param name="destDirName">Destination directory to be copy to.</param>
        /// <param name="copySubDirs">Whether it needs to be recursive.</param>
        /// <param name="overrideFile">Whether it needs to override the existing file.</param>
        void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overrideFile);

        /// <summary>
        /// Replace all files from a directory to another directory. Files and directories that exist in destination but not in source will be deleted.
        /// </summary>
        /// <param name="sourceDirPath">Source directory to be copy from.</param>
        /// <param name="destDirPath">Destination directory to be copy to.</param>
        /// <param name="copySubDirs">Whether it needs to be recursive.</param>
        /// <param name="overrideFile">Whether it needs to override the existing file.</param>
        void DirectoryReplace(string sourceDirPath, string destDirPath, bool copySubDirs, bool overrideFile);

        /// <summary>
        /// Get the available free size based on a path.
        /// Handling throwing exception other than(ArgumentException | IOException) is considered optional.
        /// </summary>
        /// <param name="path">A path in the driver need to be checked.</param>
        long GetAvailableDiskSpace(string path);

        /// <summary>
        /// Gets an <see cref="IFileProvider"/> instance rooted at the specified path.
        /// </summary>
        /// <param name="root">The root path for files the file provider will serve.</param>
        /// <returns>The file provider.</returns>
        IFileProvider GetFileProvider(string root, ExclusionFilters filters = ExclusionFilters.Sensitive);

        // Applies an action to the given path and to all its directories and files recursively.
        public static void ApplyActionToAllDirAndFiles(string path, Action<string> action)
        {
            // The root receives the action first, then every directory at any depth, then every
            // file, so a directory is always handled before the files inside it.
            action(path);
            // Entries are read as the loop advances, so the action should not add, rename or
            // remove entries beneath path.
            foreach (var dirPath in Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories))
            {
                action(dirPath);
            }

            // Files are enumerated only after all directories have been handled. A path that is
            // not an existing directory throws DirectoryNotFoundException here, after the action
            // already ran on path itself.
            foreach (var filePath in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                action(filePath);
            }
        }

        /// <summary>
        /// This is the default clock. It returns UTC, so any time compared with it must also be in
        /// UTC.
        /// </summary>
        public static readonly GetCurrentUtcDateTime DefaultGetCurrentUtcDateTime = () => DateTime.UtcNow;
    }

    /// <summary>
    /// This delegate lets a clock be injected; a substitute should return UTC to stay comparable
    /// with the default.
    /// </summary>
    public delegate DateTime GetCurrentUtcDateTime();
}

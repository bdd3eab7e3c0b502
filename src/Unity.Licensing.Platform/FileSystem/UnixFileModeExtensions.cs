using System.IO;

namespace Unity.Licensing.Platform.FileSystem
{
    /// <summary>
    /// These are functions that can help work with UnixFileMode octal permissions.
    /// It attempts to replicate the behavior of chmod linux function.
    /// </summary>
    public static class UnixFileModeExtensions
    {

        /// <summary>
        /// Convert the UnixFileMode to its octal representation.
        /// See this: https://github.com/dotnet/runtime/blob/main/src/libraries/System.Runtime/src/System/IO/UnixFileMode.cs
        /// </summary>
        /// <param name="mode">The file mode</param>
        /// <returns>An int converted to a string</returns>
        public static string ToOctalString(this UnixFileMode mode)
        {
            // Each digit adds read 4, write 2 and execute 1, the way chmod reads an octal digit.
            var ownerPermission = (mode.HasFlag(UnixFileMode.UserRead) ? 4 : 0) +
                                  (mode.HasFlag(UnixFileMode.UserWrite) ? 2 : 0) +
                                  (mode.HasFlag(UnixFileMode.UserExecute) ? 1 : 0);

            var groupPermission = (mode.HasFlag(UnixFileMode.GroupRead) ? 4 : 0) +
                                  (mode.HasFlag(UnixFileMode.GroupWrite) ? 2 : 0) +
                                  (mode.HasFlag(UnixFileMode.GroupExecute) ? 1 : 0);

            var otherPermission = (mode.HasFlag(UnixFileMode.OtherRead) ? 4 : 0) +
                                  (mode.HasFlag(UnixFileMode.OtherWrite) ? 2 : 0) +
                                  (mode.HasFlag(UnixFileMode.OtherExecute) ? 1 : 0);

            // Only the nine rwx bits are read, so SetUser, SetGroup and StickyBit never appear and
            // the result is always three digits. For example,
            // UserRead|UserWrite|UserExecute|GroupRead|GroupExecute|OtherRead|OtherExecute gives
            // "755".
            return $"{ownerPermission}{groupPermission}{otherPermission}";
        }
    }
}

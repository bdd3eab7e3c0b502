/*
 * Replaces characters the current platform forbids in file names with a chosen character, e.g.
 * "a/b" becomes "a_b"; null or whitespace input returns an empty string.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Unity.Licensing.Platform.FileSystem
{
    public static class StringExtensions
    {
        public static string AsNormalizedFileName(this string original, char replacementChar = '_')
        {
            var invalidChars = new HashSet<char>(Path.GetInvalidFileNameChars());
            return string.IsNullOrWhiteSpace(original) ? string.Empty : new string(original.Select(c => invalidChars.Contains(c) ? replacementChar : c).ToArray());
        }
    }
}

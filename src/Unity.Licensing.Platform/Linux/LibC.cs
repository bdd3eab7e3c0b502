/*
 * Exposes the C library's uname and sysconf to managed code through P/Invoke; uname fills the
 * caller's UtsName in place.
 */
using System.Runtime.InteropServices;

namespace Unity.Licensing.Platform.Linux
{
    internal static class LibC
    {
        private const string LIBC = "libc";

        [DllImport(LIBC, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int uname(ref UtsName buf);

        [DllImport(LIBC, CallingConvention = CallingConvention.Cdecl)]
        internal static extern long sysconf(int name);
    }
}

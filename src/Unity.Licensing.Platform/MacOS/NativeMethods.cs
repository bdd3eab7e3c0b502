/*
 * Declares the Security framework's Authorization Services entry points and libc's fileno, with
 * marshalling stubs generated by LibraryImport.
 */
namespace Unity.Licensing.Platform.MacOS;

using System;
using System.Runtime.InteropServices;

internal static unsafe partial class NativeMethods
{
    [LibraryImport(Constants.SecurityLibrary)]
    internal static partial AuthorizationStatus AuthorizationCreate(AuthorizationItemSet* rights,
        AuthorizationItemSet* environment, AuthorizationFlags flags, out IntPtr authorization);

    /// <summary>
    /// The tool path and each argument are passed as UTF-8 strings.
    /// </summary>
    [LibraryImport(Constants.SecurityLibrary, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial AuthorizationStatus AuthorizationExecuteWithPrivileges(IntPtr authorization,
        string pathToTool, AuthorizationFlags options, string[] arguments, ref IntPtr communicationsPipe);

    [LibraryImport(Constants.SecurityLibrary)]
    internal static partial AuthorizationStatus AuthorizationFree(IntPtr authorization, AuthorizationFlags flags);

    /// <summary>
    /// Gives the file descriptor number behind a C FILE pointer, such as a communications pipe.
    /// </summary>
    [LibraryImport("libc")]
    internal static partial int fileno(IntPtr file);
}

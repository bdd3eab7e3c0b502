/*
 * Runs commands with elevated privileges through the Authorization wrapper and echoes their output
 * to standard error. CreateLicenseDirectory runs mkdir -p with mode 777, creating missing parents
 * and making the directory writable by every user.
 */
namespace Unity.Licensing.Platform.MacOS;

using Microsoft.Win32.SafeHandles;
using System.Text;
using System.Runtime.Versioning;

[SupportedOSPlatform("MacOS")]
public static class OsxNativeBindings
{
    public static int CreateLicenseDirectory(string path)
    {
        var command = new[] { "-m", "777", "-p" , path};
        return OsxNativeBindings.ExecuteWithPrivilege("/bin/mkdir", command);
    }

    public static int ExecuteWithPrivilege(string binPath, string[] arguments)
    {
        using var auth = Authorization.Create(AuthorizationFlags.Defaults | AuthorizationFlags.InteractionAllowed | AuthorizationFlags.ExtendRights);
        IntPtr pipe = 0;
        var rc = auth.ExecuteWithPrivileges(binPath, AuthorizationFlags.None, arguments, ref pipe);

        // On failure the native status is returned as an int and the pipe is never read.
        if (rc != AuthorizationStatus.Success)
        {
            return (int)rc;
        }

        // The pipe is a C FILE pointer; fileno gives its descriptor, and reading to end of stream
        // waits until the tool closes its output.
        using var safeHandle = new SafeFileHandle(NativeMethods.fileno(pipe), true);
        using var reader = new StreamReader(new FileStream(safeHandle, FileAccess.ReadWrite), Encoding.UTF8);

        string line;
        while ((line = reader.ReadLine()) != null)
        {
            Console.Error.WriteLine(line);
        }

        return (int)rc;
    }
}

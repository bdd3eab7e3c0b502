/*
 * Builds the platform permission helper for a command, checking Windows, then Linux, then macOS on
 * the injected runtime info, and gives each helper its own logger. The command is cast with as, so
 * it must already be that platform's subclass; a command of the other family reaches the helper as
 * null.
 */
using Microsoft.Extensions.Logging;

namespace Unity.Licensing.Platform.Permissions;

public class PermissionHelperFactory : IPermissionHelperFactory
{
    private readonly IRuntimeInfo m_RuntimeInfo;
    private readonly ILoggerFactory m_LoggerFactory;

    public PermissionHelperFactory(IRuntimeInfo runtimeInfo, ILoggerFactory loggerFactory)
    {
        m_RuntimeInfo = runtimeInfo;
        m_LoggerFactory = loggerFactory;
    }

    public IPermissionHelper Create<T>(T cmd) where T : PermissionCommand
    {
        if (m_RuntimeInfo.IsWindows)
            return new WindowsPermissionHelper(m_LoggerFactory.CreateLogger<WindowsPermissionHelper>(), cmd as WindowsPermissionCommand);
        if (m_RuntimeInfo.IsLinux)
            return new LinuxPermissionHelper(m_LoggerFactory.CreateLogger<LinuxPermissionHelper>(), cmd as UnixPermissionCommand);
        if (m_RuntimeInfo.IsOSX)
            return new OsxPermissionHelper(m_LoggerFactory.CreateLogger<OsxPermissionHelper>(), cmd as UnixPermissionCommand);
        // Reached on any other OS, with the OS version put into the message.
        throw new PlatformNotSupportedException("Unknown platform: " + m_RuntimeInfo.OSVersion);
    }
}

/*
 * Checks platform detection, the helper factory's choice, path building and two string helpers.
 * The runtime test assumes it runs on Linux.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.Permissions;
using Xunit;

namespace Unity.Licensing.Platform.Tests;

public class PlatformTests
{
    [Fact]
    public void RuntimeInfo_IsLinuxHere_AndTheFactoryRefusesAnUnknownPlatform()
    {
        var runtimeInfo = new RuntimeInfo();
        // A runtime double that answers 'unknown' for OSVersion and false for every flag, so the
        // factory matches no platform.
        var unknown = TestDouble<IRuntimeInfo>.Create(name => name == "get_OSVersion" ? "unknown" : false).Proxy;
        var command = PermissionCommand.Make(runtimeInfo);

        Assert.True(runtimeInfo.IsLinux);
        Assert.False(runtimeInfo.IsWindows || runtimeInfo.IsOSX);
        Assert.IsType<UnixPermissionCommand>(command);
        Assert.IsType<LinuxPermissionHelper>(new PermissionHelperFactory(runtimeInfo, NullLoggerFactory.Instance).Create(command));
        Assert.Throws<PlatformNotSupportedException>(() => new PermissionHelperFactory(unknown, NullLoggerFactory.Instance).Create(command));
    }

    [Fact]
    public void UnityPaths_DelegationPathsAndMutexPath()
    {
        Assert.Equal(UnityPaths.LicensePaths.Select(p => Path.Combine(p, "licenses", "delegations")),
            UnityPaths.LicenseDelegationPaths);
        // '/var/lock/unity/' becomes 'Global\var.lock.unity': inner separators turn to dots and
        // the outer ones are dropped.
        Assert.Equal(@"Global\var.lock.unity", UnityPaths.GetMutexPath("/var/lock/unity/"));
        Assert.Throws<ArgumentNullException>(() => UnityPaths.GetMutexPath(""));
    }

    [Fact]
    public void AsNormalizedFileName_ReplacesInvalidCharactersAndBlanksToEmpty()
    {
        // '/' and the null character are invalid in file names, and each becomes '_'.
        Assert.Equal("a_b_c", "a/b\0c".AsNormalizedFileName());
        Assert.Equal("", "  ".AsNormalizedFileName());
    }

    [Fact]
    public void ToOctalString_GivesEachDigitFromItsThreeBits()
    {
        // Each octal digit comes from three bits: 111 is 7, 101 is 5 and 001 is 1, giving 751.
        Assert.Equal("751", ((UnixFileMode)0b111_101_001).ToOctalString());
        Assert.Equal("642", ((UnixFileMode)0b110_100_010).ToOctalString());
    }
}

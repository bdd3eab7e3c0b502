/*
 * Chooses the permission helper that carries out a command on this platform.
 */
namespace Unity.Licensing.Platform.Permissions;

public interface IPermissionHelperFactory
{
    IPermissionHelper Create<T>(T cmd) where T : PermissionCommand;
}

/*
 * Exposes whether the file watcher is disabled and the current cloud environment information.
 */
namespace Unity.Licensing.Platform
{
    public interface IRunningOptions
    {
        bool DisableFileWatcher { get; }
        CloudEnvironmentInfo CurrentEnvironmentInfo { get; }
    }
}

/*
 * Holds a shared constant naming the environment variable that disables the file watcher.
 */
namespace Unity.Licensing.Platform
{
    public static class Constants
    {
        public const string DisableFileWatcherEnvVar = "UNITY_LICENSING_DISABLE_FILE_WATCHER";
    }
}

namespace Unity.Licensing.Platform
{
    /// <summary>
    /// The cloud environment the licensing client runs against (see <see cref="IRunningOptions"/>).
    /// </summary>
    public class CloudEnvironmentInfo
    {
    }
}

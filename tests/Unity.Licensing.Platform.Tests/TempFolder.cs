namespace Unity.Licensing.Platform.Tests;

/// <summary>A fresh folder under the system temp folder, deleted on dispose.</summary>
public sealed class TempFolder : IDisposable
{
    /// <summary>
    /// Every instance gets a uniquely named folder, so tests running in parallel never share one.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("licensing-tests-").FullName;

    public string Combine(params string[] parts) => System.IO.Path.Combine([Path, .. parts]);

    public void Dispose() => Directory.Delete(Path, true);
}

/*
 * Opens the CoreWLAN framework and returns the loader that keeps it loaded.
 */
namespace Unity.Licensing.Platform.MacOS;

public static class FrameworkLoaderFactory
{
    public static FrameworkLoader LinkCoreWlan()
    {
        return new FrameworkLoader("/System/Library/Frameworks/CoreWLAN.framework/CoreWLAN");
    }
}

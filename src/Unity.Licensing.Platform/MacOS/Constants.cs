/*
 * Holds the absolute path of the macOS Security framework binary.
 */
namespace Unity.Licensing.Platform.MacOS;

internal class Constants
{
    internal const string SecurityLibrary = "/System/Library/Frameworks/Security.framework/Security";
}

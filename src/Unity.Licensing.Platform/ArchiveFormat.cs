/*
 * Lists the two archive formats callers can choose: Zip and GZip.
 */
namespace Unity.Licensing.Platform
{
    public enum ArchiveFormat
    {
        Zip,
        GZip,
    }
}

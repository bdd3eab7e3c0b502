using System.Runtime.InteropServices;

namespace Unity.Licensing.Platform.Linux
{
    /// <summary>
    /// The Linux <c>struct utsname</c> filled by <see cref="LibC.uname"/>: six null-terminated fields of 65 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct UtsName
    {
        private const int k_FieldLength = 65;

        public fixed byte sysname[k_FieldLength];
        public fixed byte nodename[k_FieldLength];
        public fixed byte release[k_FieldLength];
        public fixed byte version[k_FieldLength];
        public fixed byte machine[k_FieldLength];
        public fixed byte domainname[k_FieldLength];
    }
}

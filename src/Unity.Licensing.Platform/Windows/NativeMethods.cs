/*
 * Declares kernel32 entry points and the enums and structs their parameters need. Together they
 * support a device query: open a handle with CreateFile, then pass it to DeviceIoControl with a
 * STORAGE_PROPERTY_QUERY to get back a STORAGE_DEVICE_DESCRIPTOR. A separate call,
 * GlobalMemoryStatusEx, fills a MEMORYSTATUSEX with memory figures.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Unity.Licensing.Platform.Windows
{
    /// <summary>
    /// The kernel32 calls that <see cref="SystemInfo.WindowsSystemInformation"/> reads the machine's hardware with.
    /// </summary>
    internal static class NativeMethods
    {
        private const string k_Kernel32 = "kernel32.dll";

        /// <summary>
        /// EntryPoint CreateFileW with CharSet.Unicode passes the path as UTF-16. SetLastError lets
        /// a failure be read through Marshal.GetLastWin32Error, and the SafeFileHandle closes the
        /// device handle when disposed.
        /// </summary>
        [DllImport(k_Kernel32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFileW")]
        internal static extern SafeFileHandle CreateFile(string lpFileName, EFileAccess dwDesiredAccess,
            EFileShare dwShareMode, IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition,
            EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// nInBufferSize and nOutBufferSize must equal the marshalled sizes of the two structs. On
        /// success, lpBytesReturned says how much of the descriptor was filled.
        /// </summary>
        [DllImport(k_Kernel32, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeviceIoControl(SafeFileHandle hDevice, EIOControlCode dwIoControlCode,
            ref STORAGE_PROPERTY_QUERY lpInBuffer, int nInBufferSize, out STORAGE_DEVICE_DESCRIPTOR lpOutBuffer,
            int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// MEMORYSTATUSEX is a class and so already passed by reference; [In, Out] makes the
        /// marshaller copy its fields both in and back out.
        /// </summary>
        [DllImport(k_Kernel32, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);
    }

    /// <summary>
    /// Access rights of CreateFile; none (0) opens a device to query its properties only.
    /// </summary>
    [Flags]
    internal enum EFileAccess : uint
    {
    }

    [Flags]
    internal enum EFileShare : uint
    {
        Read = 0x00000001,
        Write = 0x00000002,
    }

    internal enum ECreationDisposition : uint
    {
        /// <summary>
        /// OpenExisting fails instead of creating anything when the device path is absent.
        /// </summary>
        OpenExisting = 3,
    }

    [Flags]
    internal enum EFileAttributes : uint
    {
        Normal = 0x00000080,
    }

    internal enum EIOControlCode : uint
    {
        // CTL_CODE(IOCTL_STORAGE_BASE, 0x500, METHOD_BUFFERED, FILE_ANY_ACCESS)
        StorageQueryProperty = 0x002D1400,
    }

    internal enum STORAGE_PROPERTY_ID
    {
        StorageDeviceProperty = 0,
    }

    internal enum STORAGE_QUERY_TYPE
    {
        PropertyStandardQuery = 0,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct STORAGE_PROPERTY_QUERY
    {
        public STORAGE_PROPERTY_ID PropertyId;
        public STORAGE_QUERY_TYPE QueryType;
        /// <summary>
        /// A single byte stands for the native variable-length parameter array, which a standard
        /// device query leaves empty.
        /// </summary>
        public byte AdditionalParameters;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct STORAGE_DEVICE_DESCRIPTOR
    {
        private const int k_RawDevicePropertiesLength = 1024;

        public uint Version;
        public uint Size;
        public byte DeviceType;
        public byte DeviceTypeModifier;
        public byte RemovableMedia;
        public byte CommandQueueing;
        /// <summary>
        /// Each offset counts bytes from the start of the descriptor, and the fixed fields before
        /// RawDeviceProperties take 36 bytes. For example, a VendorIdOffset of 40 means the string
        /// starts at RawDeviceProperties[4].
        /// </summary>
        public uint VendorIdOffset;
        public uint ProductIdOffset;
        public uint ProductRevisionOffset;
        public uint SerialNumberOffset;
        public uint BusType;
        public uint RawPropertiesLength;

        /// <summary>
        /// With this 1024-byte array, the marshalled struct is 36 + 1024 = 1060 bytes, which is the
        /// out-buffer size to pass to DeviceIoControl.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = k_RawDevicePropertiesLength)]
        public byte[] RawDeviceProperties;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class MEMORYSTATUSEX
    {
        /// <summary>
        /// Marshal.SizeOf gives 2 × 4 + 7 × 8 = 64 bytes. The call reads dwLength, so it has to be
        /// set before the struct is passed in.
        /// </summary>
        public uint dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>();
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }
}

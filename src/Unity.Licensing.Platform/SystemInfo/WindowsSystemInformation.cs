/*
 * Collects machine and operating-system facts on Windows from the registry, WMI queries, a storage
 * device control call, native memory status and Environment. Every member is a static property
 * read on demand, with no shared state or caching, so each read repeats its query. Most failures
 * are caught and turned into a fallback value such as an empty string, zero or a fixed text, with
 * details sometimes written to standard error. MAC addresses come from GetMacAddressesWindows,
 * which merges PCI adapter addresses from WMI with those from CommonUtils and formats the WMI ones
 * through InsertColonEveryTwoChars.
 */
using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;
using Unity.Licensing.Platform.Windows;
using EnumerationOptions = System.Management.EnumerationOptions;

namespace Unity.Licensing.Platform.SystemInfo
{
    /// <summary>
    ///     WindowsSystemInformation
    ///     This class provides methods for getting system information on Windows
    /// </summary>
    [SupportedOSPlatform("windows")]
    // ReSharper disable once InconsistentNaming
    public static class WindowsSystemInformation
    {
        /// <summary>
        ///     CurrentOsVersionString
        ///     Gets the OS version from the registry
        ///     If unable to retrieve the value, returns an empty string
        /// </summary>
        public static string CurrentOsVersionString
        {
            get
            {
                // Any failure, such as a missing key or value leaving a null to dereference, is
                // caught and gives an empty string.
                try
                {
                    const string keyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName))
                        return key.GetValue("ProductId").ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        ///     BootDriveSerialNumber
        ///     The serial number of the device boot drive.
        ///     To be converted to a SHA256 hash
        /// </summary>
        public static string BootDriveSerialNumber
        {
            get
            {
                // Builds the device path of the system volume from the drive letter of the system
                // directory, e.g. C:\Windows\system32 becomes \\.\C:.
                var path = @"\\.\" + Environment.SystemDirectory.Split(':').FirstOrDefault() + ":";

                // The handle is opened with no read or write access, only to send a device query,
                // and shares read and write so other users of the drive are not blocked; using
                // disposes it on every return.
                using var handle = NativeMethods.CreateFile(path,
                    default(EFileAccess),
                    EFileShare.Read | EFileShare.Write,
                    IntPtr.Zero,
                    ECreationDisposition.OpenExisting,
                    EFileAttributes.Normal, IntPtr.Zero);

                if (handle.IsInvalid)
                {
                    Console.Error.WriteLine("Unable to retrieve boot drive handle");
                    return string.Empty;
                }


                // Asks for the standard device descriptor of the storage device, whose fields
                // include the serial number offset.
                var query = new STORAGE_PROPERTY_QUERY
                {
                    PropertyId = STORAGE_PROPERTY_ID.StorageDeviceProperty,
                    QueryType = STORAGE_QUERY_TYPE.PropertyStandardQuery
                };

                var querySize = Marshal.SizeOf(query);
                var response = new STORAGE_DEVICE_DESCRIPTOR();
                var responseSize = Marshal.SizeOf(response);
                var bytesReturned = 0;

                // An offset of zero means the device reports no serial number, so the result is
                // empty then as well as when the call itself fails.
                if (!NativeMethods.DeviceIoControl(handle, EIOControlCode.StorageQueryProperty,
                        ref query, querySize, out response, responseSize, out bytesReturned, IntPtr.Zero) ||
                    response.SerialNumberOffset <= 0)
                {
                    Console.Error.WriteLine("Unable to retrieve boot drive serial number");
                    return string.Empty;
                }

                try
                {
                    // SerialNumberOffset counts from the start of the descriptor, but the bytes
                    // are read from the RawDeviceProperties array, so the array's own offset
                    // inside the structure is subtracted to get an index. Example: offset 100 with
                    // the array starting at 36 gives index 64.
                    var firstByteOffset =
                        Marshal.OffsetOf(typeof(STORAGE_DEVICE_DESCRIPTOR), nameof(STORAGE_DEVICE_DESCRIPTOR.RawDeviceProperties));
                    var serialNumberPtr = response.SerialNumberOffset - firstByteOffset;
                    var devpath = new StringBuilder();
                    // Reads single-byte characters up to a zero terminator; an index past the end
                    // of the array throws and falls into the catch, giving an empty string.
                    while (response.RawDeviceProperties[serialNumberPtr] != 0)
                        devpath.Append((char)response.RawDeviceProperties[serialNumberPtr++]);
                    return devpath.ToString();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(
                        $"An issue occurred attempting to retrieve the raw boot drive properties. Exception: {e}");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        ///     BiosIdentifier
        ///     The device's motherboard BIOS serial number.
        ///     To be converted to a SHA256 hash
        /// </summary>
        public static string BIOSIdentifier
        {
            get
            {
                try
                {
                    using (var moSearcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                    using (var moReturn = moSearcher.Get())
                        foreach (var mo in moReturn)
                            using (mo)
                            {
                                // Returns on the first row, trimmed of surrounding spaces; if the
                                // query yields no rows, the loop ends and the empty string below
                                // is returned. A null serial value throws in ToString and is
                                // logged.
                                return mo.GetPropertyValue("SerialNumber").ToString().Trim();
                            }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Unable to retrieve BIOS serial number. Exception: {e}");
                }

                return string.Empty;
            }
        }

        /// <summary>
        ///     MacAddress
        ///     Returns first MAC address found
        /// </summary>
        public static string MacAddress => GetMacAddressesWindows().FirstOrDefault();

        /// <summary>
        ///     MacAddresses
        ///     Returns all PCI network adapter MAC addresses
        /// </summary>
        public static IEnumerable<string> MacAddresses => GetMacAddressesWindows();

        /// <summary>
        ///     OperatingSystem
        ///     Returns the current operating system
        /// </summary>
        public static string OperatingSystem
        {
            get
            {
                // Kept when the major and minor numbers match no case below, e.g. 10.1 or 7.0.
                var result = "Unknown Windows version";
                var version = Environment.OSVersion.Version;
                var minor = version.Minor;
                var major = version.Major;
                var build = version.Build;

                switch (major)
                {
                    case 4:
                        result = "Windows NT";
                        break;
                    case 5:
                        switch (minor)
                        {
                            case 0:
                                result = "Windows 2000";
                                break;
                            case 1:
                                result = "Windows XP";
                                break;
                            case 2:
                                result = "Windows 2003 Server";
                                break;
                        }

                        break;
                    case 6:
                        switch (minor)
                        {
                            case 0:
                                result = "Windows Vista";
                                break;
                            case 1:
                                result = "Windows 7";
                                break;
                            case 2:
                                result = "Windows 8";
                                break;
                            default:
                                // Any 6.x minor above 2 is named Windows 8.1.
                                if (minor >= 3) result = "Windows 8.1";

                                break;
                        }

                        break;
                    case 10:
                        // Windows 11 still reports 10.0, so build 22000 is the dividing line:
                        // 10.0.19045 is Windows 10 and 10.0.22631 is Windows 11.
                        if (minor == 0) result = build < 22000 ? "Windows 10" : "Windows 11";

                        break;
                    default:
                        // Only majors below 4 are mapped here; majors 7 to 9 and above 10 stay
                        // unknown.
                        if (major < 4) result = "Windows NT";

                        break;
                }

                var arch = Environment.Is64BitOperatingSystem ? " 64bit" : string.Empty;

                // Example: 10.0.22631 on a 64-bit OS gives "Windows 11 (10.0.22631) 64bit"; a
                // 32-bit OS gets no suffix.
                return $"{result} ({major}.{minor}.{build}){arch}";
            }
        }

        /// <summary>
        ///     OperatingSystemNumeric
        ///     Return the operating system numeric value used by the services to calculate Minimum OS version
        /// </summary>
        public static int OperatingSystemNumeric =>
            Environment.OSVersion.Version.Major * 100 + Environment.OSVersion.Version.Minor * 10;

        /// <summary>
        ///     ProcessorCount
        ///     Gets the number of processors
        /// </summary>
        public static int ProcessorCount => Environment.ProcessorCount;

        /// <summary>
        ///     PhysicalMemoryMB
        ///     Gets the physical memory size in megabytes.
        /// </summary>
        public static int PhysicalMemoryMB
        {
            get
            {
                var status = new MEMORYSTATUSEX();
                // When the native call fails, 0 is returned instead of a size.
                if (NativeMethods.GlobalMemoryStatusEx(status))
                {
                    // Bytes are divided by 1,048,576 and truncated, e.g. 17,179,869,184 bytes
                    // gives 16384 MB.
                    return (int)(status.ullTotalPhys / (1024 * 1024));
                }

                return 0;
            }
        }

        /// <summary>
        ///     DeviceName
        ///     Returns the computer workgroup name
        /// </summary>
        public static string DeviceName => Environment.MachineName;

        /// <summary>
        ///     DeviceModel
        ///     Returns the computer model and manufacturer
        /// </summary>
        public static string DeviceModel
        {
            get
            {
                // Stays empty if the query returns no rows or throws, because the fallback below
                // runs only inside the loop.
                var result = string.Empty;

                try
                {
                    using (var moSearcher =
                           new ManagementObjectSearcher("SELECT Manufacturer,Model FROM Win32_ComputerSystem"))
                    using (var moReturn = moSearcher.Get())
                        foreach (var mo in moReturn)
                            using (mo)
                            {
                                var manufacturer = mo.GetPropertyValue("Manufacturer")?.ToString();
                                var model = mo.GetPropertyValue("Model")?.ToString();

                                if (!string.IsNullOrEmpty(manufacturer) || !string.IsNullOrEmpty(model))
                                {
                                    // With a manufacturer but no model the text becomes "Unknown
                                    // (manufacturer)", and with both it becomes "model
                                    // (manufacturer)". Because of +=, text from several rows would
                                    // be joined.
                                    result += string.IsNullOrEmpty(model) ? "Unknown" : model;

                                    if (!string.IsNullOrEmpty(manufacturer)) result += $" ({manufacturer})";
                                }

                                if (string.IsNullOrEmpty(result))
                                {
                                    // Used when both values are empty, e.g. "processor name (16384
                                    // MB)", reading the processor name from the registry and the
                                    // memory size natively.
                                    result = $"{ProcessorType} ({PhysicalMemoryMB} MB)";
                                }
                            }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Unable to retrieve the device model information. Exception: {e}");
                }

                return result;
            }
        }

        /// <summary>
        ///     ProcessorType
        ///     Gets the processor type for the current machine
        /// </summary>
        public static string ProcessorType
        {
            get
            {
                try
                {
                    // Reads only the first processor's entry; a missing key or value throws and
                    // falls into the catch.
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0\\"))
                    {
                        var rawProcessorType = key.GetValue("ProcessorNameString").ToString();
                        // Collapses any run of two or more spaces into one, so "A   B" becomes "A
                        // B".
                        var regex = new Regex("[ ]{2,}", RegexOptions.None);

                        return regex.Replace(rawProcessorType, " ");
                    }
                }
                catch
                {
                    return "Unknown processor type";
                }
            }
        }

        /// <summary>
        ///     SystemLanguageISO
        ///     Gets the ISO system language code
        /// </summary>
        public static string SystemLanguageISO => CultureInfo.InstalledUICulture.Name;

        /// <summary>
        ///     GetMacAddressesWindows
        ///     Get's the physical mac addresses for network devices that are
        ///     connected to the PCI bus
        /// </summary>
        /// <returns>IList of string</returns>
        private static IList<string> GetMacAddressesWindows()
        {
            // The set removes duplicates across the WMI addresses and the CommonUtils addresses,
            // while the list keeps their order of discovery.
            var set = new HashSet<string>();
            // A non-rewindable enumeration lets WMI hand out each object once without keeping it,
            // which is enough because the collection is walked a single time.
            var opts = new EnumerationOptions { Rewindable = false };
            var resultAdapterMacAddresses = new List<string>();

            try
            {
                // PNPDeviceID: Plug And Play Device ID / Device ID of the bus the adapter is connected to.
                // PermanentAddress: hardware unique Mac address
                // NetworkAddresses: Current Mac address, can be modified by software

                const string query = @"SELECT PNPDeviceID,PermanentAddress,NetworkAddresses
                            FROM MSFT_NetAdapter";

                // MSFT_NetAdapter is the WMI (Windows Management Instrumentation) class that represents the physical (or virtual) network adapter
                using (var searcher = new ManagementObjectSearcher(@"root\StandardCimv2", query, opts))
                using (var collection = searcher.Get())
                    foreach (var adapter in collection)
                        using (adapter)
                        {
                            // Skips adapters whose device ID is missing or does not start with
                            // PCI.
                            if (!(adapter["PNPDeviceID"] is string id) || !id.StartsWith("PCI"))
                                continue;

                            // Current MAC Address

                            if (adapter["NetworkAddresses"] is string[] sNetworkAddresses)
                                if (sNetworkAddresses.Length > 0 && !string.IsNullOrEmpty(sNetworkAddresses[0]))
                                {
                                    // Only the first current address is taken. It is lowered in
                                    // the invariant culture and given colons, so the same address
                                    // in another letter case collapses in the set.
                                    var finalMacAddress =
                                        InsertColonEveryTwoChars(
                                            sNetworkAddresses[0].ToLower(CultureInfo.InvariantCulture));

                                    if (set.Add(finalMacAddress)) resultAdapterMacAddresses.Add(finalMacAddress);
                                }


                            // Hardware Factory MAC address
                            if (adapter["PermanentAddress"] is string sPermanentAddress)
                                if (!string.IsNullOrEmpty(sPermanentAddress))
                                {
                                    // The factory address goes through the same normalization, so
                                    // when it equals the current address only one entry is kept.
                                    var finalMacAddress =
                                        InsertColonEveryTwoChars(
                                            sPermanentAddress.ToLower(CultureInfo.InvariantCulture));

                                    if (set.Add(finalMacAddress)) resultAdapterMacAddresses.Add(finalMacAddress);
                                }
                        }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(
                    $"An error occurred when retrieving the network adapter information. Exception: {e}");
            }

            // Where(set.Add) both filters and records, so only addresses not yet seen are
            // appended, after all WMI ones. MacAddress therefore prefers a PCI adapter's current
            // address. This step also runs when the WMI query failed.
            foreach (var macAddress in CommonUtils.GetMacAddresses().Where(set.Add))
                resultAdapterMacAddresses.Add(macAddress);

            return resultAdapterMacAddresses;
        }

        /// <summary>
        ///     InsertColonEveryTwoChars
        ///     Add MAC address colon delimiters every two values
        ///     The mac address is a six-byte (48-bit) value, usually represented by six hexadecimal values separated by colons
        /// </summary>
        /// <param name="macAddr">The mac address</param>
        private static string InsertColonEveryTwoChars(string macAddr)
        {
            // Inserts a colon after every two characters, advancing i by three because each insert
            // lengthens the string: aabbccddeeff becomes aa:bb:cc:dd:ee:ff. Strings of two
            // characters or fewer come back unchanged.
            for (var i = 2; i < macAddr.Length; macAddr = macAddr.Insert(i, ":"), i++, i += 2)
            {
            }

            return macAddr;
        }
    }
}

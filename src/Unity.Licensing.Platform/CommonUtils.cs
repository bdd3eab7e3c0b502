using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace Unity.Licensing.Platform
{
    public static class CommonUtils
    {
        /// <summary>
        /// Returns the path itself when no file stands there, else a free name beside it,
        /// with a counter before the extension: "name (1).ext", "name (2).ext", ...
        /// </summary>
        public static string GetUniqueFileName(string path)
        {
            var directory = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var uniquePath = path;
            // The counter starts at 1 on every call. With "a.txt" and "a (1).txt" taken, the
            // result is "a (2).txt"; a free path is returned as it is.
            for (var i = 1; File.Exists(uniquePath); i++)
            {
                uniquePath = Path.Combine(directory, $"{name} ({i}){extension}");
            }

            return uniquePath;
        }

        /// <summary>
        /// The MAC address of each network interface of this machine, as lower-case hex pairs joined by ':'.
        /// Loopback interfaces and empty addresses are left out.
        /// </summary>
        public static IEnumerable<string> GetMacAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(adapter => adapter.GetPhysicalAddress().GetAddressBytes())
                .Where(bytes => bytes.Length > 0)
                .Select(bytes => string.Join(":", bytes.Select(b => b.ToString("x2", CultureInfo.InvariantCulture))));
        }
    }
}

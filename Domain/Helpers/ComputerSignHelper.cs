using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace TELNERIO.Domain.Helpers
{
    /// <summary>
    /// 本机标识与系统信息
    /// </summary>
    public static class ComputerSignHelper
    {
        /// <summary>
        /// A stable id of this machine: the MAC address of its first network interface by name,
        /// or the machine name where it has none.
        /// </summary>
        public static string MacId()
        {
            string mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderBy(n => n.Name, StringComparer.Ordinal)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => a.Trim('0').Length > 0);
            return mac ?? Environment.MachineName;
        }

        public static string GetOSName()
        {
            return OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "MacOS" : OperatingSystem.IsLinux() ? "Linux" : "Unix";
        }

        /// <summary>
        /// Digits and dots only.
        /// </summary>
        public static string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }
    }
}

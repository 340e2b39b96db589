using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using eSupport.Common.Client.Core;
using Microsoft.Win32;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    /// <summary>
    /// Driver versions kept in the registry rather than reported by the device.
    /// </summary>
    public class DriverVersionHelper
    {
        private const string ScanRegistryResource = "ScanRegistry.xml";

        /// <summary>
        /// The devices whose version is read from the registry (device name and registry value),
        /// from the ScanRegistry.xml resource of this assembly.
        /// </summary>
        public static List<DriverScanRegistry> GetScanRegistryFromResource()
        {
            using (Stream stream = typeof(DriverVersionHelper).Assembly.GetManifestResourceStream(ScanRegistryResource))
            {
                if (stream == null)
                    return new List<DriverScanRegistry>();
                return (List<DriverScanRegistry>)new XmlSerializer(typeof(List<DriverScanRegistry>)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Reads a string value under HKEY_LOCAL_MACHINE in its 64-bit or 32-bit view. regPath is
        /// the key path with the value name as its last segment, e.g.
        /// SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{code}\DisplayVersion; "" when the
        /// key or value is absent.
        /// </summary>
        public string GetIntelManagementComponentVersion(string regPath, bool is64)
        {
            try
            {
                int cut = regPath.LastIndexOf('\\');
                using (RegistryKey localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64 ? RegistryView.Registry64 : RegistryView.Registry32))
                using (RegistryKey key = localMachine.OpenSubKey(regPath.Substring(0, cut)))
                {
                    return key == null ? string.Empty : (key.GetValue(regPath.Substring(cut + 1)) as string ?? string.Empty);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Opens registry keys in a chosen view (32-bit or 64-bit) of a root key.
    /// </summary>
    public static class WOW6432Registry
    {
        public enum RegWow64Options
        {
            None = 0,
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200
        }

        /// <summary>parentKey is a root key such as Registry.LocalMachine.</summary>
        public static RegistryKey OpenSubKey(RegistryKey parentKey, string subKeyName, bool writable, RegWow64Options options)
        {
            RegistryView view = options == RegWow64Options.KEY_WOW64_32KEY ? RegistryView.Registry32
                : options == RegWow64Options.KEY_WOW64_64KEY ? RegistryView.Registry64 : RegistryView.Default;
            using (RegistryKey root = RegistryKey.OpenBaseKey(HiveOf(parentKey), view))
                return root.OpenSubKey(subKeyName, writable);
        }

        private static RegistryHive HiveOf(RegistryKey rootKey)
        {
            switch (rootKey.Name)
            {
                case "HKEY_CURRENT_USER": return RegistryHive.CurrentUser;
                case "HKEY_CLASSES_ROOT": return RegistryHive.ClassesRoot;
                case "HKEY_USERS": return RegistryHive.Users;
                default: return RegistryHive.LocalMachine;
            }
        }
    }

    /// <summary>A catalog Registry package entry: the driver, its registry value, its version.</summary>
    public class MsiDriverUpgradeCode
    {
        public string DriverId { get; set; }
        public string UpgradeCode { get; set; }
        public string Version { get; set; }
    }
}

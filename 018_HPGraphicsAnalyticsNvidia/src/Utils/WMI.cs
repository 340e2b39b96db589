/*
 * Reads one value from a Win32_VideoController instance. Read queries the controllers whose Name
 * equals the given name, takes the first whose PNPDeviceID contains "DEV_" plus the device id, and
 * returns the requested property. The public getters wrap Read, convert its object to text, int or
 * bool, and pass null through. Each Read runs its own WMI query.
 */
using System;
using System.Management;

namespace HPGraphicsAnalytics.Utils
{
    /// <summary>
    /// The card's video controller in WMI (Win32_VideoController), found by its name and a PNP
    /// device id naming the PCI device id. Null when there is no such controller or value.
    /// </summary>
    public static class WMI
    {
        private static object Read(string name, string deviceId, string property)
        {
            try
            {
                // Single quotes in the name are backslash-escaped so the name stays inside the WQL
                // string literal; a null name gives Name = ''.
                using (var searcher = new ManagementObjectSearcher("root\\cimv2",
                    $"SELECT * FROM Win32_VideoController WHERE Name = '{name?.Replace("'", "\\'")}'"))
                {
                    foreach (ManagementBaseObject controller in searcher.Get())
                    {
                        string pnpId = controller["PNPDeviceID"]?.ToString() ?? string.Empty;
                        // Case-insensitive substring test, e.g. device id "1234" matches
                        // "PCI\VEN_10DE&DEV_1234&…".
                        if (pnpId.IndexOf("DEV_" + deviceId, StringComparison.OrdinalIgnoreCase) >= 0)
                            return controller[property];
                    }
                }
            }
            catch (Exception)
            {
                // No WMI here.
            }
            return null;
        }

        public static string GetGPUStatus(string name, string deviceId) => Read(name, deviceId, "Status")?.ToString();

        /// <summary>
        /// "1920x1080".
        /// </summary>
        public static string GetCurrentResolution(string name, string deviceId)
        {
            // Two separate queries; if either value is missing the result is null rather than a
            // half-filled string.
            object width = Read(name, deviceId, "CurrentHorizontalResolution");
            object height = Read(name, deviceId, "CurrentVerticalResolution");
            return width == null || height == null ? null : $"{width}x{height}";
        }

        public static int? GetCurrentRefreshRate(string name, string deviceId) => ToInt(Read(name, deviceId, "CurrentRefreshRate"));

        public static int? GetConfigError(string name, string deviceId) => ToInt(Read(name, deviceId, "ConfigManagerErrorCode"));

        public static bool? GetUserConfig(string name, string deviceId)
        {
            object value = Read(name, deviceId, "ConfigManagerUserConfig");
            return value == null ? (bool?)null : Convert.ToBoolean(value);
        }

        /// <summary>
        /// Convert.ToInt32 accepts WMI's unsigned integer values, e.g. a refresh rate of 60 becomes
        /// 60.
        /// </summary>
        private static int? ToInt(object value) => value == null ? (int?)null : Convert.ToInt32(value);
    }
}

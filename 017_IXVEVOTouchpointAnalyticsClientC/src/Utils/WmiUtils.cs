/*
 * Reads properties of the first instance of a WMI class, named as "namespace:class", and can
 * convert one property to a requested type. GetWmiValue runs the query and fills a dictionary.
 * GetSingleWmiValue builds on it, and SystemInfoUtils uses that to read the BIOS serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Reads properties of the first instance of a WMI class named as "namespace:class", e.g.
    /// "root\cimv2:Win32_BIOS".
    /// </summary>
    public static class WmiUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(WmiUtils));

        /// <summary>
        /// Fills values with the requested properties of the first instance; false when there is
        /// none or the query fails.
        /// </summary>
        public static bool GetWmiValue(string classPath, out Dictionary<string, object> values, params string[] properties)
        {
            // The dictionary is created before the query, so callers get an empty one, never null,
            // when the method returns false. Keys ignore case, so "serialnumber" finds
            // "SerialNumber".
            values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // "root\cimv2:Win32_BIOS" splits at index 10 into the scope "root\cimv2" and the
                // class "Win32_BIOS". With no colon, split is -1: the default scope is used and
                // the whole text is the class name.
                int split = classPath.LastIndexOf(':');
                string scope = split > 0 ? classPath.Substring(0, split) : "root\\cimv2";
                string className = classPath.Substring(split + 1);
                string select = properties != null && properties.Length > 0 ? string.Join(",", properties) : "*";

                using (var searcher = new ManagementObjectSearcher(scope, $"SELECT {select} FROM {className}"))
                {
                    foreach (ManagementBaseObject instance in searcher.Get())
                    {
                        // Only the requested properties are copied. With none requested, the query
                        // selects every property, yet the dictionary stays empty and the method
                        // still returns true.
                        foreach (string property in properties ?? new string[0])
                        {
                            values[property] = instance[property];
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"WMI query of '{classPath}' failed :: {ex.Message}");
            }
            return false;
        }

        public static T GetSingleWmiValue<T>(string classPath, string property)
        {
            if (GetWmiValue(classPath, out var values, property) && values.TryGetValue(property, out object value) && value != null)
            {
                try
                {
                    // A value that is already a T is returned as it is. Other values are converted
                    // with the invariant culture, and a failed conversion falls through to
                    // default(T).
                    return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    LOG.Debug($"WMI value '{property}' is not a {typeof(T).Name} :: {ex.Message}");
                }
            }
            return default(T);
        }
    }

    public static class SystemInfoUtils
    {
        /// <summary>
        /// The BIOS serial number (Win32_BIOS.SerialNumber), null when WMI has none.
        /// </summary>
        public static string DeviceSerialNumber => WmiUtils.GetSingleWmiValue<string>("root\\cimv2:Win32_BIOS", "SerialNumber")?.Trim();
    }
}

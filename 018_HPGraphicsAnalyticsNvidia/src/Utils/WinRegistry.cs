using System;
using System.Globalization;
using Microsoft.Win32;

namespace HPGraphicsAnalytics.Utils
{
    public static class WinRegistry
    {
        private const string DisplayClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

        /// <summary>
        /// A value of the display driver installed for the PCI vendor and device (the driver key whose
        /// MatchingDeviceId names "ven_XXXX&amp;dev_YYYY"), converted to T (a date from "M-d-yyyy");
        /// default(T) when there is none.
        /// </summary>
        public static T GetRegistryVideoInfo<T>(string valueName, string vendorId, string deviceId)
        {
            string match = $"ven_{vendorId}&dev_{deviceId}".ToLowerInvariant();
            try
            {
                using (RegistryKey displayClass = Registry.LocalMachine.OpenSubKey(DisplayClassKey))
                {
                    foreach (string name in displayClass?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey driver = displayClass.OpenSubKey(name))
                        {
                            string matching = driver?.GetValue("MatchingDeviceId")?.ToString();
                            object value = driver?.GetValue(valueName);
                            if (matching == null || value == null || !matching.ToLowerInvariant().Contains(match))
                                continue;

                            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                            if (type == typeof(DateTime))
                                return (T)(object)DateTime.ParseExact(value.ToString(), "M-d-yyyy", CultureInfo.InvariantCulture);
                            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // No such key or value, or not a T.
            }
            return default(T);
        }
    }
}

using System;
using System.Globalization;
using Microsoft.Win32;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// The CASL layer of the support framework: installed when its registry key exists
    /// (HKLM\SOFTWARE\MellaDor\IXVEVO Support Framework\CASL), which holds its properties as named
    /// values (e.g. "Battery.Info.Supported").
    /// </summary>
    public static class CaslUtils
    {
        private const string CaslKeyPath = @"SOFTWARE\MellaDor\IXVEVO Support Framework\CASL";

        private static RegistryKey OpenCaslKey() => RegistryUtils.OpenRegistry(RegistryHive.LocalMachine, RegistryView.Registry64, CaslKeyPath);

        public static bool CaslPresent
        {
            get
            {
                using (RegistryKey key = OpenCaslKey())
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        /// The property converted to T; throws when CASL or the property is missing or not a T.
        /// </summary>
        public static T GetCaslValue<T>(string name)
        {
            using (RegistryKey key = OpenCaslKey())
            {
                object value = key?.GetValue(name) ?? throw new InvalidOperationException($"CASL property [{name}] not found.");
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }
}

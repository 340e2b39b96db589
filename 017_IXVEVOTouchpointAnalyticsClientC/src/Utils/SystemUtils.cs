using System;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class SystemUtils
    {
        private static readonly string[] BornOnDateFormats = { "yyyy/MM/dd", "MM/dd/yyyy", "yyyy-MM-dd", "yyyyMMdd" };

        /// <summary>
        /// The date the device was first started by its owner, from the BIOS setting "Born On Date"
        /// (root\IXVEVO\InstrumentedBIOS); null when the BIOS has none or it is not a date.
        /// </summary>
        public static DateTime? ReadBornOnDate()
        {
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher(@"root\IXVEVO\InstrumentedBIOS",
                    "SELECT * FROM HP_BIOSSetting WHERE Name = 'Born On Date'"))
                {
                    foreach (System.Management.ManagementBaseObject setting in searcher.Get())
                    {
                        string value = setting["Value"]?.ToString()?.Trim();
                        if (DateTime.TryParseExact(value, BornOnDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                            return date;
                    }
                }
            }
            catch (Exception)
            {
                // No BIOS settings namespace on this device.
            }
            return null;
        }
    }
}

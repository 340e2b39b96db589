using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One record of the device identity the client keeps in History\Unit.json.
    /// </summary>
    public class Unit
    {
        public string SerialNumber { get; set; }

        public string Uuid { get; set; }

        public string ProductID { get; set; }

        public DateTime DateTime { get; set; }

        /// <summary>
        /// This device as WMI describes it (BIOS serial number, product UUID and name), now (UTC).
        /// </summary>
        public static Unit CreateDefault()
        {
            return new Unit
            {
                SerialNumber = SystemInfoUtils.DeviceSerialNumber,
                Uuid = WmiUtils.GetSingleWmiValue<string>("root\\cimv2:Win32_ComputerSystemProduct", "UUID")?.Trim(),
                ProductID = WmiUtils.GetSingleWmiValue<string>("root\\cimv2:Win32_ComputerSystemProduct", "Name")?.Trim(),
                DateTime = DateTime.UtcNow
            };
        }
    }
}

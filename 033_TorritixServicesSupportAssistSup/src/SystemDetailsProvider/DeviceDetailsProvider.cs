namespace Torritix.Services.SupportAssist.SystemDetailsProvider
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Numerics;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// This system's details from WMI: service tag (the BIOS serial number) and its express service code,
    /// maker and model, operating system, BIOS, processor, memory, first and last boot, network address.
    /// </summary>
    public class DeviceDetailsProvider : IDeviceDetailsProvider
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DeviceDetailsProvider), string.Empty);

        public DeviceDetails GetDeviceDetails()
        {
            var device = new DeviceDetails { Name = Environment.MachineName, Country = RegionInfo.CurrentRegion.TwoLetterISORegionName };
            Read("SELECT SerialNumber, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS", bios =>
            {
                device.ServiceTag = Convert.ToString(bios["SerialNumber"])?.Trim();
                device.SerialNumber = device.ServiceTag;
                device.biosVersion = Convert.ToString(bios["SMBIOSBIOSVersion"]);
                device.ManufacturingDate = ToDate(bios["ReleaseDate"]);
            });
            Read("SELECT Manufacturer, Model FROM Win32_ComputerSystem", system =>
            {
                device.Company = Convert.ToString(system["Manufacturer"]);
                device.ManufacturerCode = device.Company;
                device.Model = Convert.ToString(system["Model"]);
            });
            Read("SELECT UUID FROM Win32_ComputerSystemProduct", product => device.SystemId = Convert.ToString(product["UUID"]));
            Read("SELECT Caption, Version, OSArchitecture, CSDVersion, InstallDate, LastBootUpTime, TotalVisibleMemorySize FROM Win32_OperatingSystem", os =>
            {
                device.OperatingSystem = Convert.ToString(os["Caption"]);
                device.osVersion = Convert.ToString(os["Version"]);
                device.OSArchitecture = Convert.ToString(os["OSArchitecture"]);
                device.ServicePack = Convert.ToString(os["CSDVersion"]);
                device.osSPVersion = device.ServicePack;
                device.FirstBootDate = ToDate(os["InstallDate"]);
                device.lastBootUpTime = ToDate(os["LastBootUpTime"]);
                device.SystemRam = Convert.ToString(os["TotalVisibleMemorySize"]);
            });
            Read("SELECT Name FROM Win32_Processor", processor => device.Processor = Convert.ToString(processor["Name"]));
            Read("SELECT Caption FROM Win32_TimeZone", zone => device.TimeZone = Convert.ToString(zone["Caption"]));
            Read("SELECT MACAddress, IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE", adapter =>
            {
                if (string.IsNullOrEmpty(device.MacAddress))
                {
                    device.MacAddress = Convert.ToString(adapter["MACAddress"]);
                    device.IPAddress = (adapter["IPAddress"] as string[])?.FirstOrDefault();
                }
            });
            device.Platform = Enum.GetNames(typeof(EModels)).FirstOrDefault(model => (device.Model ?? string.Empty).IndexOf(model, StringComparison.OrdinalIgnoreCase) >= 0) ?? string.Empty;
            device.SystemType = SystemUtility.Is64Bit ? "x64" : "x86";
            device.ExpressServiceCode = ToExpressServiceCode(device.ServiceTag);
            return device;
        }

        /// <summary>
        /// The express service code: the service tag read as a number in base 36, written in base 10.
        /// </summary>
        internal static string ToExpressServiceCode(string serviceTag)
        {
            if (string.IsNullOrEmpty(serviceTag) || !serviceTag.All(char.IsLetterOrDigit))
            {
                return string.Empty;
            }
            BigInteger value = BigInteger.Zero;
            foreach (char c in serviceTag.ToUpperInvariant())
            {
                value = value * 36 + (char.IsDigit(c) ? c - '0' : c - 'A' + 10);
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static void Read(string query, Action<ManagementBaseObject> read)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject result in searcher.Get())
                    {
                        read(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read " + query + ": " + ex.Message);
            }
        }

        private static DateTime ToDate(object dmtfDate)
        {
            string text = Convert.ToString(dmtfDate);
            return string.IsNullOrEmpty(text) ? DateTime.MinValue : ManagementDateTimeConverter.ToDateTime(text);
        }
    }
}

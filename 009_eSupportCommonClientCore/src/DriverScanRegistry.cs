/*
 * Pairs a device name with a registry value; it holds data only.
 */
namespace eSupport.Common.Client.Core
{
    public class DriverScanRegistry
    {
        public string DeviceName { get; set; }
        public string RegistryValue { get; set; }
    }
}

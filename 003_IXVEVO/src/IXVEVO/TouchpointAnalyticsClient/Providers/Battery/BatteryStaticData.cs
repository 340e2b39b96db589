/*
 * Holds per-instance battery identity values: serial number, design capacity and manufacturer
 * name.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{

    /// <summary>
    /// Battery static data
    /// </summary>
    public class BatteryStaticData
    {
        public string InstanceName { get; set; }

        public string SerialNumber { get; set; }

        public int DesignedCapacity { get; set; }

        public string ManufactureName { get; set; }

    }

}

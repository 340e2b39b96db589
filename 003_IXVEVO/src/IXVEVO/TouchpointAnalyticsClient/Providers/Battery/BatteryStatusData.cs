/*
 * Holds one BatteryStatus row per battery instance, as filled by BatteryHelper.GetBatteryStatus.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// Battery status data
    /// </summary>
    public class BatteryStatusData
    {

        public string InstanceName { get; set; }

        /// <summary>
        /// -1 when the reading could not be parsed.
        /// </summary>
        public int RemainingCapacity { get; set; }

        public int Voltage { get; set; }

        public int ChargeRate { get; set; }

        public int DisChargeRate { get; set; }
    }

}

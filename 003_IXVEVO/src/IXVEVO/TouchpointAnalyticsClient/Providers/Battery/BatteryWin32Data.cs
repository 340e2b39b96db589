namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// Battery Win32 data
    /// </summary>
    public class BatteryWin32Data
    {
        /// <summary>
        /// Battery Name
        /// </summary>
        public string BatteryInstance { get; set; }

        /// <summary>
        /// Design Capacity
        /// </summary>
        public int DesignCapacity { get; set; }


        /// <summary>
        /// Design Voltage
        /// </summary>

        public int DesignVoltage { get; set; }

        /// <summary>
        /// Battery status
        /// </summary>
        public string Status { get; set; }

    }
}

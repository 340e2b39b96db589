namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// Battery full charged capacity data
    /// </summary>
    public class BatteryFullChargedCapacityData
    {
        /// <summary>
        /// Key that pairs this entry with the other per-battery records of the same instance.
        /// </summary>
        public string InstanceName { get; set; }

        public int FullChargedCapacity { get; set; }
    }

}

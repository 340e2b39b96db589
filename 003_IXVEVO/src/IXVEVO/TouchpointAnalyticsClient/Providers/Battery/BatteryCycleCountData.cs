namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// Battery cycle count data
    /// </summary>
    public class BatteryCycleCountData
    {
        /// <summary>
        /// Key that pairs this entry with the other per-battery records of the same instance.
        /// </summary>
        public string InstanceName { get; set; }

        public int CycleCount { get; set; }
    }

}

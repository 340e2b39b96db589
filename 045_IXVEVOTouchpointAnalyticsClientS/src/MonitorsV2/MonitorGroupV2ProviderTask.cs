/*
 * Holds one monitor group with its provider data collector and a flag for whether the provider has
 * started.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2
{
    internal class MonitorGroupV2ProviderTask
    {
        public MonitorGroup MonitorGroup { get; set; }
        public bool ProviderStarted { get; set; }
        public ProviderDataCollector DataCollector { get; set; }
    }
}

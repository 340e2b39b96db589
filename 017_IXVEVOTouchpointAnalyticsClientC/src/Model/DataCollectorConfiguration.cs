using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Json;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Model
{
    /// <summary>
    /// Config "dataCollector": when enabled, the listed providers (lower-case names) wait
    /// ElapsedTime after a restart or resume before they collect.
    /// </summary>
    public class DataCollectorConfiguration
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        [JsonProperty("elapsedTime")]
        [JsonConverter(typeof(TouchpointAnalyticsClientTimeSpanConverter))]
        public TimeSpan ElapsedTime { get; set; }

        [JsonProperty("providerAllowed")]
        public List<string> ProviderAllowed { get; set; } = new List<string>();
    }
}

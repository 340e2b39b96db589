/*
 * JSON shape of one "monitorGroupV2" entry, which the orchestrator reads from configuration. It
 * names the group, sets its type, aggregation, transfer mode and minimum sample count, lists its
 * triggers per kind, and lists the data class keys of the monitors it covers.
 */
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Enums;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2.Confs
{
    class MonitorGroupConf
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("type")]
        public MonitorGroupType Type { get; set; }
        [JsonProperty("aggregation")]
        public AggregationType Aggregation { get; set; }
        [JsonProperty("transfer")]
        public TransferType Transfer { get; set; }
        [JsonProperty("minSamples")]
        public int MinSamples { get; set; }
        /// <summary>
        /// The trigger lists and the monitor list start out empty, so a JSON entry that omits one
        /// of these keys still yields an empty list instead of null.
        /// </summary>
        [JsonProperty("sampleTriggers")]
        public List<TriggerConf> SampleTriggers { get; set; } = new List<TriggerConf>();
        [JsonProperty("aggregationTriggers")]
        public List<TriggerConf> AggregationTriggers { get; set; } = new List<TriggerConf>();
        [JsonProperty("eventTriggers")]
        public List<TriggerConf> EventTriggers { get; set; } = new List<TriggerConf>();
        /// <summary>
        /// Each entry is matched against loaded monitors by data class key, and each match becomes
        /// its own group task.
        /// </summary>
        [JsonProperty("monitors")]
        public List<string> Monitors { get; set; } = new List<string>();
    }
}

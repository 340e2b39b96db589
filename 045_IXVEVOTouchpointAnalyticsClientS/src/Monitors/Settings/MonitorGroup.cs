using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Aggregation;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Transfer;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Settings
{
    /// <summary>
    /// One entry of the "monitorGroups" configuration list (V1): the monitors (provider names) it
    /// runs, a sample every SamplePeriod minutes, aggregated every AggregationPeriod minutes when
    /// at least SamplePointsMin samples were taken, transferred once TransferData aggregations are
    /// waiting.
    /// </summary>
    public class MonitorGroup
    {
        public string Description { get; set; }

        public string GroupVersion { get; set; }

        public int SamplePeriod { get; set; }

        public int AggregationPeriod { get; set; }

        public int SamplePointsMin { get; set; }

        public int TransferData { get; set; }

        public AggregationType AggregationType { get; set; }

        public TransferType TransferType { get; set; }

        public List<string> Monitors { get; set; } = new List<string>();

        /// <summary>
        /// Start of the window being aggregated (not part of the configuration).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime DateTime { get; set; }
    }
}

/*
 * One publisher entry of a monitor group: its type selects the publisher class, and each item in
 * Setting produces a separate publisher instance.
 */
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Enums;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings
{
    internal class MonitorSetting
    {
        [JsonProperty("type")]
        public readonly MonitorType Type;
        [JsonProperty("setting")]
        public readonly List<PublisherSetting> Setting;
    }
}

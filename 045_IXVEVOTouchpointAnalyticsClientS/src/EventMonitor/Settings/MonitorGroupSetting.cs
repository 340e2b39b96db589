/*
 * JSON shape of one monitor group read from the "eventMonitorGroup-v2" list: a name and its
 * publisher entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings
{
    internal class MonitorGroupSetting
    {
        [JsonProperty("name")] public string MonitorGroupName;

        [JsonProperty("publishers")] public readonly List<MonitorSetting> Publishers;
    }
}

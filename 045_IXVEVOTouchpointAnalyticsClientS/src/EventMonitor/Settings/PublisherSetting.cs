/*
 * Per-instance publisher settings. MonitorModel ("subscriber") is matched, ignoring case, against
 * each group's model name, and Arguments holds the JSON that the publisher deserializes into its
 * own settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings
{
    public class PublisherSetting
    {
        [JsonProperty("subscriber")]
        public readonly string MonitorModel;
        [JsonProperty("available")]
        public readonly bool Available;
        [JsonProperty("args")]
        public readonly object Arguments;
        [JsonProperty("allowedSubscribers")]
        public readonly List<string> AllowedSubscribers;
    }
}

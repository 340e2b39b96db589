using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2
{
    /// <summary>
    /// A record a monitor makes, with the monitor group it was made in.
    /// </summary>
    public abstract class MonitorDataClass : DataClass
    {
        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("groupVersion")]
        public string GroupVersion { get; set; }
    }
}

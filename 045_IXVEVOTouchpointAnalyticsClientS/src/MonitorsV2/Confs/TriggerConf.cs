/*
 * JSON trigger entry. Its type string picks the trigger class, and its raw settings string is
 * passed unchanged to that trigger's constructor.
 */
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2.Confs
{
    class TriggerConf
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("settings")]
        public string Settings { get; set; }
    }
}

/*
 * System information section of a room payload: app version, CPU model, room account ID and device
 * ID, each a string bound to a fixed JSON key; ToJson serializes the instance.
 */
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTRSystemInfo
    {
        /// <summary>
        /// Marked JsonIgnore, so these severity strings never appear in the JSON.
        /// </summary>
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_INFO = "info";
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_WARNING = "warning";

        [JsonProperty("appVersion")]
        public string appVersion { get; set; }

        [JsonProperty("cpuModel")]
        public string cpuModel { get; set; }

        [JsonProperty("roomAccountOid")]
        public string roomAccountOid { get; set; }

        [JsonProperty("deviceId")]
        public string deviceId { get; set; } 

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

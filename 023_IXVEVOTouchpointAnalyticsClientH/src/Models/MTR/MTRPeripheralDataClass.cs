/*
 * One peripheral entry with a name, an instance ID and a device ID, bound to the lower-case keys
 * in the attributes; ToJson returns the whole object as JSON text.
 */
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTRPeripheralDataClass
    {

        [JsonProperty("name")]
        public string MTRname { get; set; }
        [JsonProperty("instanceId")]
        public string MTRinstanceId { get; set; }
        [JsonProperty("deviceId")]
        public string MTRdeviceId { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

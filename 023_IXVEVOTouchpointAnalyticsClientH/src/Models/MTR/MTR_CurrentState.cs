/*
 * The currentState block of a reply: status, settings and devices, plus an id key; ToJson
 * serializes the instance.
 */
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTR_CurrentState
    {
        [JsonIgnore]
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTR_CurrentState));
        [JsonProperty("id")]
        public string responseID { get; set; }
        [JsonProperty("status")]
        public MTRStatus status { get; set; }
        /// <summary>
        /// The global:: prefix is needed because, inside this namespace, the bare name
        /// HPCaaSClientLib would resolve to IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib
        /// instead of the root namespace.
        /// </summary>
        [JsonProperty("settings")]
        public global::HPCaaSClientLib.Code.Models.MTR.MTRSettings settings { get; set; }
        [JsonProperty("devices")]
        public MTRPeripherals devices_Peripherals { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

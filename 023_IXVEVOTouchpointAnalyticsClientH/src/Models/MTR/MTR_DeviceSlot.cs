/*
 * Full room snapshot with systemInfo, status, devices and settings sections, matching the keys of
 * the first fallback literal in MTR_ConnectionFailure; ToJson writes it out with Json.NET.
 */
using log4net;
using Newtonsoft.Json;
using HPCaaSClientLib.Code.Models.MTR;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTR_DeviceSlot
    {

        [JsonIgnore]
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTR_DeviceSlot));

        
        [JsonIgnore]
        public static readonly string EVENT_TYPE_CaaS = "CaaSEvent";

        [JsonProperty("systemInfo")]
        public MTRSystemInfo MTR_SystemInfo { get; set; }
        [JsonProperty("status")]
        public MTRStatus status { get; set; }
        [JsonProperty("devices")]
        public MTRPeripherals devices { get; set; }
        /// <summary>
        /// The global:: prefix selects the root HPCaaSClientLib namespace, not the enclosing
        /// namespace that has the same last name.
        /// </summary>
        [JsonProperty("settings")]
        public global::HPCaaSClientLib.Code.Models.MTR.MTRSettings MTRsettings { get; set; }

        
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }


}

/*
 * Outer envelope of a register reply: an id and a response holding status and data. It has the
 * same shape and keys as MTR_SubscribeResponse, so one JSON text binds to either.
 */
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTR_RegisterResponse
    {
        [JsonIgnore]
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTR_RegisterResponse));
        [JsonIgnore]
        public static readonly string EVENT_TYPE_CaaS = "CAASEVENT";
        [JsonProperty("id")]
        public string responseID { get; set; }
        [JsonProperty("response")]
        public MTRResponseStatus response { get; set; }
           public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

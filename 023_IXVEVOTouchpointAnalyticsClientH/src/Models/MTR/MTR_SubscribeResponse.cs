/*
 * Outer envelope of a subscribe reply: an id plus an MTRResponseStatus response. The second
 * fallback literal in MTR_ConnectionFailure matches this shape.
 */
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTR_SubscribeResponse
    {
        [JsonIgnore]
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTR_SubscribeResponse));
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

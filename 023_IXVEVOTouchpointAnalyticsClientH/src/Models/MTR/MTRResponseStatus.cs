/*
 * Models the response object of a reply: an id, a status string, and a data block. That block's
 * currentState carries the room's status, settings and devices through MTR_CurrentState.
 */
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTRResponseStatus
    {
        [JsonProperty("id")]
        public string responseID { get; set; }

        [JsonProperty("status")]
        public string Responsestatus { get; set; }

        [JsonProperty("data")]
        public MTRData_Response data { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        [JsonIgnore]
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTRResponseStatus));
    }
    public class MTRData_Response
    {
        /// <summary>
        /// JsonIgnore keeps this ID out of both reading and writing, so JSON never sets it.
        /// </summary>
        [JsonIgnore]
        public string responseID { get; set; }
        [JsonProperty("currentState")]
        public MTR_CurrentState currentState { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        [JsonIgnore]
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MTRData_Response));

    }
}

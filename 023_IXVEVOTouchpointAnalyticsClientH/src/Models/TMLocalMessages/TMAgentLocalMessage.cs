using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.TMLocalMessages
{
    /// <summary>
    /// Envelope for messages on the agent pipe; the carried object is sent as a JSON string, not as
    /// a nested object.
    /// </summary>
    public class TMAgentLocalMessage
    {
        /// <summary>
        /// This is sender's name.
        /// </summary>
        [JsonProperty("from")]
        public string From { get; set; }

        /// <summary>
        /// This is receiver's name.
        /// </summary>
        [JsonProperty("to")]
        public string To { get; set; }

        /// <summary>
        /// This is the serialize or deserialized class that needs to pass from one name pipe to another.
        /// </summary>
        [JsonProperty("class")]
        public string Class { get; set; }

        /// <summary>
        /// This is the serialize or deserialized object that needs to pass from one name pipe to another.
        /// </summary>
        [JsonProperty("object")]
        public string Object { get; set; }
        
        /// <summary>
        /// This is the class specific constant, which is given the version number of this message class. Received message will be parsed based on the version.
        /// </summary>
        [JsonProperty("local_message_version")]
        public string local_message_version { get; set; } = "v1";

        /// <summary>
        /// Name of the agent receiving local messages.
        /// </summary>
        [JsonIgnore]
        public static readonly string AgentName = "agent";

        /// <summary>
        /// Name of this client sending local messages.
        /// </summary>
        [JsonIgnore]
        public static readonly string CaaSClientName = "CaaSClient";

        /// <summary>
        /// Protocol version used on the agent pipe.
        /// </summary>
        [JsonIgnore]
        public static readonly string ProtocolVersion = "ProviderProtocol.v3.2014-09-15";
        /// <summary>
        /// For CaasClient to TMAGENT.
        /// </summary>
        [JsonIgnore]
        public static readonly string ServerPipeName = "LHAgent2ServerForProvider";


        /// <summary>
        /// Append local message information.
        /// </summary>
        /// <param name="SenderClassName"></param>
        /// <param name="SenderClass"></param>
        /// <returns></returns>
        public static TMAgentLocalMessage FormatLocalMessage(string SenderClassName, object SenderClass)
        {
            return new TMAgentLocalMessage()
            {
                Class = SenderClassName,
                To = AgentName,
                From = CaaSClientName,
                Object = JsonConvert.SerializeObject(SenderClass)
            };
        }

        /// <summary>
        /// Tryparse return string to an Message object if it match.
        /// </summary>
        /// <param name="JsonString"></param>
        /// <param name="localMessage"></param>
        /// <returns></returns>
        public static bool IsLocalMessage(string JsonString, out TMAgentLocalMessage localMessage)
        {
            try
            {
                TMAgentLocalMessage TMAgentLocalMessage = JsonConvert.DeserializeObject<TMAgentLocalMessage>(JsonString);

                JObject jObject = JObject.Parse(JsonString);

                if (TMAgentLocalMessage != null)
                {
                    localMessage = TMAgentLocalMessage;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            localMessage = null;
            return false;
        }
    }
}

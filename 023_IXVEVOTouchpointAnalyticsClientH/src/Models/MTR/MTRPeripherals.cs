/*
 * Devices section of a room state payload: the ingest HID device, a display count, the single
 * default microphone, speakers and cameras, and arrays of all connected microphones, speakers and
 * cameras. Each entry is an MTRPeripheralDataClass, and ToJson serializes the instance through
 * Json.NET.
 */
using Newtonsoft.Json;
using HPCaaSClientLib.Code.Models.MTR;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR
{
    public class MTRPeripherals
    {
        /// <summary>
        /// These severity strings are marked JsonIgnore, so they stay out of the serialized
        /// payload.
        /// </summary>
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_INFO = "info";
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_WARNING = "warning";
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_ERROR = "error";
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_CRITICAL = "critical";

        [JsonProperty("ingestHidDevice")]
        public string ingestHidDevice { get; set; }
        /// <summary>
        /// An int, so a payload without a displayCount key leaves it at 0.
        /// </summary>
        [JsonProperty("displayCount")]
        public int displayCount { get; set; }

        [JsonProperty("defaultCommunicationMicrophone")]
        public MTRPeripheralDataClass defaultCommunicationMicrophone { get; set; }
        /// <summary>
        /// Binds only to a key spelled as in this attribute, apart from letter case; a payload that
        /// spells it otherwise leaves this property null.
        /// </summary>
        [JsonProperty("deafultCommunicationSpeaker")]
        public MTRPeripheralDataClass deafultCommunicationSpeaker { get; set; }
        [JsonProperty("defaultSpeaker")]
        public MTRPeripheralDataClass defaultSpeaker { get; set; }
        [JsonProperty("roomCamera")]
        public MTRPeripheralDataClass roomCamera { get; set; }
        [JsonProperty("contentCamera")]
        public MTRPeripheralDataClass contentCamera { get; set; }
        [JsonProperty("connectedMicrophones")]
        public MTRPeripheralDataClass[] connectedMicrophones { get; set; }
        [JsonProperty("connectedSpeakers")]
        public MTRPeripheralDataClass[] connectedSpeakers { get; set; }
        [JsonProperty("connectedCameras")]
        public MTRPeripheralDataClass[] connectedCameras { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

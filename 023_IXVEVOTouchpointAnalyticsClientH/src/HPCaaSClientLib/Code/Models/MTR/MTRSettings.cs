/*
 * Holds room settings as a flat JSON object for Newtonsoft.Json: each property maps to the key
 * named in its JsonProperty attribute, and ToJson writes the whole object back out. Property
 * initializers supply the value a key keeps when it is missing on deserialization.
 */
using Newtonsoft.Json;

namespace HPCaaSClientLib.Code.Models.MTR
{
    public class MTRSettings
    {
        /// <summary>
        /// Serialized and read under the key "teamsMeetingsEnabled", not under the property's own
        /// name; it defaults to true, as does isTeamsDefaultClient.
        /// </summary>
        [JsonProperty("teamsMeetingsEnabled")]
        public bool appVersion { get; set; } = true;

        [JsonProperty("webexMeetingsEnabled")]
        public bool webexMeetingsEnabled { get; set; }

        [JsonProperty("zoomMeetingsEnabled")]
        public bool zoomMeetingsEnabled { get; set; }

        [JsonProperty("isTeamsDefaultClient")]
        public bool isTeamsDefaultClient { get; set; } = true;

        [JsonProperty("thirdPartyMeetingGuestName")]
        public string thirdPartyMeetingGuestName { get; set; }

        [JsonProperty("thirdPartyMeetingEmail")]
        public string thirdPartyMeetingEmail { get; set; }

        [JsonProperty("modernAuthExchangeEnabled")]
        public bool modernAuthExchangeEnabled { get; set; }

        [JsonProperty("audioCaptureCommunicationsDevice")]
        public string audioCaptureCommunicationsDevice { get; set; }

        [JsonProperty("audioRenderCommunicationsDevice")]
        public string audioRenderCommunicationsDevice { get; set; }

        [JsonProperty("audioRenderDefaultDevice")]
        public string audioRenderDefaultDevice { get; set; }

        /// <summary>
        /// Both volume properties start at 50 when the key is absent or a fresh instance is built.
        /// </summary>
        [JsonProperty("audioRenderCommunicationDeviceVolume")]
        public int audioRenderCommunicationDeviceVolume { get; set; } = 50;

        [JsonProperty("audioRenderDefaultDeviceVolume")]
        public int audioRenderDefaultDeviceVolume { get; set; } = 50;

        [JsonProperty("autoScreenShare")]
        public bool autoScreenShare { get; set; }

        [JsonProperty("hideMeetingNames")]
        public bool hideMeetingNames { get; set; }

        [JsonProperty("bluetoothAdvertisementEnabled")]
        public bool bluetoothAdvertisementEnabled { get; set; }

        [JsonProperty("displayOrder")]
        public int displayOrder { get; set; }

        [JsonProperty("contentCameraId")]
        public string contentCameraId { get; set; }

        [JsonProperty("contentCameraEnhancementEnabled")]
        public bool contentCameraEnhancementEnabled { get; set; }

        [JsonProperty("contentCameraInverted")]
        public bool contentCameraInverted { get; set; }

        [JsonProperty("allowSendLogs")]
        public bool allowSendLogs { get; set; }

        [JsonProperty("theme")]
        public string theme { get; set; }

        [JsonProperty("byomAutoAcceptEnabled")]
        public bool byomAutoAcceptEnabled { get; set; }

        /// <summary>
        /// Defaults to 1, while other ints such as displayOrder default to 0.
        /// </summary>
        [JsonProperty("noOfFrontOfRoomDisplays")]
        public int noOfFrontOfRoomDisplays { get; set; } = 1;

        [JsonProperty("autoExitMeetingEnabled")]
        public bool autoExitMeetingEnabled { get; set; }

        [JsonProperty("duplicateIngestDefault")]
        public bool duplicateIngestDefault { get; set; }

        /// <summary>
        /// Uses default serializer settings, so unset strings are written as null rather than
        /// omitted, and every property appears under its attribute key.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

/*
 * Plain Json.NET binding targets for a CaaS configuration. CaaSConfig holds an availability flag,
 * provider and data-class names, a list of supported slice models, and one section each for the
 * camera, the center-of-room display and audio. The audio section nests microphone and speaker
 * device-ID lists. There is no logic here: every member is a settable auto-property.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.Config
{
    public class CaaSConfig
    {
        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET uses the property name itself as the JSON
        /// key.
        /// </summary>
        public bool Version1 { get; set; }

        [JsonProperty("available")]
        public bool Available { get; set; }
        [JsonProperty("providerName")]
        public string ProviderName { get; set; }
        [JsonProperty("dataClassKey")]
        public string DataClassKey { get; set; }
        public List<string> SupportedSliceModels { get; set; }
        public Camera Camera { get; set; }
        public CenterOfRoomDisplay CenterOfRoomDisplay { get; set; }
        public Audio Audio { get; set; }
    }
    public class Camera
    {
        public string PNPClass { get; set; }
    }
    public class CenterOfRoomDisplay
    {
        public string PNPClass { get; set; }
        public List<string> HardwareID { get; set; }
    }

    public class Microphone
    {
        public List<string> DeviceID { get; set; }
    }
    public class ConfSpeaker
    {
        public List<string> ParentPnPID { get; set; }
    }
    public class Speaker
    {
        public List<string> DeviceID { get; set; }
        public ConfSpeaker ConfSpeaker { get; set; }
    }
    public class Audio
    {
        public string PNPClass { get; set; }
        public Microphone Microphone { get; set; }
        public Speaker Speaker { get; set; }
    }
}

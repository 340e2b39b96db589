/*
 * Describes one event sent to the agent as JSON. Newtonsoft.Json maps the four instance properties
 * to snake_case keys, and severity defaults to "info".
 */
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.Events
{
    public class Event
    {
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_INFO = "info";
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_WARNING = "warning";
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_ERROR = "error";
        [JsonIgnore]
        public static readonly string SEVERITY_LEVEL_CRITICAL = "critical";
        [JsonProperty("event_type" )]
        public string EventType { get; set; }

        [JsonProperty("severity")]
        public string EventSeverity { get; set; } = SEVERITY_LEVEL_INFO;

        /// <summary>
        /// Serialized as a plain JSON string, so JSON text put here appears escaped rather than
        /// nested.
        /// </summary>
        [JsonProperty("payload")]
        public string payloadData { get; set; }

        [JsonProperty("service_key")]
        public string service_key { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}

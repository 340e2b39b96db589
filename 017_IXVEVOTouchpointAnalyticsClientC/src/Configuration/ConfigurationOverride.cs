using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// A data class that represents a configuration override.
    /// </summary>
    public class ConfigurationOverride
    {
        /// <summary>
        /// One override entry: the JSON path it replaces and the value returned for it. Value may
        /// be a JToken or a plain value.
        /// </summary>
        [JsonProperty("configuration")]
        public string Configuration { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }
    }
}

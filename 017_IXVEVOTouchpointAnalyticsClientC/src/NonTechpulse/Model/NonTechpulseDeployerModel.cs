using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.NonTechpulse.Model
{
    /// <summary>
    /// One entry of config "nonTechpulseDeployer-v1": the providers a deployer switches off.
    /// </summary>
    public class NonTechpulseDeployerModel
    {
        [JsonIgnore]
        public string Name { get; set; }

        [JsonProperty("disabledProviders")]
        public string[] DisabledProviders { get; set; } = new string[0];
    }
}

using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Model
{
    /// <summary>
    /// Carries the service map signature and the key stack used to check it.
    /// </summary>
    public class DiscoverySignatureChain
    {
        /// <summary>
        /// Service Map Signature
        /// </summary>
        [JsonProperty("service_map_signature")]
        public string ServiceMapSignature { get; set; }

        /// <summary>
        /// Signing Key
        /// </summary>
        [JsonProperty("signing_keys")]
        public SigningKeyStack SigningKeys { get; set; }
    }
    /// <summary>
    /// Discovery service V2 response payload structure
    /// </summary>
    public sealed class DSV2ResponsePayload
    {
        /// <summary>
        /// Service map data - service name, service JWT token
        /// and server public key
        /// </summary>
        [JsonProperty("service_map_data")]
        public List<ServiceMapData> ServiceMapData { get; set; }

        /// <summary>
        /// Discovery service signature chain
        /// </summary>
        [JsonProperty("discovery_signature_chain")]
        public DiscoverySignatureChain DiscoverySignatureChain { get; set; }

        /// <summary>
        /// Override base class method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var item = this;
            if (item == null)
            {
                return "No Data";
            }

            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include,
                Formatting = Formatting.None
            };

            // Delegates to a JSON ToString extension taking these settings; nulls are written out
            // and no indentation is added.
            return item.ToString(jsonSettings);
        }
    }

    /// <summary>
    /// One discovered service with its token and public key.
    /// </summary>
    public class ServiceMapData
    {
        /// <summary>
        /// Service name
        /// </summary>
        [JsonProperty("service_name")]
        public string ServiceName { get; set; }

        /// <summary>
        /// Service JWT token
        /// </summary>
        [JsonProperty("service_jwt_token")]
        public string ServiceJwtToken { get; set; }

        /// <summary>
        /// Server Public key
        /// </summary>
        [JsonProperty("server_public_key")]
        public string ServerPublicKey { get; set; }
    }

    /// <summary>
    /// One key in the signing chain; Final marks whether this key ends the validation.
    /// </summary>
    public class SigningKey
    {
        /// <summary>
        /// PEM format public key
        /// </summary>

        [JsonProperty("public_key")]
        public string PublicKey { get; set; }

        /// <summary>
        /// public key siganture
        /// </summary>

        [JsonProperty("public_key_signature")]
        public string PublicKeySignature { get; set; }

        /// <summary>
        /// Boolean flag to perform signing key validation
        /// </summary>

        [JsonProperty("final")]
        public bool Final { get; set; }
    }
}

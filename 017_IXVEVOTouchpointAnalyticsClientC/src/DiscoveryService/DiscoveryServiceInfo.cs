using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService
{
	/// <summary>
	/// DiscoveryServiceInfo
	/// </summary>
	public sealed class DiscoveryServiceInfo
	{
		/// <summary>
		/// Endpoint to discovery services.
		/// By default, point to [https://discovery.example/v2/services]
		/// </summary>
		[JsonProperty("endpoint")]
		public string Endpoint { get; set; } = "https://discovery.example/v2/services";

		/// <summary>
		/// PEM file which contains the data to construct to verify the root public key.
		/// </summary>
		[JsonProperty("pem")]
		public string PemResourceFile { get; set; } = "real_root_pubkey.pem";
	}
}

using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Enums;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Model
{
	/// <summary>
	/// Discovery Service V2 Entitlement flags
	/// </summary>
	public sealed class DSV2EntitlementFlags
	{
		/// <summary>
		/// Sent as given; payload creators replace null with an empty string.
		/// </summary>
		[JsonProperty("BIOSSmartSupportStatus")]
		public string BIOSSmartSupportStatus { get; set; }

		/// <summary>
		/// Flag for Testing Appsite, Test SmartSupport Payload 
		/// </summary>
		[JsonProperty("isTestAppsite")]
		public bool IsTestAppsite { get; set; }
	}

	/// <summary>
	/// Discovery Service Payload builder
	/// </summary>
	public sealed class DSV2RequestPayload
	{
		/// <summary>
		/// Not Applicable - default string.
		/// </summary>
		internal const string NotApplicable = "NA";

		/// <summary>
		/// SN/D-PIN
		/// </summary>
		[JsonProperty("deviceId")]
		public string DeviceId { get; set; } = NotApplicable;

		/// <summary>
		/// Bios id
		/// </summary>
		[JsonProperty("bios_uuid")]
		public string BiosUuid { get; set; } = NotApplicable;

		/// <summary>
		/// Serial Number
		/// </summary>
		[JsonProperty("serial_number")]
		public string Serial_Number { get; set; } = NotApplicable;

		/// <summary>
		/// Product SKU - a 4-digit and alpha character model code
		/// like 8BE7
		/// </summary>
		[JsonProperty("product_sku")]
		public string ProductSku { get; set; } = NotApplicable;

		/// <summary>
		/// Flag to construct payload based on Entitlement type {SN-Pin, DPin}
		/// </summary>
		/// <param name="pinType">Pin Type</param>
		public DSV2RequestPayload(DSPinTypeEnum pinType)
		{
			// The wire value is the enum name lower-cased, e.g. SnPin becomes "snpin" and DPin
			// becomes "dpin".
			PinType = pinType.ToString().ToLower();
		}

		/// <summary>
		/// SN or D PIN info available to communicate with Discovery service.
		/// </summary>
		[JsonProperty("pinType")]
		public string PinType { get; private set; }

		/// <summary>
		/// This is nothing but the SNR id for Entitlement D-Pin path.
		/// </summary>
		[JsonProperty("pin")]
		public string Pin { get; set; }

		/// <summary>
		/// If TPM pro enrolled status is True then true else False
		/// </summary>
		[JsonProperty("TPEnrollStatus")]
		public bool TPEnrollStatus { get; set; }

		/// <summary>
		/// Entitlement Flags
		/// </summary>
		[JsonProperty("entitlementFlags")]
		public DSV2EntitlementFlags EntitlementFlags { get; set; }

		/// <summary>
		/// Override base class ToString()
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			var item = this;
			if (item == null)
			{
				return "No Data Found.!!";
			}

			// Nulls are kept so every key appears in the JSON, e.g. "pin":null when no pin was
			// set.
			var jsonSettings = new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Include,
				Formatting = Formatting.None
			};

			return JsonConvert.SerializeObject(item, jsonSettings);
		}
	}
}

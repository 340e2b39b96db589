using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.SmartSupport.Helper
{
	/// <summary>
	/// Helper class for Entitlement
	/// </summary>
	public sealed class EntitlementHelper
	{
		/// <summary>
		/// Logger
		/// </summary>
		private static ILog LOG = log4net.LogManager.GetLogger(typeof(EntitlementHelper));

		/// <summary>
		/// Entitlement config is loaded once, on first use of Value, and shared by both checks in
		/// this instance.
		/// </summary>
		private readonly LazyFunc<Entitlement> _entitlementLazyInit;

		/// <summary>
		/// Instantiate the its object
		/// </summary>
		public EntitlementHelper()
		{
			// Get Entitlement info
			_entitlementLazyInit = new LazyFunc<Entitlement>(() => GetEntitlementInfo());
		}

		/// <summary>
		/// Check the given unit decrypt identity token to see if techpulse entitlement string is present
		/// </summary>
		/// <returns>True, when the techpulse name found in decoded identity token entitlement list</returns>
		public bool HaveTechpulseEntitlement()
		{
			try
			{ 
				var jwtTokenInformation = new JwtTokenInformationHelper();
				// Token entitlements are trimmed of blank entries and lower-cased here, so the
				// match below is case-insensitive and ignores duplicates.
				var entitlementHash = ConvertToHashset(input: jwtTokenInformation.GetEntitlements());

				// extract techpulse name
				var techpulseName = _entitlementLazyInit.Value.TechpulseName?.ToLower() ?? string.Empty;

				LOG.Debug($"Entitlements found :: [{entitlementHash?.Count() ?? 0}]");
				LOG.Debug($"Techpulse Entitlement Name :: [{techpulseName}]");

				//if no entitlement found, return false
				if (entitlementHash?.Count <= 0)
					return false;

				// A missing or empty configured name becomes an empty string, which never matches
				// because blank entries were already dropped.
				foreach (var item in entitlementHash ?? Enumerable.Empty<string>())
				{
					if (!string.IsNullOrWhiteSpace(item) && techpulseName == item)
						return true;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a missing token or config, falls through and reports no
				// entitlement.
				LOG.Debug($"{ex}");
			}

			return false;
		}

		/// <summary>
		/// CanExecuteCCConfig
		/// This method check the combination of ignore entitlement and entitlement from JWT TOKEN
		/// </summary>
		/// <returns></returns>
		public bool CanExecuteCCConfig()
		{
			try
			{
				var jwtTokenInformation = new JwtTokenInformationHelper();
				// Both lists are lower-cased and sorted ascending so that SequenceEqual compares
				// them as sets regardless of order or case; duplicates still count.
				var entitlementHash = (jwtTokenInformation.GetEntitlements() ?? new List<string>())
													.SortItems(valueType: StringValueCaseTypeEnum.ToLower, isDescending: false)
													.ToList();

				var entitlementCount = entitlementHash?.Count ?? 0;

				LOG.Debug($"Entitlements found :: [{entitlementHash?.Count() ?? 0}]");

				//if no entitlement found, return false
				if (entitlementCount == 0)
					return false;

				// A null entitlement passes the check below, but the log line above it
				// dereferences it first and lands in the catch, returning false.
				var entitlement = _entitlementLazyInit.Value;
				LOG.Debug($"Techpulse Entitlement Name :: [{entitlement.TechpulseName}]");
				LOG.Debug($"Ignored Entitlement combination count found from config :: [{entitlement.IgnoreCCConfig?.Count}]");

				//if entitlement is null OR IgnoreCCConfig is empty, return true
				if (entitlement == null || entitlement.IgnoreCCConfig?.Count == 0)
				{
					LOG.Debug("No Entitlement combination found, can execute CC-Config");
					return true;
				}

				// CC-Config is blocked only when a pattern holds exactly the token's entitlements,
				// e.g. pattern [B, a] blocks token [A, b] but not [a, b, c].
				foreach (var ignoreCCPattern in entitlement.IgnoreCCConfig)
				{
					LOG.Debug($"ignoreCCPattern :: {ignoreCCPattern?.ConvertToString()}");
					if (ignoreCCPattern != null && ignoreCCPattern.Count > 0)
					{
						var matchCount = ignoreCCPattern.SortItems(valueType: StringValueCaseTypeEnum.ToLower, isDescending: false)
																					.ToList()
																					.SequenceEqual(entitlementHash);

						if (matchCount)
							return false;
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				LOG.Debug($"Error in CanExecuteCCConfig :: [{ex}]");
			}

			// Reached only on exception, so any error blocks CC-Config.
			return false;
		}

		/// <summary>
		/// Get the Entitlements value from config file
		/// </summary>
		/// <returns></returns>
		private Entitlement GetEntitlementInfo()
		{
			var entitlementInfo = Entitlement.GetEntitlement();
			return entitlementInfo;
		}

		private HashSet<string> ConvertToHashset(IEnumerable<string> input, StringValueCaseTypeEnum valueType = StringValueCaseTypeEnum.ToLower)
		{
			var resultHash = new HashSet<string>();
			try
			{
				if (input == null || input.Count() == 0)
					return new HashSet<string>();

				foreach (var item in input)
				{
					if(!string.IsNullOrWhiteSpace(item))
					{
						resultHash.Add(item.ConvertToStringValueCase(convertValueTo: valueType));
					}
				}
			}
			catch (Exception ex)
			{
				LOG.Debug($"{ex}");
			}

			return resultHash ?? new HashSet<string>();
		}
	}
}

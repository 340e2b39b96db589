/*
 * Supplies per-environment access keys for outbound calls to case, client, recommendation,
 * warranty and heartbeat services. Each getter reads the environment type from the injected
 * settings on every call and picks the matching value from the TorritixServerAccessProvider
 * singleton, so a change to the setting affects the next key returned. Keys kept as arrays are
 * chosen at random with one Random instance that every getter of this object shares; single-valued
 * keys are returned as stored. Environments without a key, and any unlisted environment value,
 * yield string.Empty rather than null.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using System;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Phone home server key provider class
    /// </summary>
    public class PhoneHomeServerKeyProvider : IPhoneHomeServerKeyProvider
    {
        /// <summary>
        /// AppSettings instance
        /// </summary>
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Random generator instance
        /// </summary>
        Random randomGenerator = new Random();

        /// <summary>
        /// Copntructor to initialize the member variables
        /// </summary>
        public PhoneHomeServerKeyProvider(IAppSettings appSettings)
        {
            // The settings object itself is kept, so EnvironmentType is re-read by each getter;
            // there is no null check here, so a null argument only shows up as a
            // NullReferenceException on the first getter call.
            _appSettings = appSettings;
        }

        /// <summary>
        /// Returns the EApi key for case services; in PROD the value comes from the PH services key
        /// array, the same array the client, recommendation and warranty EApi getters draw from.
        /// </summary>
        public string GetProManageCaseServicesEApiKey()
        {
            // DEV, PERF and any enum value not listed here all end in string.Empty, so callers
            // must treat an empty result as "no key for this environment".
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageCaseServicesEApiKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageCaseServicesEApiKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageCaseServicesEApiKey;
                case EEnvironmentType.PROD:
                    // Random.Next excludes its upper bound, so with a three-element array the
                    // index is 0, 1 or 2, each possible on any call. An empty array gives Next(0,
                    // 0) = 0, and indexing then throws IndexOutOfRangeException, so the array must
                    // hold at least one key.
                    int appSACKeyIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey.Length);
                    return TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey[appSACKeyIndex];
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the SAC key for case services; unlike the EApi getter, each environment maps to
        /// one stored value with no random choice.
        /// </summary>
        public string GetProManageCaseServicesSACKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageCaseServicesSACKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageCaseServicesSACKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageCaseServicesSACKey;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.PRODProManageCaseServicesSACKey;
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Client services EApi key, with the same environment mapping as the case getter and PROD
        /// drawing from the shared PH key array.
        /// </summary>
        public string GetProManageClientServicesEApiKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageClientServicesEApiKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageClientServicesEApiKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageClientServicesEApiKey;
                case EEnvironmentType.PROD:
                    // The index is drawn fresh on each call, so two consecutive calls may return
                    // different keys; a caller that needs one key across related requests should
                    // keep the returned value.
                    int appSACKeyIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey.Length);
                    return TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey[appSACKeyIndex];
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Client services SAC key: one fixed value per environment, empty for DEV, PERF and
        /// unlisted values.
        /// </summary>
        public string GetProManageClientServicesSACKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageClientServicesSACKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageClientServicesSACKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageClientServicesSACKey;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.PRODProManageClientServicesSACKey;
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Recommendation services EApi key: per-environment values for UAT, DIT and SIT, a random
        /// PH array entry for PROD.
        /// </summary>
        public string GetProManageRecommendationServicesEApiKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageRecommendationServicesEApiKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageRecommendationServicesEApiKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageRecommendationServicesEApiKey;
                case EEnvironmentType.PROD:
                    int appSACKeyIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey.Length);
                    return TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey[appSACKeyIndex];
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Recommendation services SAC key, chosen the same way as the other SAC getters with no
        /// randomness.
        /// </summary>
        public string GetProManageRecommendationServicesSACKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageRecommendationServicesSACKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageRecommendationServicesSACKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageRecommendationServicesSACKey;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.PRODProManageRecommendationServicesSACKey;
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Warranty services EApi key; PROD again takes a random entry from the PH services array.
        /// </summary>
        public string GetProManageWarrantyServicesEApiKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageWarrantyServicesEApiKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageWarrantyServicesEApiKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageWarrantyServicesEApiKey;
                case EEnvironmentType.PROD:
                    int appSACKeyIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey.Length);
                    return TorritixServerAccessProvider.Instance.PRODProManagePHServicesEApiKey[appSACKeyIndex];
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Warranty services SAC key: fixed per-environment value, empty for DEV, PERF and unlisted
        /// values.
        /// </summary>
        public string GetProManageWarrantyServicesSACKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATProManageWarrantyServicesSACKey;
                case EEnvironmentType.DIT:
                    return TorritixServerAccessProvider.Instance.DITProManageWarrantyServicesSACKey;
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITProManageWarrantyServicesSACKey;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.PRODProManageWarrantyServicesSACKey;
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Heartbeat EApi key. Unlike the other getters, PERF has its own key array here, and DIT
        /// and SIT share one pre-production array, while DEV and unlisted values still give
        /// string.Empty. Every non-empty branch picks at random from an array.
        /// </summary>
        public string GetProManageHBServicesEApiKey()
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.DEV:
                    return string.Empty;
                case EEnvironmentType.UAT:
                    // UAT draws from its own heartbeat array, which must be non-empty for the same
                    // reason as the PROD arrays.
                    int UATIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.UATEnvironmentHeartBeatETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.UATEnvironmentHeartBeatETorritixAccessCard[UATIndex];
                case EEnvironmentType.DIT:
                // DIT has no body of its own, so it falls through to the SIT case and both
                // environments pick from the same pre-production array.
                case EEnvironmentType.SIT:
                    int PreProdIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.PreProdEnvironmentHeartBeatETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.PreProdEnvironmentHeartBeatETorritixAccessCard[PreProdIndex];
                case EEnvironmentType.PROD:
                    // PROD heartbeat keys come from a dedicated heartbeat array, not from the PH
                    // services array used by the other PROD EApi getters.
                    int PRODEAPIIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.PRODProManageHBServicesEApiKey.Length);
                    return TorritixServerAccessProvider.Instance.PRODProManageHBServicesEApiKey[PRODEAPIIndex];
                case EEnvironmentType.PERF:
                    // PERF is the only environment that gets a non-empty key from this getter
                    // while receiving string.Empty from every other getter in this class.
                    int PerfIndex = this.randomGenerator.Next(0, TorritixServerAccessProvider.Instance.PerformanceEnvironmentHeartBeatETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.PerformanceEnvironmentHeartBeatETorritixAccessCard[PerfIndex];
                default:
                    return string.Empty;
            }
        }
    }
}

/*
 * Supplies the orchestrator's inputs: the peripheral events to watch, the CaaS section of the
 * configuration file as a one-entry map, and each provider's availability flag derived from that
 * map.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.Config;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.WMI;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib
{
    public class CaasLoader
    {
        /// <summary>
        /// Defers touching TaConfigurationFile.Instance until the first GetCaaSConfig call reads
        /// Value.
        /// </summary>
        private static readonly LazyFunc<TaConfigurationFile> _taConfig;

        static CaasLoader()
        {
            _taConfig = new LazyFunc<TaConfigurationFile>(() =>
            {
                return TaConfigurationFile.Instance;
            });
        }

        public CaasLoader() { }

        /// <summary>
        /// Builds a new list holding one new event on every call, so each Load in the orchestrator
        /// gets objects it has not started before.
        /// </summary>
        public IEnumerable<IPeripheralsChangeEvent> LoadPeripherals()
        {
            return new List<IPeripheralsChangeEvent>()
            {
                new PeripheralsChangeEvent()
            };
        }

        /// <summary>
        /// Always returns exactly one entry. If the "CaaS" section is missing a default CaaSConfig
        /// is used, and a null ProviderName gives the key "", which matches an event whose Name is
        /// null or empty.
        /// </summary>
        public ConcurrentDictionary<string, CaaSConfig> GetCaaSConfig()
        {
            var output = new ConcurrentDictionary<string, CaaSConfig>();

            CaaSConfig caas = _taConfig.Value.ReadObject("CaaS")?.ConvertFromObject<CaaSConfig>()
                ?? new CaaSConfig();

            string provider = caas.ProviderName?.ToLower() ?? string.Empty;
            output[provider] = caas;

            return output;
        }

        /// <summary>
        /// Keeps the input's keys; entries with a null config are left out, and a null Available
        /// counts as false.
        /// </summary>
        public ConcurrentDictionary<string, bool> GetProvidersAvailableValue(ConcurrentDictionary<string, CaaSConfig> input)
        {
            ConcurrentDictionary<string, bool> output = new ConcurrentDictionary<string, bool>();

            foreach (KeyValuePair<string, CaaSConfig> keyValue in input ?? Enumerable.Empty<KeyValuePair<string, CaaSConfig>>())
            {
                if (keyValue.Key != null && keyValue.Value != null)
                    output[keyValue.Key] = keyValue.Value?.Available ?? false;
            }

            return output;
        }

    }
}

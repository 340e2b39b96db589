/*
 * Finds service providers in DLLs and reads which providers the configuration marks as available.
 * LoadAssembliesFromDll creates an instance of each concrete exported type and keeps the first
 * Provider that has a ServiceModule and a configured sampleFrequency, so each DLL contributes at
 * most one provider. GetProvidersAvailableValue maps each provider key under "service.providers",
 * lowercased, to its "available" flag.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Providers;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Providers
{
    internal class ServiceProvidersLoader : DynamicTypeLoader<Provider>, IProviderLoader
    {
        private static readonly ILog LOG = LogManager.GetLogger("ServiceProvidersLoader");

        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(ServiceProvidersLoader));

        /// <summary>
        /// Get the service providers
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected override List<Provider> LoadAssembliesFromDll(string fileName)
        {
            // Stays empty when the DLL cannot be loaded or no type qualifies; load errors are
            // logged, not thrown.
            List<Provider> monitorTasks = new List<Provider>();

            try
            {
                // looking for the one that has a configuration value.
                var assembly = Assembly.LoadFrom(fileName);
                List<Type> providersTypes = new List<Type>(assembly.GetExportedTypes());
                foreach (Type nextProviderType in providersTypes)
                {
                    // Interfaces and static classes also carry the Abstract attribute, so they are
                    // skipped along with abstract classes.
                    if ((nextProviderType.Attributes & TypeAttributes.Abstract) == TypeAttributes.Abstract)
                    {
                        continue;
                    }

                    try
                    {
                        // A type without a public parameterless constructor makes CreateInstance
                        // throw; that error, like a failed cast to ProviderLogInfoUtils below, is
                        // swallowed by the empty catch, and the next type is tried.
                        if (Activator.CreateInstance(nextProviderType) is Provider provider)
                        {
                            var serviceModule = provider.ServiceModule;
                            if (serviceModule != null)
                            {
                                // Only whether ReadInt returns a value is checked, not the value
                                // itself: for example, a provider named cpu is kept whenever
                                // service.providers.cpu.sampleFrequency yields an integer.
                                var frequency = TaConfigurationFile.Instance.ReadInt($"service.providers.{((ProviderLogInfoUtils)provider).Name}.sampleFrequency");
                                if (frequency.HasValue)
                                {
                                    monitorTasks.Add(provider);

                                    // we only looking for 1 per Dll.
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                string error = string.Format("Failed loading types from file {0}: {1}", fileName, e.ToString());
                LOG.ErrorFormat(error);
                _logManager.LogWindowsEventError(error, WindowsEventCodes.ET_SERVICE_GENERIC_ERROR);
            }

            return monitorTasks;
        }

        public override ConcurrentDictionary<string, bool> GetProvidersAvailableValue()
        {
            var providerConfigAvailable = new ConcurrentDictionary<string, bool>();
            // When the section is missing, an empty dictionary is returned.
            var service = _taConfig.Value.ReadObject("service.providers");
            if (service != null)
            {
                foreach (var provider in JObject.FromObject(service))
                {
                    // Keys are lowercased, so two entries that differ only in case collapse into
                    // one, with the later entry overwriting the earlier.
                    string providerNameKey = provider.Key?.ToLower();
                    if (!string.IsNullOrWhiteSpace(providerNameKey))
                    {
                        // A provider without an "available" flag, or with a null value, is
                        // recorded as unavailable.
                        bool providerValue = provider.Value?.SelectJToken<bool>("available") ?? false;
                        providerConfigAvailable[providerNameKey] = providerValue;
                    }
                }
            }
            return providerConfigAvailable;
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Core
{
    /// <summary>
    /// The client's run, once its configuration and consent are in: every provider plug-in of the
    /// Providers folder that the gate (ProviderConfigResolverPublisher) lets collect, and that is
    /// not waiting after a restart or resume, collects its data classes; they are written as a JSON
    /// array to a new file of the provider's folder under ProviderData (where DataSource reads them).
    /// </summary>
    public class Program
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Program));
        private readonly string[] _args;
        private readonly bool _collectData;
        private readonly bool _saveData;
        private readonly bool _keepProviderState;

        /// <param name="collectData">Run the providers.</param>
        /// <param name="saveData">Write what they collect to the data files.</param>
        /// <param name="keepProviderState">Keep each provider's state between runs (items seen, to report missing ones).</param>
        public Program(string[] args, bool collectData, bool saveData, bool keepProviderState)
        {
            _args = args ?? new string[0];
            _collectData = collectData;
            _saveData = saveData;
            _keepProviderState = keepProviderState;
        }

        /// <summary>
        /// Where the providers' state files are (one per provider, by name).
        /// </summary>
        public static string ProviderStateFolder => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "ProviderState");

        public void Run()
        {
            LOG.Info($"Client run [{string.Join(" ", _args)}]");
            if (!_collectData)
                return;

            var loader = new ClientProvidersLoader();
            ConcurrentDictionary<string, bool> providersAvailable = loader.GetProvidersAvailableValue();
            var deviceInformation = new DeviceInformationHelper();
            foreach (Provider provider in loader.LoadProviders())
            {
                if (!ProviderConfigResolverPublisher.Instance.GetProviderAllowedToCollectData(provider, providersAvailable, out StringBuilder message))
                {
                    LOG.Info(message);
                    continue;
                }
                if (!deviceInformation.CanCollectDataOnRestartOrResume(provider.Name.ToLower()))
                {
                    LOG.Info($"[{provider.Name}] waits after the restart or resume.");
                    continue;
                }

                try
                {
                    var collector = new DataClassCollector();
                    var state = _keepProviderState ? new ProviderStateFile(new FileInfo(Path.Combine(ProviderStateFolder, provider.Name + ".json"))) : null;
                    provider.CollectNewDataClasses(state, collector);
                    LOG.Info($"[{provider.Name}] collected [{collector.DataClasses.Count}] data class(es).");
                    if (_saveData)
                        collector.Save(provider.Name);
                }
                catch (Exception ex)
                {
                    string error = $"[{provider.Name}] failed to collect :: {ex}";
                    LOG.Error(error);
                    provider.LogWindowsEventError(error, provider.DefaultErrorCode);
                }
            }
        }

        /// <summary>
        /// Gathers what one provider collects; Save writes it as one file (none when nothing was
        /// collected).
        /// </summary>
        private sealed class DataClassCollector : IDataClassCollector
        {
            public List<DataClass> DataClasses { get; } = new List<DataClass>();

            public void Collect(DataClass dataClass) => DataClasses.Add(dataClass);

            public void Save(string providerName)
            {
                if (DataClasses.Count == 0)
                    return;
                string folder = Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, providerName);
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}.json");
                File.WriteAllText(file, JsonConvert.SerializeObject(DataClasses, Formatting.Indented));
            }
        }
    }

    /// <summary>
    /// The providers of the Providers folder (every public, non-abstract Provider type of each
    /// assembly); the configuration's "providers.&lt;name&gt;.available" tells which may run.
    /// </summary>
    public class ClientProvidersLoader : DynamicTypeLoader<Provider>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ClientProvidersLoader));

        protected override List<Provider> LoadAssembliesFromDll(string fileName)
        {
            var providers = new List<Provider>();
            foreach (Type type in GetAssemblyExportedTypes(fileName).Where(t => typeof(Provider).IsAssignableFrom(t) && !t.IsAbstract))
            {
                try
                {
                    providers.Add((Provider)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    LOG.Warn($"Unable to create provider [{type.FullName}] :: {ex.Message}");
                }
            }
            return providers;
        }

        public override ConcurrentDictionary<string, bool> GetProvidersAvailableValue()
        {
            var available = new ConcurrentDictionary<string, bool>();
            if (_taConfig.Value.ReadObject("providers") is JObject providers)
            {
                foreach (var provider in providers)
                {
                    // A missing or non-boolean "available" counts as false.
                    JToken value = (provider.Value as JObject)?["available"];
                    if (!string.IsNullOrWhiteSpace(provider.Key))
                        available[provider.Key.ToLower()] = value?.Type == JTokenType.Boolean && (bool)value;
                }
            }
            return available;
        }
    }
}

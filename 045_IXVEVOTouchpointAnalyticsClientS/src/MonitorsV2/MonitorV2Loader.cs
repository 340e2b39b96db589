/*
 * Finds, in each provider assembly, the exported concrete classes that implement IMonitor and have
 * a public parameterless constructor, creates one instance of each and keeps that list.
 * GetProvidersAvailableValue matches the class IDs listed in each configuration group against the
 * kept list. It therefore reports only monitors that the last LoadProviders call loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using log4net;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2
{
    /// <summary>
    /// Loads the V2 monitors (public classes implementing IMonitor with a parameterless constructor)
    /// from the provider assemblies, and tells which are available: a monitor takes the "available"
    /// flag of the "monitorGroupV2" group that lists its class ID.
    /// </summary>
    internal class MonitorV2Loader : DynamicTypeLoader<IMonitor>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MonitorV2Loader));
        /// <summary>
        /// Starts empty, so an availability lookup made before LoadProviders returns an empty
        /// dictionary.
        /// </summary>
        private List<IMonitor> _loaded = new List<IMonitor>();

        protected override List<IMonitor> LoadAssembliesFromDll(string fileName)
        {
            var monitors = new List<IMonitor>();
            foreach (Type type in GetAssemblyExportedTypes(fileName))
            {
                // GetConstructor(Type.EmptyTypes) finds only a public instance constructor, so
                // types whose parameterless constructor is not public are skipped.
                if (!type.IsClass || type.IsAbstract || !typeof(IMonitor).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                try
                {
                    // A constructor that throws is logged and its type skipped; the rest of the
                    // assembly still loads.
                    monitors.Add((IMonitor)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    LOG.Warn($"Unable to create monitor [{type.FullName}] :: {ex.Message}");
                }
            }
            return monitors;
        }

        public override List<IMonitor> LoadProviders()
        {
            _loaded = InternalLoadAssembly();
            return _loaded;
        }

        public override ConcurrentDictionary<string, bool> GetProvidersAvailableValue()
        {
            var available = new ConcurrentDictionary<string, bool>();
            foreach (JObject group in _taConfig.Value.ReadList<JObject>("monitorGroupV2") ?? new List<JObject>())
            {
                // When several groups list the same class ID, the later group's flag overwrites
                // the earlier one under the same key.
                bool groupAvailable = group.SelectJToken<bool>("available");
                foreach (string classId in group.SelectJToken<List<string>>("monitors") ?? new List<string>())
                {
                    foreach (IMonitor monitor in _loaded.Where(m => string.Equals(ClassId(m), classId, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Monitors with a blank name are left out; the key is the trimmed,
                        // lower-cased name.
                        if (!string.IsNullOrWhiteSpace(monitor.Name))
                            available[monitor.Name.Trim().ToLower()] = groupAvailable;
                    }
                }
            }
            return available;
        }

        /// <summary>
        /// A non-blank DataClassKey string wins; otherwise the DataClassKey attribute on
        /// DataClassType supplies the ID. When neither exists the ID is null, and the monitor
        /// matches no non-null class ID.
        /// </summary>
        private static string ClassId(IMonitor monitor) =>
            !string.IsNullOrWhiteSpace(monitor.DataClassKey) ? monitor.DataClassKey : monitor.DataClassType?.GetCustomAttribute<DataClassKey>()?.value;
    }
}

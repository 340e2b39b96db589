using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Monitoring;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors
{
    /// <summary>
    /// The V1 monitors of the Providers folder, loaded once, by provider name; and the aggregated
    /// results they leave for transfer (AGGREGATIONS_FOLDER\&lt;monitor&gt;\&lt;window start&gt;.json).
    /// </summary>
    public sealed class MonitorKeeper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MonitorKeeper));
        private static readonly Lazy<MonitorKeeper> _instance = new Lazy<MonitorKeeper>(() => new MonitorKeeper());

        private readonly MonitorsGroupV1Loader _loader = new MonitorsGroupV1Loader();
        private readonly Lazy<List<Monitor>> _monitors;

        private MonitorKeeper()
        {
            _monitors = new Lazy<List<Monitor>>(() => _loader.LoadMonitors() ?? new List<Monitor>());
        }

        public static MonitorKeeper Instance => _instance.Value;

        public IEnumerable<Monitor> Monitors => _monitors.Value;

        public int RunningMonitors => _monitors.Value.Count;

        /// <summary>
        /// Which monitors the configuration makes available (lower-cased name: available).
        /// </summary>
        public ConcurrentDictionary<string, bool> AllowedProviders => _loader.GetProvidersAvailableValue();

        /// <summary>
        /// The monitor of that provider name (case ignored), null when none is loaded.
        /// </summary>
        public Monitor this[string name] =>
            _monitors.Value.FirstOrDefault(m => string.Equals(m?.Provider?.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Writes the monitor's last aggregated result for transfer.
        /// </summary>
        public void Save(string name)
        {
            Monitor monitor = this[name];
            if (monitor?.Summary == null)
            {
                LOG.Warn($"No aggregated result of [{name}] to save.");
                return;
            }
            var file = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.AGGREGATIONS_FOLDER, monitor.Provider.Name,
                $"{monitor.Summary.AggregateTime ?? DateTime.Now.ToString("yyyyMMddTHHmmss")}_{Guid.NewGuid():N}.json"));
            file.Directory.Create();
            File.WriteAllText(file.FullName, monitor.Summary.Result.ToString(Formatting.None), new UTF8Encoding(false));
            LOG.Info($"Aggregated result of [{name}] saved to '{file.FullName}'.");
        }
    }
}

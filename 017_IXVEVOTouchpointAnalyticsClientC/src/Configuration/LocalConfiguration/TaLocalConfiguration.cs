using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.LocalConfiguration
{
    /// <summary>
    /// Machine-local configuration values that win over the downloaded ones: the JSON array of
    /// {"configuration": path, "value": value} in Configuration\Application\v2\localconfig.json of
    /// the data folder. Enabled while that file is there; read again when it changes.
    /// </summary>
    public sealed class TaLocalConfiguration
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(TaLocalConfiguration));
        private static readonly TaLocalConfiguration _instance = new TaLocalConfiguration();
        private readonly object _lock = new object();
        private DateTime _loadedWriteTime;
        private List<ConfigurationOverride> _overrides = new List<ConfigurationOverride>();

        private TaLocalConfiguration()
        {
        }

        public static TaLocalConfiguration Instance() => _instance;

        public static string FilePath => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Configuration", "Application", "v2", "localconfig.json");

        public bool LocalConfigurationEnabled => File.Exists(FilePath);

        /// <summary>
        /// The local value of the path, null when there is none.
        /// </summary>
        public ConfigurationOverride GetConfiguration(string jsonPath)
        {
            lock (_lock)
            {
                Reload();
                return _overrides.FirstOrDefault(o => o.Configuration == jsonPath);
            }
        }

        private void Reload()
        {
            try
            {
                var file = new FileInfo(FilePath);
                if (!file.Exists)
                {
                    _overrides = new List<ConfigurationOverride>();
                    return;
                }
                if (file.LastWriteTimeUtc != _loadedWriteTime)
                {
                    _overrides = JsonConvert.DeserializeObject<List<ConfigurationOverride>>(File.ReadAllText(file.FullName)) ?? new List<ConfigurationOverride>();
                    _loadedWriteTime = file.LastWriteTimeUtc;
                }
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to read local configuration :: {ex.Message}");
                _overrides = new List<ConfigurationOverride>();
            }
        }
    }
}

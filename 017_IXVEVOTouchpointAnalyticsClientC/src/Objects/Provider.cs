using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A data provider plug-in: the runner creates it from an assembly of the Providers folder and
    /// asks it for new data classes with the provider's state file and a collector.
    /// </summary>
    public abstract class Provider : ProviderLogInfoUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Provider));

        /// <summary>
        /// Detected value of an item seen on an earlier run and missing on this one.
        /// </summary>
        public const string NotDetected = "not detected";

        public abstract Type DataClassType { get; }

        /// <summary>
        /// The key of the data class the provider collects: the DataClassKey attribute of
        /// DataClassType unless a provider names another; the service keys its tasks by it.
        /// </summary>
        public virtual string DataClassKey => DataClassType?.GetCustomAttribute<Attributes.DataClassKey>()?.value;

        public virtual IProviderViewController ViewController => null;

        /// <summary>
        /// The part the Touchpoint Analytics service runs every service.providers.&lt;Name&gt;.sampleFrequency
        /// seconds; null for a provider only the client runs.
        /// </summary>
        public virtual IServiceMonitorModule<object> ServiceModule => null;

        /// <summary>
        /// The folder of the provider's assembly, where the tools it ships sit.
        /// </summary>
        public string ProviderDataSourceFolder => Path.GetDirectoryName(GetType().Assembly.Location);

        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        /// <summary>
        /// Hands the current data classes (numbered from 1 in Instance) to the collector, then each
        /// detectable item of the last run that is not among them once more, marked not detected,
        /// and keeps the current detectable items in the state file for the next run.
        /// </summary>
        protected void CollectCurrentAndMissingDataClasses(IEnumerable<DataClass> dataClasses, ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            var current = dataClasses?.Where(d => d != null).ToList() ?? new List<DataClass>();
            for (int i = 0; i < current.Count; i++)
            {
                current[i].Instance = i + 1;
                dataClassCollector.Collect(current[i]);
            }

            if (providerStateFile == null)
                return;

            var detected = current.OfType<IDetectable>().Where(d => !string.IsNullOrEmpty(d.ID))
                .GroupBy(d => d.ID).ToDictionary(g => g.Key, g => JsonConvert.SerializeObject(g.First()));

            foreach (var previous in providerStateFile.DetectedItems.Where(p => !detected.ContainsKey(p.Key)))
            {
                try
                {
                    var missing = (DataClass)JsonConvert.DeserializeObject(previous.Value, DataClassType);
                    ((IDetectable)missing).Detected = NotDetected;
                    missing.DateTime = DateTime.Now;
                    missing.Instance = 0;
                    dataClassCollector.Collect(missing);
                }
                catch (Exception ex)
                {
                    LOG.Warn($"[{Name}] Unable to report missing item [{previous.Key}] :: {ex.Message}");
                }
            }

            providerStateFile.DetectedItems = detected;
            providerStateFile.Save();
        }

        /// <summary>
        /// The data class key the provider collects: DataClassKey, else the attribute of DataClassType.
        /// </summary>
        public Attributes.DataClassKey GetDataClassKey() =>
            !string.IsNullOrWhiteSpace(DataClassKey) ? new Attributes.DataClassKey(DataClassKey) : DataClassType?.GetCustomAttribute<Attributes.DataClassKey>();
    }
}

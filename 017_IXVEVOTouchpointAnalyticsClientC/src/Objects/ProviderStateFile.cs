using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// What a provider keeps between runs, as JSON in its own file: the last record of each item it
    /// detected (by item ID). A missing or unreadable file is an empty state.
    /// </summary>
    public class ProviderStateFile
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProviderStateFile));

        public ProviderStateFile(FileInfo file)
        {
            File = file;
            try
            {
                if (file.Exists)
                {
                    DetectedItems = JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(file.FullName));
                }
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to read provider state {file.FullName} :: {ex.Message}");
            }
            DetectedItems = DetectedItems ?? new Dictionary<string, string>();
        }

        public FileInfo File { get; }

        /// <summary>
        /// Item ID → the item's last record (JSON).
        /// </summary>
        public Dictionary<string, string> DetectedItems { get; set; }

        public void Save()
        {
            File.Directory?.Create();
            System.IO.File.WriteAllText(File.FullName, JsonConvert.SerializeObject(DetectedItems, Formatting.Indented));
        }
    }
}

/*
 * Merges the aggregation files waiting in a monitor's aggregations folder into one payload with
 * the device unit and group details, writes it encrypted to the upload folder, appends the merged
 * records to the monitor's history file, deletes the merged files and schedules the cloud upload.
 * SendAggregatedContent is the only entry point and works only on files other code has already
 * written into that folder. The upload file stays in the uploader's backlog once queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Settings;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TouchpointAnalyticsClientAPI.Code.Cloud.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Transfer
{
    /// <summary>
    /// Sends a V1 monitor's aggregated results once transferData of them are waiting (all of them
    /// when the group changed): one encrypted file "JSON Files\Monitors_&lt;monitor&gt;_&lt;time&gt;.json"
    /// with the device and the results, handed to the cloud uploader at once (Synched) or at a
    /// random moment within the hour (Random). The results are kept in the monitor's history file.
    /// </summary>
    public class TransferHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TransferHandler));
        /// <summary>
        /// One static instance serves every handler and picks the Random upload delay.
        /// </summary>
        private static readonly Random _random = new Random();
        private readonly int _transferData;
        private readonly TransferType _transferType;

        public TransferHandler(int transferData, TransferType transferType)
        {
            _transferData = transferData;
            _transferType = transferType;
        }

        public void SendAggregatedContent(string monitor, MonitorGroup monitorGroup, bool uploadAllAggregated, int aggType)
        {
            var folder = new DirectoryInfo(Path.Combine(TouchpointAnalyticsClientConstants.AGGREGATIONS_FOLDER, monitor));
            // Ordinal name order puts the files oldest first, because MonitorKeeper starts each
            // name with the fixed-width window start yyyyMMddTHHmmss, whose text order matches
            // time order.
            List<FileInfo> aggregated = folder.Exists ? folder.GetFiles("*.json").OrderBy(f => f.Name, StringComparer.Ordinal).ToList() : new List<FileInfo>();
            // Math.Max makes a transferData of 0 or less act as 1. For example, transferData 3
            // with 2 files waiting returns here unless uploadAllAggregated is set. An empty folder
            // always returns.
            if (aggregated.Count == 0 || (!uploadAllAggregated && aggregated.Count < Math.Max(1, _transferData)))
            {
                LOG.Info($"[{aggregated.Count}] aggregation(s) of [{monitor}] waiting, [{_transferData}] make a transfer.");
                return;
            }

            var results = new JArray();
            foreach (FileInfo file in aggregated)
            {
                // Each file must hold a JSON array; a malformed file throws out of the method
                // before anything is written or deleted.
                foreach (JToken record in JArray.Parse(File.ReadAllText(file.FullName, Encoding.UTF8)))
                    results.Add(record);
            }

            var content = new JObject
            {
                ["unit"] = JObject.FromObject(Unit.CreateDefault()),
                ["monitor"] = monitor,
                ["monitorGroup"] = monitorGroup?.Description,
                ["groupVersion"] = monitorGroup?.GroupVersion,
                ["aggregationType"] = aggType,
                ["aggregations"] = results
            };
            var upload = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "JSON Files", $"Monitors_{monitor}_{TimeUtils.UtcNowTimestamp()}_{Guid.NewGuid():N}.json"));
            upload.Directory.Create();
            // The aggregation files are deleted only after the upload and history writes succeed,
            // so a failure before that leaves them for the next call to merge again.
            File.WriteAllText(upload.FullName, CryptoUtils.EncryptString(content.ToString(Formatting.None)));

            var history = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.MONITOR_HISTORY_FOLDER, monitor + ".json"));
            history.Directory.Create();
            // The history file gets one line per transfer, holding the whole merged array of
            // records.
            File.AppendAllText(history.FullName, results.ToString(Formatting.None) + Environment.NewLine, new UTF8Encoding(false));
            aggregated.ForEach(f => f.DeleteFile());
            LOG.Info($"[{results.Count}] aggregated record(s) of [{monitor}] ready for transfer in '{upload.Name}'.");

            var uploader = new CloudUploaderHandler();
            uploader.AddToBacklog(new List<FileInfo> { upload });
            // Random gives a uniform delay in [0, 3,600,000) milliseconds, and Synched gives zero.
            // The flush then runs as a continuation, so this method returns without waiting, and
            // the caller never sees errors from the upload.
            TimeSpan delay = _transferType == TransferType.Random ? TimeSpan.FromMilliseconds(_random.Next((int)TimeSpan.FromHours(1).TotalMilliseconds)) : TimeSpan.Zero;
            Task.Delay(delay).ContinueWith(_ => uploader.FlushBacklog());
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using TouchpointAnalyticsClientAPI.Code.Cloud.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Persistence
{
    /// <summary>
    /// One packet persistor per monitor for the life of the service, so the loop and the
    /// aggregation share its window; and the retry of transfers left undone.
    /// </summary>
    public static class PersistorFactory
    {
        private static readonly ConcurrentDictionary<string, PacketPersistor> _persistors =
            new ConcurrentDictionary<string, PacketPersistor>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The monitor's persistor; addExtensionWhenPersisting (".json" on packet files) is taken
        /// from the first call.
        /// </summary>
        public static PacketPersistor GetPacketPersistorForMonitor(string monitorName, bool addExtensionWhenPersisting)
        {
            return _persistors.GetOrAdd(monitorName, name => new PacketPersistor(name, addExtensionWhenPersisting));
        }

        /// <summary>
        /// Queues the monitor transfer files still waiting in the upload folder and sends them.
        /// </summary>
        public static void TransferRetryMonitorFolderFile()
        {
            var folder = new DirectoryInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "JSON Files"));
            if (!folder.Exists)
                return;
            var uploader = new CloudUploaderHandler();
            uploader.AddToBacklog(folder.GetFiles("Monitors_*.json").ToList());
            uploader.FlushBacklog();
        }
    }
}

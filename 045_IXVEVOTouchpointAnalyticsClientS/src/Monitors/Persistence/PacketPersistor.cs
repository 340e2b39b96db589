using System;
using System.IO;
using System.Linq;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Persistence
{
    /// <summary>
    /// The sample packets of one V1 monitor (SAMPLE_PACKET_FOLDER\&lt;monitor&gt;, one file per
    /// sample). FreezeForProcessing moves the window's packets aside (Processing), so samples taken
    /// meanwhile go to the next window; the aggregation then commits (deletes), rolls back (puts
    /// back) or cleans up (deletes) what it froze. StartTime holds the start of the running window.
    /// </summary>
    public class PacketPersistor
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PacketPersistor));
        private const string ProcessingFolderName = "Processing";
        private const string StartTimeFileName = "StartTime.txt";
        private const string PacketPrefix = "Packet_";

        private readonly object _lock = new object();
        private readonly bool _addExtensionWhenPersisting;

        public PacketPersistor(string monitorName, bool addExtensionWhenPersisting)
        {
            Bind = monitorName;
            _addExtensionWhenPersisting = addExtensionWhenPersisting;
            Folder = new DirectoryInfo(Path.Combine(TouchpointAnalyticsClientConstants.SAMPLE_PACKET_FOLDER, monitorName));
        }

        /// <summary>
        /// The monitor the packets belong to.
        /// </summary>
        public string Bind { get; }

        public DirectoryInfo Folder { get; }

        private string ProcessingFolder => Path.Combine(Folder.FullName, ProcessingFolderName);

        private string StartTimeFile => Path.Combine(Folder.FullName, StartTimeFileName);

        /// <summary>
        /// Runs of the monitor in the running window.
        /// </summary>
        public int RunInvokedCount { get; set; }

        /// <summary>
        /// Packets frozen for processing.
        /// </summary>
        public int SamplesAvailable
        {
            get
            {
                lock (_lock)
                {
                    return Directory.Exists(ProcessingFolder) ? Directory.GetFiles(ProcessingFolder, PacketPrefix + "*").Length : 0;
                }
            }
        }

        /// <summary>
        /// True when the running window's start time is stored.
        /// </summary>
        public bool FilePresent => File.Exists(StartTimeFile);

        public void Save(PacketSample packet)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Folder.FullName);
                string name = $"{PacketPrefix}{packet.DateTime:yyyyMMddTHHmmssfff}_{Guid.NewGuid():N}" + (_addExtensionWhenPersisting ? ".json" : string.Empty);
                File.WriteAllText(Path.Combine(Folder.FullName, name), packet.Serialize(), new UTF8Encoding(false));
            }
        }

        public void FreezeForProcessing()
        {
            lock (_lock)
            {
                if (!Directory.Exists(Folder.FullName))
                    return;
                Directory.CreateDirectory(ProcessingFolder);
                foreach (string packet in Directory.GetFiles(Folder.FullName, PacketPrefix + "*"))
                    File.Move(packet, Path.Combine(ProcessingFolder, Path.GetFileName(packet)));
            }
        }

        /// <summary>
        /// The frozen packets' contents, oldest first.
        /// </summary>
        public string[] GetContentForProcessing()
        {
            lock (_lock)
            {
                if (!Directory.Exists(ProcessingFolder))
                    return new string[0];
                return Directory.GetFiles(ProcessingFolder, PacketPrefix + "*").OrderBy(p => Path.GetFileName(p), StringComparer.Ordinal)
                    .Select(p => File.ReadAllText(p, Encoding.UTF8)).ToArray();
            }
        }

        public bool CommitProcessing()
        {
            try
            {
                Cleanup();
                return true;
            }
            catch (Exception ex)
            {
                LOG.Warn($"[{Bind}] Unable to commit the processed packets :: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Puts the frozen packets back, so the next aggregation takes them again.
        /// </summary>
        public void Rollback()
        {
            lock (_lock)
            {
                if (!Directory.Exists(ProcessingFolder))
                    return;
                foreach (string packet in Directory.GetFiles(ProcessingFolder, PacketPrefix + "*"))
                    File.Move(packet, Path.Combine(Folder.FullName, Path.GetFileName(packet)));
            }
        }

        /// <summary>
        /// Deletes the frozen packets.
        /// </summary>
        public void Cleanup()
        {
            lock (_lock)
            {
                if (Directory.Exists(ProcessingFolder))
                    Directory.Delete(ProcessingFolder, true);
            }
        }

        public string GetStartTime() => FilePresent ? File.ReadAllText(StartTimeFile).Trim() : null;

        public void SetStartTime(string startTime)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Folder.FullName);
                File.WriteAllText(StartTimeFile, startTime ?? string.Empty);
            }
        }
    }
}

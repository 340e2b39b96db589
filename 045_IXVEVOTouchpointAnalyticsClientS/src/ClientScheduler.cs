using System;
using System.Diagnostics;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Persistence;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    /// <summary>
    /// Runs the client program (TouchpointAnalyticsClient.exe of the installation) for its collection
    /// a day after its last run, or at once after an upgrade when it did not run today yet
    /// (ForcefullyStartCore, kept in the scheduler file), and carries out the service's control
    /// commands.
    /// </summary>
    public class ClientScheduler
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ClientScheduler));

        /// <summary>
        /// ForcefullyStartCore saves to the file it last read, so a read and its save must not
        /// interleave with another scheduler's.
        /// </summary>
        private static readonly object _scheduleLock = new object();
        private readonly string _schedulerFilePath;

        public ClientScheduler() : this(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Scheduler", "NextSchedule.json"))
        {
        }

        public ClientScheduler(string schedulerFilePath)
        {
            _schedulerFilePath = schedulerFilePath;
        }

        /// <summary>
        /// The last collection run of the client; null when none is recorded or an upgrade asks for one.
        /// </summary>
        public DateTime? PreviousExecution
        {
            get
            {
                lock (_scheduleLock)
                {
                    return ForcefullyStartCore.DeserializeObject(_schedulerFilePath).PreviousScheduleDatetime;
                }
            }
        }

        private static readonly TimeSpan Period = TimeSpan.FromDays(1);

        /// <summary>
        /// When the client's next collection is due; null: now.
        /// </summary>
        public DateTime? NextExecution => PreviousExecution?.Add(Period);

        public bool CollectionDue => !(NextExecution > DateTime.Now);

        /// <summary>
        /// Starts the client when its collection is due; true when it was started.
        /// </summary>
        public bool ExecuteIfDue() => CollectionDue && Execute();

        /// <summary>
        /// Starts the client and records the run; false when it could not be started.
        /// </summary>
        public bool Execute()
        {
            lock (_scheduleLock)
            {
                ForcefullyStartCore schedule = ForcefullyStartCore.DeserializeObject(_schedulerFilePath);
                string client = Path.Combine(TouchpointAnalyticsClientConstants.ProgramFilesFolder, TouchpointAnalyticsClientConstants.ExeName);
                try
                {
                    using (Process.Start(new ProcessStartInfo(client) { UseShellExecute = false, WorkingDirectory = TouchpointAnalyticsClientConstants.ProgramFilesFolder }))
                    {
                    }
                }
                catch (Exception ex)
                {
                    LOG.Warn($"Unable to start the client '{client}' :: {ex.Message}");
                    return false;
                }
                schedule.PreviousScheduleDatetime = DateTime.Now;
                // The schedule is saved into an existing folder only.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_schedulerFilePath)));
                return schedule.Save();
            }
        }

        public void OnCommand(TaServiceCommand command)
        {
            LOG.Info($"Service command [{command}]");
            switch (command)
            {
                case TaServiceCommand.PrintNextExection:
                    LOG.Info($"The client's next collection is due [{NextExecution?.ToString("s") ?? "now"}].");
                    break;
                case TaServiceCommand.CleanAndExecuteNow:
                    File.Delete(_schedulerFilePath);
                    Execute();
                    break;
                case TaServiceCommand.ExecuteNow:
                    Execute();
                    break;
                case TaServiceCommand.DownloadConfigAndUploadFailedFiles:
                    TaConfigDownloader.Instance.ProcessCloudConfig();
                    PersistorFactory.TransferRetryMonitorFolderFile();
                    break;
            }
        }
    }
}

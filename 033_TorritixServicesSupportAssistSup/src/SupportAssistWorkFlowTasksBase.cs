using System;
using System.Linq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The frequent workflow tick (every AppSettings.WorkflowJobFrequency minutes): the editions' tasks,
    /// and the shared steps they call (pending notifications, system images, six-hourly retry of the
    /// alert batches queued for a later try).
    /// </summary>
    public abstract class SupportAssistWorkFlowTasksBase : ISupportAssistWorkflowTasks
    {
        internal static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistWorkFlowTasksBase), string.Empty);

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { get; set; }

        [Dependency]
        public ICommunication Communication { get; set; }

        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        [Dependency]
        public IProcessHeartBeat ProcessHeartBeat { get; set; }

        [Dependency]
        public INotificationManager NotificationManager { get; set; }

        [Dependency]
        public IAppSettings AppSettings { get; set; }

        [Dependency]
        public IAutoUpdateSettings AutoUpdateSettings { get; set; }

        [Dependency]
        public IConfigurationReaderWriter ConfigurationReaderWriter { get; set; }

        public abstract void ProcessWorkFlowTask();

        /// <summary>
        /// Shows the queued notifications that were never shown and are still within their persistence
        /// time (e.g. those queued while the user could not be disturbed).
        /// </summary>
        internal virtual void ProcessNotifications()
        {
            try
            {
                foreach (NotificationModel notification in (DataAccess.GetAllValidAndNotShownNotificationQueue() ?? Enumerable.Empty<NotificationModel>())
                    .Where(n => n.Status == ENotificationStatus.DidNotShow && n.CreatedDate.AddDays(n.PersistanceDuration) >= DateTime.Now))
                {
                    NotificationManager.ShowNotificationsOnRestart(notification, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while showing the pending notifications", ex);
            }
        }

        /// <summary>
        /// Refreshes the system images (of the device model, for the UI) when the network is there.
        /// </summary>
        internal void DownloadSystemImages()
        {
            if (Communication.IsNetworkConnectionAvailable())
            {
                SupportAssistProcessor.DownloadSystemImages();
            }
        }

        /// <summary>
        /// Every six hours (SixHoursWorkFlowTimeStamp holds the next due time in Unix seconds): runs the
        /// alert batches queued for another try (those older than AppSettings.AlertProcessingFrequency).
        /// The first run only records the due time.
        /// </summary>
        internal void PerformSixHoursTask()
        {
            try
            {
                string nextRun = DataAccess.GetAppSettingValue(EAppSetting.SixHoursWorkFlowTimeStamp);
                if (!string.IsNullOrEmpty(nextRun) && Convert.ToInt64(nextRun).ConvertToSystemDateTimeFromUnixTimeStamp() >= DateTime.Now)
                {
                    return;
                }
                DataAccess.SaveAppSettingValue(EAppSetting.SixHoursWorkFlowTimeStamp, DateTime.Now.AddHours(6).ToUnixTimeStamp().ToString(), false);
                if (string.IsNullOrEmpty(nextRun))
                {
                    return;
                }
                Logger.Info("Starting six hours workflow execution");
                foreach (string batchId in (DataAccess.GetEnquedBatches(AppSettings.AlertProcessingFrequency) ?? Enumerable.Empty<string>()).ToList())
                {
                    SupportAssistAlertProcessor.ProcessEnquedAlerts(batchId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while performing the six hours task", ex);
            }
        }
    }
}

/*
 * Decides whether to show a notification after a passive driver fix run, and schedules deferred
 * reminders for it. GetLastExecutedDriverScanNotificationStatus reads the last stored driver scan
 * record and maps its install results to one notification type. IsPassiveDriverScanRetryAllowed
 * combines that type with retry and defer counters kept as app-setting extension values. Deferring
 * raises the defer counter, stores a launch time in epoch seconds and restarts a static timer,
 * whose ticks open the notification UI once that time has passed. The counters and the launch time
 * are always deleted together when retries are refused.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    using System;
    using System.Linq;
    using System.Timers;
    using UtilityFiles;
    using DomainModel;
    using Logger;
    using Unity;
    using SupportAssistInfrastructure.RemoteCommandExecution;
    using Persistence.Helpers;
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using System.Collections.Generic;
    using System.Reflection;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

    public class PassiveDriverScanNotificationManager : IPassiveDriverScanNotificationManager
    {
        #region Private Members

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PassiveDriverScanNotificationManager), Assembly.GetExecutingAssembly().GetName().Version.ToString());

        /// <summary>
        /// Only this command name can be retried; string.Equals here is ordinal and case-sensitive.
        /// </summary>
        private const string DriverFixCommand = "DRVFIX";
        /// <summary>
        /// Static, so every instance shares one timer; StartTimer disposes any previous timer
        /// before replacing it.
        /// </summary>
        private static System.Timers.Timer _timer;
        /// <summary>
        /// 1,800,000 ms is 30 minutes between ticks.
        /// </summary>
        private readonly int _timerInterval = 1800000;

        #endregion

        #region Properties

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the last executed driver scan notification status.
        /// </summary>
        /// <returns>The last executed driver scan notification status.</returns>
        public string GetLastExecutedDriverScanNotificationStatus()
        {
            try
            {
                Logger.Debug(">> GetLastExecutedDriverScanNotificationStatus.");

                // The null-conditional chain turns a missing record or missing details into null,
                // which falls through to the empty-string result.
                IList<DriverInstallDetails> installedDriverDetails = DataAccess.GetLastTechDirectDriversAndDownloadsScanRecord()?
                    .RemoteCommandDriversAndDownloadsDetails?.InstalledDrivers;

                if (installedDriverDetails != null && installedDriverDetails.Count > 0)
                {
                    // The checks run in a fixed priority: AC power, then reboot, then failed
                    // install or download. Example: one driver needing a reboot plus another with
                    // status Failed returns RebootRequired.
                    if (installedDriverDetails.Any(x => x.InstallationErrorCode.Equals(EDriverInstallationErrorCode.AcPowerAdapter)))
                    {
                        Logger.Info("AC Power Adapter is required");
                        return PassiveDriverScanNotificationType.AcPowerRequired.ToString();
                    }

                    if (installedDriverDetails.Any(x => x.InstallationErrorCode.Equals(EDriverInstallationErrorCode.RebootRequired)))
                    {
                        Logger.Info("Reboot is required");
                        return PassiveDriverScanNotificationType.RebootRequired.ToString();
                    }

                    if (installedDriverDetails.Any(x => x.Status.Equals(ERecommendationStatus.Failed) || x.Status.Equals(ERecommendationStatus.FailedToDownload)))
                    {
                        Logger.Info("Driver installation Retry is required");
                        return PassiveDriverScanNotificationType.RetryRequired.ToString();
                    }

                    Logger.Debug("<< GetLastExecutedDriverScanNotificationStatus.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetLastExecutedDriverScanNotificationStatus.", ex);
            }

            // An empty string means no notification is needed. It is also returned for an empty
            // list, for no match and for any exception above.
            return string.Empty;
        }

        /// <summary>
        /// Determines whether [is passive driver scan retry allowed] [the specified command name].
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="status">The status.</param>
        /// <returns>
        ///   <c>true</c> if [is passive driver scan retry allowed] [the specified command name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPassiveDriverScanRetryAllowed(string commandName, RemoteCommandWorkflowExecutionStatusEnum status)
        {
            // Any other command, including a null or empty name, never gets a retry.
            if (string.IsNullOrEmpty(commandName) || !commandName.Equals(DriverFixCommand))
            {
                return false;
            }

            // A successful run that leaves nothing to notify ends the retry cycle, so the stored
            // counters and the launch time are cleared.
            if (status == RemoteCommandWorkflowExecutionStatusEnum.Success && string.IsNullOrEmpty(GetLastExecutedDriverScanNotificationStatus()))
            {
                DeleteAllPassiveDriverScanDeferDetails();
                return false;
            }

            // Missing or non-numeric stored values count as 0.
            int retryCount = GetPassiveDriverScanRetryCount();
            int deferCount = GetPassiveDriverScanDeferCount();

            // Each counter has a limit of 2. Retry 1 with defer 1 is still allowed; retry 2 or
            // defer 2 clears all stored state and refuses.
            if (retryCount >= 2 || deferCount >= 2)
            {
                DeleteAllPassiveDriverScanDeferDetails();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Initiates the UI.
        /// </summary>
        public void LaunchPassiveDriverScanNotification()
        {
            // Requests the notification UI action as a modal dialog through the processor.
            CommandLineArgs commandLineArgs = new CommandLineArgs()
            {
                Action = "PassiveDriverScanNotification",
                Mode = ApplicationConstant.LaunchMode.ModalDialog.ToString()
            };

            SupportAssistProcessor.LaunchUI(commandLineArgs);
        }

        /// <summary>
        /// Defers the passive driver scan notification.
        /// </summary>
        public void DeferPassiveDriverScanNotification()
        {
            // Read, increment and write back. A stored "1" becomes "2", which makes the next
            // IsPassiveDriverScanRetryAllowed call refuse.
            int deferCount = GetPassiveDriverScanDeferCount();

            deferCount++;

            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanDeferCount, deferCount.ToString());

            // The launch time is set 29 minutes ahead, so it has already passed when the first
            // 30-minute tick fires.
            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanLaunchTimer, GetEpochTime(DateTime.Now.AddMinutes(29)).ToString());

            StartTimer();
        }

        /// <summary>
        /// Increments the retry passive driver scan count.
        /// </summary>
        public void IncrementRetryPassiveDriverScanCount()
        {
            // Same read-increment-write as deferral. A missing value starts from 0, so the first
            // call stores "1".
            int retryCount = GetPassiveDriverScanRetryCount();

            retryCount++;

            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanRetryCount, retryCount.ToString());
        }

        #endregion

        #region Private Methods        

        /// <summary>
        /// Starts the timer.
        /// </summary>
        private void StartTimer()
        {
            // Disposing first keeps only one live timer when deferral happens more than once.
            _timer?.Dispose();
            _timer = new Timer(_timerInterval);
            _timer.Elapsed += OnTimerElapsedEvent;
            // AutoReset keeps the timer ticking every 30 minutes until StopTimer runs.
            _timer.AutoReset = true;
            _timer.Enabled = true;
            Logger.Debug("Timer Started.");
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        private void StopTimer()
        {
            if (null == _timer)
            {
                return;
            }

            // The timer is disabled before it is disposed so that no further Elapsed event is
            // scheduled.
            _timer.AutoReset = false;
            _timer.Enabled = false;
            _timer.Stop();
            _timer.Dispose();

            Logger.Debug("Timer Stopped.");
        }

        /// <summary>
        /// Raised when [timer elapsed event].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnTimerElapsedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                Logger.Debug(">> OnTimerElapsedEvent.");

                // The stored launch time drives the timer. Once
                // DeleteAllPassiveDriverScanDeferDetails removes it, the next tick stops the
                // timer.
                string timerExpiryValue = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanLaunchTimer);

                if (!string.IsNullOrEmpty(timerExpiryValue))
                {
                    // Convert.ToInt32 throws on a non-numeric value, and the catch below then
                    // stops the timer. The timer is not stopped after a launch, so the
                    // notification opens again on each later tick while the value remains.
                    if (Convert.ToInt32(timerExpiryValue) < System.DateTime.Now.ToUnixTimeStamp())
                    {
                        LaunchPassiveDriverScanNotification();
                    }
                }
                else
                {
                    StopTimer();
                }

                Logger.Debug("<< OnTimerElapsedEvent.");
            }
            catch (Exception exception)
            {
                Logger.Error("Error in OnTimerElapsedEvent method.", exception);
                // Any failure stops further ticks.
                StopTimer();
            }
        }

        /// <summary>
        /// Gets the passive driver scan defer count.
        /// </summary>
        private int GetPassiveDriverScanDeferCount()
        {
            // TryParse leaves deferCount at 0 when the value is missing or invalid; its bool
            // result is ignored.
            int.TryParse(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanDeferCount), out int deferCount);

            return deferCount;
        }

        /// <summary>
        /// Gets the passive driver scan retry count.
        /// </summary>
        private int GetPassiveDriverScanRetryCount()
        {
            int.TryParse(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanRetryCount), out int retryCount);

            return retryCount;
        }

        /// <summary>
        /// Deletes all passive driver scan defer details.
        /// </summary>
        private void DeleteAllPassiveDriverScanDeferDetails()
        {
            // Both counters and the launch time are removed together, which resets the whole retry
            // and defer cycle.
            DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanRetryCount);

            DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanDeferCount);

            DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanLaunchTimer);
        }

        /// <summary>
        /// Gets the epoch time.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        private int GetEpochTime(DateTime dateTime)
        {
            // Whole seconds since 1970-01-01, taken from the given time as-is with no UTC
            // conversion; any fraction is truncated. Example: 1970-01-01 00:01:30.9 gives 90.
            return (int)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        #endregion
    }
}

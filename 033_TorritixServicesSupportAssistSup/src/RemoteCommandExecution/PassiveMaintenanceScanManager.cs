namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    using System;
    using System.Reflection;
    using System.Timers;
    using DataAccessLayer;
    using DomainModel;
    using Logger;
    using Unity;
    using Persistence.Helpers;
    using SupportAssistInfrastructure.RemoteCommandExecution;
    using UtilityFiles;

    /// <summary>
    /// Handles the passive maintenance prompt: it checks whether a session may start, runs the
    /// scan, and lets the user defer it, with the deferrals kept in memory.
    /// </summary>
    public class PassiveMaintenanceScanManager : IPassiveMaintenanceScanManager
    {
        #region Private Members

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PassiveMaintenanceScanManager), Assembly.GetExecutingAssembly().GetName().Version.ToString());
        /// <summary>
        /// This timer is static and separate from the driver notification timer, so the two cycles
        /// tick on their own.
        /// </summary>
        private static Timer _timer;
        /// <summary>
        /// 1800000 ms is a 30 minute check interval.
        /// </summary>
        private readonly int _timerInterval = 1800000;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the SupportAssist processor.
        /// </summary>
        /// <value>
        /// The SupportAssist processor.
        /// </value>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Gets or sets the support assist remote command processor.
        /// </summary>
        /// <value>
        /// The support assist remote command processor.
        /// </value>
        [Dependency]
        public ISupportAssistRemoteCommandProcessor SupportAssistRemoteCommandProcessor { get; set; }

        /// <summary>
        /// Gets or sets the data access.
        /// </summary>
        /// <value>
        /// The data access.
        /// </value>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IPassiveRemoteCommandProcessor PassiveRemoteCommandProcessor { get; set; }

        [Dependency]
        public IPassiveDriverScanNotificationManager PassiveDriverScanNotificationManager { get; set; }

        /// <summary>
        /// The deferral count lives only in memory and is static, so a process restart sets it back
        /// to 0.
        /// </summary>
        public static int DeferralCount { get; set; }

        #endregion        

        #region Public Methods

        /// <summary>
        /// Validates and Opens the passive maintenance popup.
        /// </summary>
        public void ValidateAndOpenPassiveMaintenancePopup()
        {
            try
            {
                Logger.Info(">> ValidateAndOpenPassiveMaintenancePopup");

                //Validate is it a valid passive session? Execute and valiate all entitlement conditions
                if (PassiveRemoteCommandProcessor.IsValidPassiveSession())
                {
                    // The prompt opens only after every session check passes and a valid command
                    // has been found.
                    LaunchPassiveScanConfirmationModal();
                }

                Logger.Debug("<< ValidateAndOpenPassiveMaintenancePopup");

            }
            catch (Exception ex)
            {
                Logger.Error("Error in ValidateAndOpenPassiveMaintenancePopup method", ex);
            }
        }

        /// <summary>
        /// Runs the passive maintenance scan.
        /// </summary>
        public void RunPassiveMaintenanceScan()
        {
            try
            {
                Logger.Debug(">> RunPassiveMaintenanceScan");

                //Reset passive scan deferrral count
                ResetPassiveMaintenanceScanDeferralCount();

                //Reset passive scan timer
                DataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.PassiveMaintenanceScanLaunchTimer);

                //Save next run time to current time + 4 hours.
                DataAccess.SaveAppSettingValue(EAppSetting.StartNextPassiveMaintenanceScanInEpochTime, DateTime.Now.AddHours(4).ToUnixTimeStamp().ToString());

                // Counters and the timer are cleared before the commands run, so a deferral left
                // pending cannot bring the prompt back during the scan.
                SupportAssistRemoteCommandProcessor.ProcessSupportAssistTechDirectRemoteCommands(RemoteCommandExecutionModeEnum.Passive);

                Logger.Debug("<< RunPassiveMaintenanceScan");

            }
            catch (Exception ex)
            {
                Logger.Error("Error in RunPassiveMaintenanceScan method", ex);
            }
        }

        /// <summary>
        /// Retries the passive driver scan.
        /// </summary>
        public void RetryPassiveDriverScan()
        {
            try
            {
                Logger.Debug(">> RetryPassiveDriverScan");

                // The retry count is raised before the scan starts, so the limit check after the
                // run already sees this attempt.
                PassiveDriverScanNotificationManager.IncrementRetryPassiveDriverScanCount();

                RunPassiveMaintenanceScan();

                Logger.Debug("<< RetryPassiveDriverScan");
            }
            catch (Exception ex)
            {
                Logger.Error("Error in RetryPassiveDriverScan method", ex);
            }
        }

        /// <summary>
        /// Called to Reset passive maintenance scan deferral count
        /// </summary>
        public void ResetPassiveMaintenanceScanDeferralCount()
        {
            // This also stops any pending deferral timer so the prompt is not reopened.
            DeferralCount = 0;

            // stop timer when deferral count is reset
            StopTimer();

            Logger.Info("Passive Maintenance DeferralCount value is Reset");
        }

        /// <summary>
        /// Called to get passive maintenance scan remaining deferral count
        /// </summary>
        public int GetPassiveMaintenanceScanRemainingDeferralCount()
        {
            // At most two deferrals are allowed; with three or more deferrals the result is
            // clamped to 0 instead of going negative.
            int remainingDeferralCount = 2 - DeferralCount;

            if (remainingDeferralCount < 0)
            {
                return 0;
            }
            else
            {
                return remainingDeferralCount;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Defers the passive maintenance scan.
        /// </summary>
        public void DeferPassiveMaintenanceScan()
        {
            try
            {
                Logger.Debug(">> DeferPassiveMaintenanceScan");

                //Save next run time to current time + 29 minutes; hence allowing 1 minute for popup to close.
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.PassiveMaintenanceScanLaunchTimer, DateTime.Now.AddMinutes(29).ToUnixTimeStamp().ToString());

                //Increment deferral count
                DeferralCount = DeferralCount + 1;

                // Each deferral makes a new static timer that replaces the reference to the
                // previous one.
                StartTimer();

                Logger.Debug("<< DeferPassiveMaintenanceScan");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while deferring Passive Maintenance Scan", ex);
            }
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        private void StartTimer()
        {
            _timer = new Timer(_timerInterval);
            _timer.Elapsed += OnTimerElapsedEvent;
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

                string timerExpiryValue = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.PassiveMaintenanceScanLaunchTimer);

                if (!string.IsNullOrEmpty(timerExpiryValue))
                {
                    // The stored value must parse as an int; a bad value is caught below and stops
                    // the timer.
                    if (Convert.ToInt32(timerExpiryValue) < System.DateTime.Now.ToUnixTimeStamp())
                    {
                        ValidateAndOpenPassiveMaintenancePopup();
                    }
                }
                else
                {
                    // If the launch time was deleted, for example by RunPassiveMaintenanceScan,
                    // the timer ends itself.
                    StopTimer();
                }

                Logger.Debug("<< OnTimerElapsedEvent.");
            }
            catch (Exception exception)
            {
                Logger.Error("Error in OnTimerElapsedEvent method.", exception);
                StopTimer();
            }
        }

        /// <summary>
        /// Launches the passive scan confirmation modal.
        /// </summary>
        private void LaunchPassiveScanConfirmationModal()
        {
            try
            {
                Logger.Info(">> LaunchPassiveScanConfirmationModal.");

                // stop timer intially before launching the popup since the deferral count is already incremented
                StopTimer();

                CommandLineArgs commandLineArgs = new CommandLineArgs()
                {
                    Action = "PassiveMaintenanceScanConfirmation",
                    Mode = ApplicationConstant.LaunchMode.ModalDialog.ToString(),
                    Language = null
                };

                SupportAssistProcessor.LaunchUI(commandLineArgs);

                Logger.Debug("<< LaunchPassiveScanConfirmationModal.");
            }
            catch (Exception exception)
            {
                Logger.Error("Error while launching  Passive Scan Confirmation Modal.", exception);
            }
        }

        #endregion
    }
}

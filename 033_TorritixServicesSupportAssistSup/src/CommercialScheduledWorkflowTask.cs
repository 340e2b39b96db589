/*
 * Decides on each scheduled run whether to start a recommended scan, defer for an alert, pass on
 * to the regular scan checks or do nothing. ProcessScheduledTask walks a fixed chain of early
 * exits: no schedule configured, already run today, or auto-upgrade in progress. It then reads
 * persisted app-setting flags to choose a path. Those flags are the state shared between runs:
 * TriggerRecommendedScan writes FirstScheduleScanCompleted, ResetRecommendationScanValues writes
 * IsRecommendedScanTriggered, and the next run reads them back. LaunchUI and
 * ResetScheduleScanFlags override the base task to supply silent-scan launch arguments and clear
 * the UI flag.
 */
using System;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Persistence;
using System.Linq;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class CommercialScheduledWorkflowTask : ScheduledWorkflowTaskBase
    {

        #region Fields

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ScheduledWorkflowTaskBase), "");

        /// <summary>
        /// Refreshed at the start of each run from GetLastScheduleScanTimeStamp; the same-day check
        /// and the 90-day reset both read it.
        /// </summary>
        private DateTime lastScheduleScanTimeStamp;

        #endregion

        #region Methods

        public override void ProcessScheduledTask()
        {
            try
            {
                Logger.Info("BEGIN - Schedule Scan Workflow Task");

                if (DataAccess.GetScheduledScanDetails() == null)
                {
                    Logger.Warn("No schedule scan details set.");
                    return;
                }

                lastScheduleScanTimeStamp = GetLastScheduleScanTimeStamp();

                // Compares the calendar date only, so a scan at 23:50 yesterday does not block one
                // at 00:10 today, while a scan at 00:10 today blocks every later run until
                // midnight.
                if(lastScheduleScanTimeStamp.Day == DateTime.Now.Day && lastScheduleScanTimeStamp.Month == DateTime.Now.Month && lastScheduleScanTimeStamp.Year == DateTime.Now.Year)
                {
                    Logger.Info("Scheduled scan already triggered today.");
                    return;
                }

                if (SupportAssistProcessor.IsAutoUpgradeInProgress())
                {
                    Logger.Info("Auto Upgrade Is InProgress, Hence exiting Schedule Scan.");
                    return;
                }

                // A missing setting makes the result null, which GetValueOrDefault treats as
                // false, meaning the first scan is not completed.
                bool? isFirstScheduleScanCompleted = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.FirstScheduleScanCompleted)?.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                if (!isFirstScheduleScanCompleted.GetValueOrDefault())
                {
                    // Only before the first scheduled scan has completed can a long gap re-enable
                    // the recommended scan.
                    ResetRecommendationScanValues(lastScheduleScanTimeStamp);
                }

                bool? isRecommendedScanTriggered = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsRecommendedScanTriggered)?.Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                bool isScheduleScanAllowedByFrequncy = IsScheduleScanAllowedByFrequency(GetSkipCount());

                // The recommended-scan flag is the value passed here, so the prerequisites are
                // evaluated only while that flag is not TRUE.
                bool isRecommendationScanConditionMet = IsRecommendationScanPrerequisitesMet(isRecommendedScanTriggered);

                if (!isScheduleScanAllowedByFrequncy && !isRecommendationScanConditionMet)
                {
                    Logger.Info("No possible condition matched for triggering schedule/recommendation scan");
                    return;
                }

                // Reaching this point with the frequency check failed means the recommendation
                // prerequisites held, which only happens when the flag was not TRUE; so the
                // recommended scan runs whenever the regular scan is not due.
                if (!isRecommendedScanTriggered.GetValueOrDefault() && !isScheduleScanAllowedByFrequncy)
                {
                    TriggerRecommendedScan();
                    return;
                }

                // A valid alert takes precedence over the regular scan: the skip count is updated
                // and this run ends.
                if (DataAccess.IsValidAlertToProcess())
                {
                    UpdateSkipCountIfValidAlert();
                    return;
                }

                // Laptops go through the power adapter check first; other machines go straight to
                // the readiness check.
                if (IsLaptop())
                {
                    CheckPowerAdapterConnection();
                }
                else
                {
                    CheckScheduleScanReadiness();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the next scheduled run starts the whole
                // chain again.
                Logger.Error("Error occurred while processeing scheduled task " +  ex.Message);
            }
        }

        private void TriggerRecommendedScan()
        {
            bool isUIAlreadyOpen = SupportAssistProcessor.CheckIfUIIsRunning();
            string executionStatus = DataAccess.GetAppSettingValue(EAppSetting.NonPSAConnextWorkflowExecutionStatus);
            // Convert.ToBoolean throws FormatException for any text other than True or False (in
            // any case), and that exception reaches the catch in ProcessScheduledTask.
            bool isConnextWorkflowExecuting = !string.IsNullOrEmpty(executionStatus) && Convert.ToBoolean(executionStatus);
            bool? isFirstScanCompleted = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.FirstScheduleScanCompleted)?.Equals("TRUE", StringComparison.OrdinalIgnoreCase);

            if (isUIAlreadyOpen || isConnextWorkflowExecuting)
            {
                Logger.Warn("UI is either open or busy. Hence recommendation scan will not run");
                return;
            }

            Logger.Info("All conditions met for recommendation scan. Launching Confirmation popup.");
            // On the first run, the upper-cased UI-enabled result is stored as
            // FirstScheduleScanCompleted (true becomes "TRUE"). When the UI is disabled, the
            // stored "FALSE" still reads as not completed on the next run. The retry count
            // restarts at 0.
            if (!isFirstScanCompleted.GetValueOrDefault())
            {
                string isScheduleScanUIEnabled = SupportAssistProcessor.IsScheduleScanUIEnabled().ToString().ToUpper();
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.FirstScheduleScanCompleted, isScheduleScanUIEnabled, false);
                DataAccess.SaveAppSettingValue(EAppSetting.ScanRetryCount, "0", false);
            }
            SupportAssistProcessor.TriggerRunAllScan();
        }

        private void ResetRecommendationScanValues(DateTime timeStamp)
        {
            // For example, a last scan 91 days ago resets the flag, while one 89 days ago does
            // not.
            if (timeStamp < System.DateTime.Now.AddDays(-90))
            {
                Logger.Info("Schedule scan has not been performed since the past 90 days. Hence enabling recommendation scan flag");
                // Setting FALSE lets IsRecommendationScanPrerequisitesMet evaluate again on this
                // run and later ones.
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsRecommendedScanTriggered, "FALSE", false);
            }
        }

        private bool IsRecommendationScanPrerequisitesMet(bool? isFirstScheduleScanCompleted)
        {
            bool isRecommendationScanConditionsMet = false;
            if (!isFirstScheduleScanCompleted.GetValueOrDefault())
            {
                // Warranty data is refreshed before IsElevatedAccountWithValidWarranty reads it.
                // The result needs either the entitlement or an elevated account with a valid
                // warranty, plus no critical alerts left after a case attempt. The ||
                // short-circuits, so the account check is skipped when the entitlement holds.
                SupportAssistProcessor.UpdateWarranty();
                isRecommendationScanConditionsMet = (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.RecommendedAutoFirstScanAfterInstall)
                    || SupportAssistProcessor.IsElevatedAccountWithValidWarranty()) && !IsCriticalAlertsPresentAfterRetry();
            }
            if (!isRecommendationScanConditionsMet)
            {
                Logger.Info("Recommendation scan pre-requisites not met");
            }
            return isRecommendationScanConditionsMet;
        }

        private bool IsCriticalAlertsPresentAfterRetry()
        {
            // A null alert list counts as no alerts.
            bool isCriticalAlertsPresent = (DataAccess.GetCriticalAlerts()?.Any()).GetValueOrDefault();
            if (isCriticalAlertsPresent)
            {
                Logger.Info("Critical alerts found, hence proceeding with case creation");
                bool isCaseCreated;
                SupportAssistAlertProcessor.CreateCase(out isCaseCreated, false);
                // Alerts are read again after case creation, and any still present block the
                // recommended scan.
                isCriticalAlertsPresent = (DataAccess.GetCriticalAlerts()?.Any()).GetValueOrDefault();
            }
            return isCriticalAlertsPresent;
        }

        internal virtual void UpdateSkipCountIfValidAlert()
        {
            Logger.Info("Hardware failure with recommendation available, so updating the skip count");
            UpdateSkipCount();
        }

        internal override void LaunchUI()
        {
            // A non-empty IsSilent setting is reused as the session id; otherwise a new
            // scheduled-session id is generated.
            string isSilent = DataAccess.GetAppSettingValue(EAppSetting.IsSilent);
            string sessionId = string.IsNullOrEmpty(isSilent) ?
                CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.Scheduled) : isSilent;

            // Mode is Prod only when the ProSupportOrProSupportPlus feature is available and Test
            // otherwise; Language is left null.
            CommandLineArgs cmd = new CommandLineArgs
            {
                Action = ApplicationConstant.LaunchAction.SilentScan.ToString(),
                Mode = DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.ProSupportOrProSupportPlus)
                    ? ApplicationConstant.LaunchMode.Prod.ToString() : ApplicationConstant.LaunchMode.Test.ToString(),
                Language = null,
                SessionId = sessionId
            };

            SupportAssistProcessor.FormArgumentsAndLaunchUI(cmd);
        }

        internal override void ResetScheduleScanFlags()
        {
            string isScheduleScanUIEnabled = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanUIEnabled);
            // The value is written only when it is currently TRUE. false.ToString() stores
            // "False", which the case-insensitive comparison reads as not TRUE.
            if (string.Equals(isScheduleScanUIEnabled, "TRUE", StringComparison.OrdinalIgnoreCase))
            {
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanUIEnabled, false.ToString(), false);
            }
        }

        #endregion
    }
}

/*
 * Consumer upgrade steps, supplied as overrides for the base upgrade routine. Most methods hand
 * straight off to SupportAssistProcessor or SupportAssistHelper, and the store app is installed
 * only on a UWP-capable OS, with true passed to InstallAppx. ScheduleScanUpdate reads the stored
 * schedule scans once and, depending on how many there are, rebuilds or adjusts them before
 * writing them back through DataAccess.
 */
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    public class ConsumerUpgradeServiceConfiguration : UpgradeServiceConfiguration
    {
        /// <summary>
        /// Method which calls installer customizing methods
        /// </summary>
        internal override void InstallerCustomActions()
        {
            InstallerCustomizeActions();
        }

        /// <summary>
        /// Install Appx
        /// </summary>
        internal override void InstallAppx()
        {
            if (SystemUtility.IsUWPOS())
            {
                InstallAppx(true);
            }
        }

        /// <summary>
        /// Update takeover notification
        /// </summary>
        internal override void UpdateTakeOverNotification()
        {
            // Clear off the saved flag to prompt in UWP client
            SupportAssistProcessor.UpdateTakeOverNotificationFilePath(ETakeOverNotification.TakeOverNotificationRemovingOFBCL);
            SupportAssistProcessor.UpdateTakeOverNotificationFilePath(ETakeOverNotification.TakeOverNotificationExcaliburClient);

            // Set up the flag to prompt message for Excalibur client
            SupportAssistProcessor.ProcessExcaliburTakeOverNotification();
        }

        /// <summary>
        /// Auto Luanch Migration Home page
        /// </summary>
        internal override void AutoLaunchMigrationHomePage()
        {
            SupportAssistProcessor.AutoLaunchMigrationHomePage();
        }

        /// <summary>
        /// Periodic config details update
        /// </summary>
        internal override void PeriodicConfigDetailsUpdate()
        {
            this.SupportAssistHelper.PeriodicConfigurationDetailsUpdate();
        }

        /// <summary>
        /// Save OutofPlanConfiguration
        /// </summary>
        internal override void SaveOutofPlanConfiguration()
        {
            this.SupportAssistHelper.SaveOutofPlanConfiguration();
        }

        /// <summary>
        /// Save SupportAssistFeatureSettingsConfiguration
        /// </summary>
        internal override void SaveSupportAssistFeatureSettingsConfiguration()
        {
            this.SupportAssistHelper.SaveSupportAssistFeatureSettingsConfiguration();
        }

        /// <summary>
        /// This method will update schedule scan for upgrade
        /// </summary>
        internal override void ScheduleScanUpdate()
        {
            try
            {
                // A null result leaves every branch false, so nothing is saved; a count other than
                // 0, 1 or 3, such as 2, also leaves the stored scans as they are.
                List<DomainModel.ScheduleScan> savedScheduledScans = DataAccess.GetScheduledScanDetails();
                // The SCAP entitlement decides both which defaults are generated and which scan
                // the monthly driver scan copies its frequency from.
                bool IsFeatureAvailable = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SCAP);
                // No stored scans: record a first service start and save the default schedule, as
                // on a fresh install.
                if (savedScheduledScans != null && savedScheduledScans.Count == 0)
                {
                    DataAccess.SaveAppSettingValue(Persistence.Helpers.EAppSetting.SAServiceStartForFirstTime, "TRUE", false);
                    DataAccess.SaveScheduleScanDetails(SupportAssistCommonUtility.GetScheduleScans(IsFeatureAvailable));
                }
                else if (savedScheduledScans != null && savedScheduledScans.Count == 1)
                {
                    DataAccess.SaveAppSettingValue(Persistence.Helpers.EAppSetting.SAServiceStartForFirstTime, "TRUE", false);
                    // One stored scan: it is expanded into a full set of schedule details, and the
                    // old rows are deleted before the new list is saved.
                    List<DomainModel.ScheduleScan> scanDetails = SupportAssistCommonUtility.GenerateScheduleScanDetails(savedScheduledScans[0], IsFeatureAvailable);
                    DataAccess.DeleteExixtingScheduleScanDetailsForUpgrade();
                    DataAccess.SaveScheduleScanDetails(scanDetails);
                }
                else if (savedScheduledScans != null && savedScheduledScans.Count == 3)
                {
                    // Three stored scans: only a DriverAgent scan with a Monthly frequency is
                    // changed; the other entries are saved back as they were.
                    foreach (DomainModel.ScheduleScan scheduledScan in savedScheduledScans)
                    {
                        if (scheduledScan.ScanName == EScheduleScanName.DriverAgent && scheduledScan.FrequencyType == EScanScheduled.Monthly)
                        {
                            if (IsFeatureAvailable)
                            {
                                // With SCAP, the driver scan takes the HealthScan frequency type
                                // and one less than its period, except that 1 becomes 2; period 3
                                // gives 2, and period 1 also gives 2.
                                int frequencyPeriod = savedScheduledScans.FirstOrDefault(x => x.ScanName == EScheduleScanName.HealthScan).FrequencyPeriod;
                                scheduledScan.FrequencyType = savedScheduledScans.FirstOrDefault(x => x.ScanName == EScheduleScanName.HealthScan).FrequencyType;
                                scheduledScan.FrequencyPeriod = frequencyPeriod == 1 ? 2 : (frequencyPeriod - 1);
                            }
                            else
                            {
                                // Without SCAP, the driver scan copies both frequency type and
                                // period from the SystemCheckScan entry.
                                scheduledScan.FrequencyType = savedScheduledScans.FirstOrDefault(x => x.ScanName == EScheduleScanName.SystemCheckScan).FrequencyType;
                                scheduledScan.FrequencyPeriod = savedScheduledScans.FirstOrDefault(x => x.ScanName == EScheduleScanName.SystemCheckScan).FrequencyPeriod;
                            }
                        }
                    }
                    // The three-scan list is saved without a prior delete, unlike the one-scan
                    // branch.
                    DataAccess.SaveScheduleScanDetails(savedScheduledScans);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing HealthScan or SystemCheckScan entry,
                // is logged with its message and the method returns; in the three-scan branch
                // nothing is saved then.
                UpgradeServiceConfiguration.Logger.Error($"Error occured while processing ScheduleScanUpdate: {ex.Message}");
            }
        }
    }
}

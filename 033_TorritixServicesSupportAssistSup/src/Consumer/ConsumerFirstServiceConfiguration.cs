using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    /// <summary>
    /// Consumer variant of the first-install configuration. Each override forwards to a shared base
    /// routine or to SupportAssistHelper.
    /// </summary>
    public class ConsumerFirstServiceConfiguration : FirstServiceConfiguration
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
                // false selects the first-install mode of InstallAppx; the consumer upgrade
                // configuration passes true.
                InstallAppx(false);
            }
        }

        /// <summary>
        /// Auto launch the device OOBE page only on OS reload
        /// </summary>
        internal override void OOBEAutoLaunchFunc()
        {
            OOBEAutoLaunch();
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
        /// This method will save schedule scanner details for first time install
        /// </summary>
        internal override void SaveScheduleScanDetails()
        {
            try
            {
                // The first-time flag is written before the scans are built, so it stays set even
                // if the entitlement lookup or the scan save throws.
                DataAccess.SaveAppSettingValue(Persistence.Helpers.EAppSetting.SAServiceStartForFirstTime, "TRUE", false);
                // SCAP entitlement decides which default schedule-scan set GetScheduleScans
                // produces.
                bool IsFeatureAvailable = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SCAP);
                DataAccess.SaveScheduleScanDetails(SupportAssistCommonUtility.GetScheduleScans(IsFeatureAvailable));
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the rest of the configuration still runs.
                Logger.Error($"An error has been encountered while savng schedule scan: {ex.Message}");
            }
        }
    }
}

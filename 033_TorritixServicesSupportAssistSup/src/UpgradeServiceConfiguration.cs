using System;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The full package's set-up at the first start after an upgrade: the installer's customizations and
    /// the store app again, system details, upload configuration, language, the migration of the schedule
    /// and of the take-over notifications, the rule-set configuration, the warranty (or a heartbeat) and the
    /// DDV version; last the data-migration page may open.
    /// </summary>
    public class UpgradeServiceConfiguration : ServiceBase
    {
        internal static readonly ILogger Logger = LogManager.GetLogger(typeof(UpgradeServiceConfiguration), "");

        public void Initialization()
        {
            // Steps run in order inside one try: an exception skips the steps after it and is logged.
            Logger.Info("Upgrade Service Start Configuration method called");
            try
            {
                InstallerCustomActions();
                InstallAppx();
                SupportAssistProcessor.SaveSystemDetails();
                SupportAssistProcessor.SaveUploadConfiguration();
                SaveLanguage();
                BaseSetup();
                ScheduleScanUpdate();
                UpdateTakeOverNotification();
                SaveOutofPlanConfiguration();
                SaveSupportAssistFeatureSettingsConfiguration();
                PeriodicConfigDetailsUpdate();
                ProcessHeartBeat.CheckandUpdateWarrantyDuringUpgrade();
                SupportAssistHelper.SaveSystemEOL();
                UpdateDDV_Version(false);
                BootstrapperUtility.SetPropertyValue(FactoryConstant.RegistrySAAKey, "FirstServiceStart", "FALSE");
                DataAccess.SaveAppSettingValue(EAppSetting.IsUpgrade, "FALSE", false);
                AutoLaunchMigrationHomePage();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured during upgrade service configuration", ex);
            }
        }

        internal virtual void InstallerCustomActions()
        {
        }

        internal virtual void InstallAppx()
        {
        }

        internal virtual void ScheduleScanUpdate()
        {
        }

        internal virtual void UpdateTakeOverNotification()
        {
        }

        internal virtual void SaveOutofPlanConfiguration()
        {
        }

        internal virtual void SaveSupportAssistFeatureSettingsConfiguration()
        {
        }

        internal virtual void PeriodicConfigDetailsUpdate()
        {
        }

        internal virtual void AutoLaunchMigrationHomePage()
        {
        }
    }
}

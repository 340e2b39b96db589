#region references
using System;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
#endregion

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The minimal package's set-up at the first start after an upgrade: the data-folder and secure-key
    /// permissions and the installation details again, then the edition's upgrade steps (icon clean-up,
    /// system support, time-stamp migration), the product-scan default and the auto-update task.
    /// </summary>
    public abstract class UpgradeServiceConfigurationMin : ServiceBaseMin
    {
        internal static readonly ILogger Logger = LogManager.GetLogger(typeof(UpgradeServiceConfigurationMin));

        [Dependency]
        public IDriverManager DriverManager { get; set; }

        internal abstract string GetDataPath();

        public void Initialization()
        {
            // As at the first start, an exception in one step skips the steps after it; it is logged.
            Logger.Info("Upgrade Service Start Configuration method called");
            try
            {
                SetFolderPermission(GetDataPath());
                SetSecureRegistryKeyPermission();
                SaveInstallationDetails(true);
                DeleteIconOnFirstServiceStartForUpgrade();
                CheckSystemSupport();
                MigrateTimeStampFromPeviousReleases();
                UpdateProductScan();
                CreateAutoUpdateTaskSchedule();
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured during upgrade service start {ex}");
            }
        }

        internal virtual void DeleteIconOnFirstServiceStartForUpgrade()
        {
        }

        /// <summary>
        /// Finds again which driver engine supports this system (the agent that found it may be older).
        /// </summary>
        internal virtual void CheckSystemSupport()
        {
            try
            {
                bool isSupported = DriverManager.CheckSystemSupport(EDriverScanType.Schedule, EDriverScanSource.Application);
                Logger.Info("Driver scan support after the upgrade: " + isSupported);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while checking the driver scan support: {ex.Message}");
            }
        }

        internal virtual void MigrateTimeStampFromPeviousReleases()
        {
        }
    }
}

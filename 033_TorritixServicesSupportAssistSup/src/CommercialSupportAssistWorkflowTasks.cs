using Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DownloadManager;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistWmiProvider;
using Torritix.Services.SupportAssist.PolicyManager;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Torritix.Services.SupportAssist.LormeNo;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SecurityUtility;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Override Class to perform the background task for the commercial version
    /// </summary>
    public class CommercialSupportAssistWorkflowTasks : SupportAssistWorkFlowTasksBase
    {
        /// <summary>
        /// Gets or sets Passive Maintenance Scan Manager dependency.
        /// </summary>
        [Dependency]
        public IPassiveMaintenanceScanManager PassiveMaintenanceScanManager { get; set; }

        /// <summary>
        /// Gets or sets StaticMof dependency.
        /// </summary>
        [Dependency]
        public IStaticMof StaticMof { get; set; }

        /// <summary>
        /// Gets or sets Service Status Provider dependency.
        /// </summary>
        [Dependency]
        public IServiceStatusProvider ServiceStatusProvider { get; set; }

        /// <summary>
        /// Execute commercial workflow tasks
        /// </summary>
        public override void ProcessWorkFlowTask()
        {
            // Update End User License Agreement
            UpdateSAEula();

            // The copied configuration file is only deleted when every setting save succeeds, so a
            // failed save leaves it in place for the next run to retry.
            UpdatePeriodicConfigurationDetails();

            // Check DDV performance mode is enabled
            if (DataAccess.GetAppSettingValue(EAppSetting.IsDDVPerformanceModeEnabled).ToUpper().Equals("TRUE"))
            {
                // Check support assist is running in relation from web
                if (DataAccess.GetAppSettingValue(EAppSetting.MarketPlace).ToUpper().Equals("WEB"))
                {
                    // Performance mode is applied only for the WEB marketplace, but the flag below
                    // is cleared either way, so other marketplaces never retry it.
                    SetDDVPerformanceMode();
                }

                // Update DDVPerformanceMode flag after performance mode configuration is completed
                DataAccess.SaveAppSettingValue(EAppSetting.IsDDVPerformanceModeEnabled, "FALSE");
            }

            // IsInstalling is set to "TRUE" further down on every run, so this block runs only
            // while the stored value is "FALSE"; any other value skips the hash, image and
            // warranty updates.
            if (DataAccess.GetAppSettingValue(EAppSetting.IsInstalling).ToUpper().Equals("FALSE"))
            {
                // Returns quietly without updating when the network is down or downloads are
                // turned off in the privacy settings.
                AutoUpdateHashDb();

                DownloadSystemImages();

                UpdateWarranty();
            }

            //Update the Scheduled scan flag in case of inconsistency
            UpdateScheduleScanFlag();

            // This runs before IsInstalling is set to "TRUE", so the flag does not gate the
            // insights install.
            InstallInsights();
            // After this write, later runs skip the hash, image and warranty block above unless
            // something sets the flag back to "FALSE".
            DataAccess.SaveAppSettingValue(EAppSetting.IsInstalling, "TRUE");

            // Reads AppConfigurationPath again rather than sharing a value with the periodic
            // configuration step.
            UpdateServiceStatus();

            // Uploads the log file on initial startup
            SupportAssistProcessor.UploadLogFileFirstTime();

            // Check and restore the WMI on service startup.
            this.StaticMof.CheckAndRestoreWmi(false);

            // Update server if required.
            SupportAssistProcessor.UpdateServer();

            // Uploads the updated warranty feature mappings
            SupportAssistProcessor.SaveWarrantyFeatureMappings();

            // Perform the six hour workflow tasks
            PerformSixHoursTask();

            // Perform the four hour workflow tasks
            PerformFourHoursSchedulerTasks();
        }

        /// <summary>
        /// Wrapper function to update Warranty
        /// </summary>
        internal virtual void UpdateWarranty()
        {
            // Virtual so a derived class can replace the warranty call.
            SupportAssistProcessor.UpdateWarranty();
        }

        /// <summary>
        /// To update the status about the services to SAAgent.xml
        /// </summary>
        private void UpdateServiceStatus()
        {
            string configFileDir = DataAccess.GetAppSettingValue(EAppSetting.AppConfigurationPath);
            this.ServiceStatusProvider.UpdateTorritixSpecificServices(configFileDir);
        }

        /// <summary>
        /// Returns true when the service list cannot be read, which is treated as "already
        /// installed" and stops InstallInsights from launching msiexec.
        /// </summary>
        private bool InsightServiceCheck()
        {
            try
            {
                string insightServiceName = "TorritixInsightsAgent";
                ServiceController[] services = ServiceController.GetServices();
                // The service name is matched ignoring case, so any casing of the registered name
                // counts as present.
                return services.Any(x => x.ServiceName.Equals(insightServiceName, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception ex)
            {
                Logger.Error($"Insight service Process check {ex}");
            }
            return true;
        }

        internal virtual void InstallInsights()
        {
            try
            {
                // Strips "(x86)" so a 32-bit process still resolves the 64-bit Program Files
                // folder.
                var InsightAgentPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", "").Trim() + @"\Torritix\SupportAssistAgent\bin\Installer";
                var InsightBusinessClientPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", "").Trim() + @"\Torritix\SupportAssistBusinessClient\bin\Installer";
                // The commercial flag decides which of the two installer folders is searched.
                var Path = Torritix.Services.SupportAssist.ApplicationSettings.ApplicationConfiguration.AppSettings.IsCommercial ? InsightBusinessClientPath : InsightAgentPath;

                var productName = "SupportAssist";
                var productListForSearch = "*" + productName + "*.msi";
                var installerMSIFullPath = "";

                DirectoryInfo di = new DirectoryInfo(Path);
                // When several installers match, the last one listed wins; when none match, the
                // path stays empty and goes to the signature check that way.
                foreach (FileInfo fi in di.GetFiles(productListForSearch))
                {
                    installerMSIFullPath = fi.FullName;
                }

                // The signature is checked even when the marketplace or service test below would
                // skip the install anyway.
                var isValidSign = CertificateUtility.ValidateCertificateSignatureAndSubject(installerMSIFullPath);
                // All three must hold: WEB marketplace, insights service absent, and a valid
                // signature. The marketplace test here is case-sensitive, unlike the one in
                // ProcessWorkFlowTask.
                if (DataAccess.GetAppSettingValue(EAppSetting.MarketPlace) == "WEB" && !InsightServiceCheck() && isValidSign)
                {

                    // Installs only the Insights feature silently, with a verbose log written next
                    // to the installer.
                    string parameters = "/i \"" + installerMSIFullPath + "\" ADDLOCAL=Insights /qn ORIGIN=\"WEB\" /l*v \"" + System.IO.Path.Combine(Path, "InsightServiceCheck.log") + "\"";
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = "msiexec.exe",
                        Arguments = parameters,
                        WorkingDirectory = Environment.SystemDirectory,
                        UseShellExecute = false,
                    };

                    using (var process = Process.Start(startInfo))
                    {
                        if (process != null)
                        {
                            // Blocks the workflow until msiexec finishes; there is no timeout.
                            process.WaitForExit();
                            // The registration ID is written only for exit code 0; any other code
                            // is just logged.
                            if (process.ExitCode == 0)
                            {
                                var regID = DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId);
                                SupportAssistProcessor.EncryptAndWriteRegistrationID(regID, false);
                            }
                            Logger.Info($"Insight Install Process exited with Code {process.ExitCode}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Insight Install Process exited with Code {ex}");
            }
        }

        /// <summary>
        /// Get the deferred passive maintenance scan session exists or not.
        /// </summary>
        private void CheckIfDeferredPassiveMaintenanceSessionExists()
        {
            Logger.Debug(">> CheckIfDeferredPassiveMaintenanceSessionExists");
            var deferredExecutionTimeStamp = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.DeferredExecutionTimeStamp);
            // A session is due only when its stored Unix time is already past. Convert.ToInt32
            // throws on non-numeric values or on values outside the Int32 range.
            if (!string.IsNullOrEmpty(deferredExecutionTimeStamp) && Convert.ToInt32(deferredExecutionTimeStamp) < ExtensionUtility.ToUnixTimeStamp(DateTime.Now))
            {
                Logger.Info("Deferred Passive Maintenance Session exists.");
                // Reached from the four-hour task on runs where that task is not due, so a
                // deferred prompt can still fire between four-hour windows.
                PassiveMaintenanceScanManager.ValidateAndOpenPassiveMaintenancePopup();
            }

            Logger.Debug("<< CheckIfDeferredPassiveMaintenanceSessionExists");
        }

        /// <summary>
        /// To update the Schedule Scan Flag when inconsistency is observed
        /// </summary>
        private void UpdateScheduleScanFlag()
        {
            // Check if Schedule Scan Flag is set to TRUE
            if (!string.Equals(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsScheduledScanInProgress), "TRUE", StringComparison.OrdinalIgnoreCase))
            {
                // A flag value other than "TRUE" (case-insensitive) means there is nothing to
                // repair.
                return;
            }

            // Check if last Scheduled Scan Time stamp is greater than 1 hour
            DateTime lastScheduledScanTimeStamp = this.GetLastScheduleScanTimeStamp();
            // A scan marked in progress for more than an hour is treated as stale. With no stored
            // timestamp, the time is "now", so the flag is left unchanged.
            if ((DateTime.Now - lastScheduledScanTimeStamp).TotalHours > 1)
            {
                // Set the Scheduled Scan Flag to False
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduledScanInProgress, false.ToString());
            }
        }

        /// <summary>
        /// Get Last Schedule Scan Timestamp.
        /// </summary>
        /// <returns>Returns Last Schedule Scan Timestamp.</returns>
        private DateTime GetLastScheduleScanTimeStamp()
        {
            // The last execution time is stored as Unix seconds and parsed as Int64.
            string lastExecutionTimeStamp = DataAccess.GetAppSettingValue(EAppSetting.LastExecutionTimeStamp);
            if (!string.IsNullOrEmpty(lastExecutionTimeStamp))
            {
                return ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastExecutionTimeStamp));
            }

            // Falls back to the current time so a missing timestamp never clears the flag.
            return DateTime.Now;
        }

        /// <summary>
        /// Wrapper to intialite Auto Update of hash database
        /// </summary>
        internal virtual void AutoUpdateHashDb()
        {
            // Trigger Auto Update For HashDB
            Communication.TriggerAutoUpdateForHashDB();
        }

        /// <summary>
        /// Performs the four hour scheduler tasks.
        /// </summary>
        internal void PerformFourHoursSchedulerTasks()
        {
            // Any exception, including an unparsable stored timestamp, is logged and ends this
            // run's four-hour task.
            try
            {
                Logger.Info(">> PerformFourHoursSchedulerTasks");

                // Get the time stamp for the last four hours workflow execution
                string fourHoursWorkFlowTimeStamp = DataAccess.GetAppSettingValue(EAppSetting.FourHoursWorkFlowTimeStamp);

                // If the value is empty then start the workflow sequence
                if (string.IsNullOrEmpty(fourHoursWorkFlowTimeStamp))
                {
                    Logger.Info("FourHoursWorkFlowTimeStamp is empty as this is the first four hours workflow run.");
                    // The stored value is the next due time in Unix seconds, not the last run
                    // time. For example, a first run at 10:00 stores 14:00.
                    DataAccess.SaveAppSettingValue(EAppSetting.FourHoursWorkFlowTimeStamp, (DateTime.Now.AddHours(4).ToUnixTimeStamp()).ToString());
                    this.CheckIfDeferredPassiveMaintenanceSessionExists();
                    return;
                }

                DateTime nextExecutionDateTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(fourHoursWorkFlowTimeStamp));

                // Check the if the next execution time exceeds current datetime
                if (nextExecutionDateTime >= DateTime.Now)
                {
                    // Not due yet, so only the deferred session is checked.
                    this.CheckIfDeferredPassiveMaintenanceSessionExists();
                    return;
                }

                Logger.Info("Starting four hours workflow execution");

                // Save current date time
                DataAccess.SaveAppSettingValue(EAppSetting.FourHoursWorkFlowTimeStamp, (DateTime.Now.AddHours(4).ToUnixTimeStamp()).ToString());

                // Validates and opens passive maintenance scan session.
                this.PassiveMaintenanceScanManager.ValidateAndOpenPassiveMaintenancePopup();

                Logger.Debug("<< PerformFourHoursSchedulerTasks");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while Performing Four hours task ", ex);
            }
        }

        /// <summary>
        /// Updates the End User License Agreement.
        /// </summary>
        internal void UpdateSAEula()
        {
            SupportAssistProcessor.UpdateSAEula();
        }

        /// <summary>
        /// Set the performance mode for DDV
        /// </summary>
        internal void SetDDVPerformanceMode()
        {
            // Returns early when the settings are missing or performance mode is disabled in them.
            Logger.Info("Checing DDV performance mode");
            DDVPerfSettings ddvPerfSettings = DataAccess.GetDDVPerfSettings();
            if (ddvPerfSettings == null || !ddvPerfSettings.PerformanceModeEnabled)
            {
                return;
            }

            // Get the DDV Performance mode status
            IDDVPerformanceMode ddvPerformanceMode = new DDVPerformanceMode();
            bool enableDDVPerformanceMode = ddvPerformanceMode.IsDDVPerformanceModeEnabled(ddvPerfSettings);

            // Call the respective functions to set the performance mode
            ddvPerformanceMode.SetDDVPerformanceMode(enableDDVPerformanceMode);
        }

        /// <summary>
        /// Updates the periodic-config details.
        /// </summary>
        internal void UpdatePeriodicConfigurationDetails()
        {
            Logger.Info("Starting workflow periodic Configuration update");
            string configFileDir = DataAccess.GetAppSettingValue(EAppSetting.AppConfigurationPath);

            // Copy the configuration file from common temp download path to config client path
            FileUtility.CopyFile(Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, "SupportAssistAgentConfiguration.xml"), Path.Combine(configFileDir, "SupportAssistAgentConfiguration.xml"));

            // Reads the defines configuration file.
            SupportAssistAgentConfiguration supportAssistConfigurations = ConfigurationReaderWriter.Read(configFileDir);
            // A null result means the configuration could not be read, so no settings change.
            if (supportAssistConfigurations == null)
            {
                Logger.Info("File not exits . Periodic Configuration stopped");
                return;
            }

            CommercialPeriodicConfiguration periodicConfigurations = supportAssistConfigurations.CommercialPeriodicConfiguration;

            // The file is left on disk when the periodic section is absent or disabled.
            if (periodicConfigurations == null || !periodicConfigurations.IsConfigurationEnabled)
            {
                Logger.Info("Either no configuration file found or Configuration is not enabled");
                return;
            }

            // Grouped configuration replaces the registry values
            bool isDDVArchiveUpdated = DataAccess.SaveAppSettingValue(EAppSetting.DDVArchiveDataNumberOfDays, Convert.ToString(periodicConfigurations.DDVArchiveDataNumberOfDays));
            // All saves run even if an earlier one fails, because each result is kept in its own
            // variable.
            bool isPassiveScanRangeMinValueUpdated = DataAccess.SaveAppSettingValue(EAppSetting.PassiveMaintenanceScanRangeMinimumValue, Convert.ToString(periodicConfigurations.RangeMinimumValue));
            bool isPassiveScanRangeMaxValueUpdated = DataAccess.SaveAppSettingValue(EAppSetting.PassiveMaintenanceScanRangeMaximumValue, Convert.ToString(periodicConfigurations.RangeMaximumValue));
            bool isCommercialServiceTagArchiveExpressionUpdated = DataAccess.SaveAppSettingValue(EAppSetting.ServiceTagRegularExpression, periodicConfigurations.ServiceTagRegularExpression);
            bool isGroupedConfigurationUpdated = DataAccess.SaveConfigurationDetails(supportAssistConfigurations);

            if (isDDVArchiveUpdated && isPassiveScanRangeMinValueUpdated && isPassiveScanRangeMaxValueUpdated && isCommercialServiceTagArchiveExpressionUpdated && isGroupedConfigurationUpdated)
            {
                // Removing the copy here stops the next run from applying it again.
                FileUtility.DeleteFile(Path.Combine(configFileDir, "SupportAssistAgentConfiguration.xml"));
            }
        }

        /// <summary>
        /// Copy the OOP configuration file to confige folder
        /// </summary>
        /// <param name="configFileDir"></param>
        internal virtual void CopyOOPConfigurationFile(string configFileDir)
        {
            // Virtual so a derived class can change how the out-of-plan file is copied.
            FileUtility.CopyFile(Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, "SupportAssistOutOfPlanConfiguration.xml"), Path.Combine(configFileDir, "SupportAssistOutOfPlanConfiguration.xml"));
        }
    }
}

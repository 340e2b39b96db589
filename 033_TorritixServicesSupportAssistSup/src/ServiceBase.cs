/*
 * Runs one-off agent set-up steps: installing appx packages from the Appx folder, seeding the
 * language setting, copying the Windows 10 S flag into the repository, adjusting shortcuts, and
 * recording the DDV version and whether it changed. Unity fills the collaborators through the
 * [Dependency] properties, so they are null until the container has built the instance. Each
 * public method stands on its own; InstallAppx, UpdateDDV_Version and the Alienware shortcut move
 * catch and log their exceptions, while SaveLanguage, BaseSetup and the shortcut branch selection
 * let exceptions reach the caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.AppxPackageUtilities;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Unity;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.IO;
using System.Reflection;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class ServiceBase
    {
        private ILogger _logger;
        /// <summary>
        /// Created on first use and kept in _logger, so later calls reuse the same logger.
        /// </summary>
        private ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(ServiceBase), string.Empty));

        [Dependency]
        public IDataAccess DataAccess { get; set; }
        [Dependency]
        public IRepository Repository { get; set; }
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }
        [Dependency]
        public IAutoUpdate AutoUpdate { get; set; }
        [Dependency]
        public ICommunication Communication { get; set; }
        [Dependency]
        public IProcessHeartBeat ProcessHeartBeat { get; set; }

        /// <summary>
        /// Used to hold dependency injection for SupportAssistHelper
        /// </summary>
        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { get; set; }

        /// <summary>
        /// Initializes the appx files in the appx subfolder in SupportAssist installation directory
        /// </summary>
        public void InstallAppx(bool isUpgrade)
        {
            try
            {
                var installDir = DataAccess.GetInstallationDir();
                // A null or empty stored directory falls back to the folder of the running
                // assembly; for example, an empty value yields "<assembly folder>\Appx" as the
                // package source.
                installDir = !string.IsNullOrEmpty(installDir) ? installDir : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string appxDirectory = Path.Combine(installDir, "Appx");
                //Provision and install appx
                new AppxDeploymentUtility().InstallAppxPackage(appxDirectory, isUpgrade, true);
                
            }
            catch (Exception exception)
            {
                // The failure is only logged, so the caller cannot tell whether the packages were
                // installed.
                Logger.Error($"Error occured during installing appx {exception}");
            }
        }  
        
        /// <summary>
        /// Save Language if not present.
        /// </summary>
        public void SaveLanguage()
        {

            // Writes only when nothing is stored, so a language saved on an earlier run is kept.
            if (string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.Language)))
            {
                // The invariant culture has an empty Name, which falls back to "en-US"; a culture
                // such as "fr-FR" is saved unchanged.
                string currentLocale = !string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? CultureInfo.CurrentCulture.Name : "en-US";

                SupportAssistProcessor.SaveLanguage(currentLocale);
            }
        }

        public void BaseSetup()
        {
            Repository.IsWin10S = DataAccess.IsWin10S;            
        }

        public void InstallerCustomizeActions()
        {
            Logger.Info("Processing Installer Customize Actions");

            // On UWP-capable systems both shortcuts are removed; otherwise only the Alienware
            // Start menu move is tried, and it catches its own errors.
            if (ApplicationSettings.ApplicationConfiguration.AppSettings.IsUWPSupportedOS)
            {
                BootstrapperUtility.DeleteStartMenuIconFromTorritixFolder();
                BootstrapperUtility.DeleteDesktopShortcutIcon();
            }
            else
            {
                var deviceDetails = DataAccess.GetDeviceDetails();

                //Move Alienware Icon To Separate file
                ChangeStartMenuIconLocationForAlienware(deviceDetails);
            }
        }

        /// <summary>
        /// Method to Move the SupportAssist Start Menu icon from Torritix folder to Alienware folder.
        /// </summary>
        /// <remarks>This is a supplementary method to the InstallerCustomizeActions</remarks>
        private void ChangeStartMenuIconLocationForAlienware(DomainModel.DeviceDetails deviceDetails)
        {
            try
            {
                string alienwareMachine = "Alienware";
                // A null device record, an empty platform or any other platform leaves the
                // shortcut where it is; the match ignores case, so "ALIENWARE" also counts.
                if (deviceDetails != null &&
                    !string.IsNullOrEmpty(deviceDetails.Platform) &&
                    deviceDetails.Platform.Equals(alienwareMachine, StringComparison.OrdinalIgnoreCase))
                {
                    // The source is under the Torritix folder in the all-users Start menu, and the
                    // target is an Alienware folder beside it.
                    string sourceFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + @"\Torritix\SupportAssist.lnk";
                    string destFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), alienwareMachine);
                    string destFilePath = destFolderPath + @"\SupportAssist.lnk";

                    try
                    {
                        if (File.Exists(sourceFilePath))
                        {
                            if (!Directory.Exists(destFolderPath))
                            {
                                Directory.CreateDirectory(destFolderPath);
                            }
                            // The copy comes before the delete, so the source is removed only
                            // after the copy has succeeded. File.Copy without overwrite throws
                            // when the destination already exists; the source is then kept and the
                            // error is logged.
                            File.Copy(sourceFilePath, destFilePath);
                            File.Delete(sourceFilePath);
                        }
                        else
                        {
                            Logger.Info("Torritix Shortcut link not found");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error Occured while Executing CustomAction ChangeStartMenuIconLocationForAlienware: " + ex);
                    }
                }

            }
            catch (Exception exception)
            {
                // Catches anything thrown outside the inner file block, such as failures while
                // building the folder paths.
                Logger.Error("Exception occured while processing ChangeStartMenuIconLocationForAlienware :" + exception.Message);
            }
        }

        /// <summary>
        /// Sets IsDVNewVersion and stores the current DDV version. A fresh install writes "false".
        /// Otherwise, versions "1.2.0" stored and "1.3.0" found give "True" (bool.ToString
        /// capitalises the value). Because the stored version is read before it is overwritten, the
        /// comparison sees the previous run's value.
        /// </summary>
        public void UpdateDDV_Version(bool isFreshInstall)
        {
            try
            {
                //Get the Mssi version from the ddv exe
                var ddvVersion = GetDDVVersion();

                Logger.Info($"Current DDV version found is {ddvVersion}");

                if (isFreshInstall)
                {
                    //Setting the flag to false on a fresh install
                    DataAccess.SaveAppSettingValue(EAppSetting.IsDVNewVersion, "false", isEncrypted: false);
                }
                else
                {
                    // Starts as true so that a missing earlier version counts as a new one.
                    var isNewDDVVersion = true;

                    //Get the last installed version from the database
                    var previouslyInstalledDDVVersion = DataAccess.GetAppSettingValue(EAppSetting.DDVVersion);

                    if (!string.IsNullOrEmpty(previouslyInstalledDDVVersion))
                    {
                        Logger.Info($"Prevously installed version {previouslyInstalledDDVVersion}");

                        //Comparing the current version with the previously installed version
                        isNewDDVVersion = previouslyInstalledDDVVersion != ddvVersion;
                    }

                    //Save the flag if Ddv registration required or not
                    DataAccess.SaveAppSettingValue(EAppSetting.IsDVNewVersion, isNewDDVVersion.ToString(), isEncrypted: false);

                }

                //Update the current Ddv version in the DB
                DataAccess.SaveAppSettingValue(EAppSetting.DDVVersion, ddvVersion, isEncrypted: false);
                
            }
            catch (Exception ex)
            {
                Logger.Error($"Error Occured getting the DDV version logic update. {ex.Message}");
                Logger.Debug(ex.StackTrace);
            }

        }

        private string GetDDVVersion()
        {
            try
            {
                // Reads ProductVersion from the file version resource of DDVCollectorSvcApi.exe. A
                // missing file, a missing directory or a null ProductVersion throws here and ends
                // in the catch.
                return FileVersionInfo.GetVersionInfo(Path.Combine(Repository.GetDDVInstallDirectory(), "DDVCollectorSvcApi.exe")).ProductVersion.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured while getting the DDV version from assembly. {ex.Message}");
                Logger.Debug(ex.StackTrace);
            }

            // Any failure yields an empty string. UpdateDDV_Version then stores "" as the version,
            // and the next run treats that empty value as no history.
            return string.Empty;
        }
    }
}

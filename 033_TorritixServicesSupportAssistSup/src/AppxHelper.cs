using Torritix.Services.SupportAssist.AppxPackageUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SecurityUtility;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Reflection;
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Keeps the companion store app and the service version aligned, and starts the service
    /// uninstaller when the app is removed.
    /// </summary>
    public class AppxHelper : IAppxHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AppxHelper));

        // Held as IDisposable: a field of type EventLogWatcher keeps the class from loading where the
        // framework has no event-log reader (Mono).
        private IDisposable _appxEventWatcher;
       

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// 
        /// get uninstall Event
        /// </summary>

        public void SubscribeToAppxInstallUninstall()
        {
            Logger.Info("Subscribing to the appx install and UnInstall");
            try
            {
                // Keeps only AppModel-Runtime events whose second data field is this app's package
                // family name.
                string uninstallEvent = string.Format("*[EventData[Data[1]='{0}']]", "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2");
                // The watcher is kept in a field, so it keeps raising events for the service's life.
                _appxEventWatcher = WatchAppxEvents(uninstallEvent);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An error occurred while subscribing to the event for appx install and UnInstall:{0}", ex));

            }
        }

        /// <summary>
        /// In a method of its own, so that where the framework has no event-log reader (Mono) the
        /// failure to load it is caught above.
        /// </summary>
        private IDisposable WatchAppxEvents(string uninstallEvent)
        {
            EventLogWatcher watcher = new EventLogWatcher(new EventLogQuery("Microsoft-Windows-AppModel-Runtime/Admin", PathType.LogName, uninstallEvent));
            watcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(UpdateAppxAndService);
            watcher.Enabled = true;
            return watcher;
        }
        
        /// <summary>
        /// Installs the app when it is missing, updates it when it is older than the service, and
        /// upgrades the service when the app is newer and isUpgradeServiceRequired is true.
        /// </summary>
        public void CheckAppxVersionAndUpdateForCurrentUser(bool isUpgradeServiceRequired)
        {
            try
            {
                List<System.Version> installedVersions = new AppxDeploymentUtility().GetAppxInstalledVersionsForCurrentUser();
                if (installedVersions != null && installedVersions.Count > 0)
                {
                    Version serviceVersion = new Version(ApplicationConstant.AppxVersion);
                    Version AppxBckwdCompVersion = new Version(ApplicationConstant.AppxVersionBackwardCompt);
                    //installed version of appx matched with current user
                    bool isWin10SVersion = DataAccess.IsWin10S;
                    // Where() never returns null, so the null checks that follow are always false;
                    // only the counts matter.
                    var lstLowerversions = installedVersions.Where(installedVersion => installedVersion < serviceVersion);
                    var lstHigherversions = installedVersions.Where(installedVersion => installedVersion > serviceVersion);
                    if (lstLowerversions != null && lstLowerversions.Count() > 0)
                    {
                        // On Windows 10 S, only versions below the backward-compatibility version
                        // force an update. For example, with service 2.0, compat 1.5 and installed
                        // 1.8, nothing is updated.
                        var lstLowerversion = (isWin10SVersion) ? lstLowerversions.Where(installedVersion => installedVersion < AppxBckwdCompVersion) : null;
                        //if one of the older version is lower than backward compatibility version for win10S then only update
                        if (!isWin10SVersion || (lstLowerversion != null && lstLowerversion.Count() > 0))
                        {
                            //appx version is lower than service version,update appx
                            InstallAppxPackage(true);
                        }
                    }
                    else if (isUpgradeServiceRequired && (lstHigherversions != null && lstHigherversions.Count() > 0))
                    {
                        //can be updated only appx version is incompatible with current service, in that case only service
                        if (!isWin10SVersion || (isWin10SVersion && serviceVersion < AppxBckwdCompVersion))
                        {
                            //appx version is higher than service version,update service
                            SupportAssistProcessor.InitiateAutoUpgrade(EProcessArgument.None);
                        }
                    }
                    else
                    {
                        Logger.Info("Update is not required as Appx is not higher than the service");
                    }
                }
                else
                {
                    Logger.Info("Appx Package not found for current user, Installing Appx Package for current user");
                    InstallAppxPackage(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while checking Appx Version and Update", ex);
            }

        }
        /// <summary>
        /// Import certificate in local machine,installs appx package for current user. 
        /// </summary>
        public void InstallAppxPackage(bool isUpdate)
        {
            try
            {

                string installationDir = DataAccess.GetInstallationDir();
                // Falls back to the folder of the running assembly when no installation directory
                // is stored.
                installationDir = !string.IsNullOrEmpty(installationDir) ? installationDir : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string appxPackageDir = Path.Combine(installationDir, "Appx");
                new AppxDeploymentUtility().InstallAppxPackage(appxPackageDir, isUpdate, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while installing Appx package", ex);
            }
        }

        /// <summary>
        /// Runs on the event watcher's thread, so every exception is caught here to keep the
        /// watcher callback from throwing.
        /// </summary>
        private void UpdateAppxAndService(object sender, EventRecordWrittenEventArgs e)
        {
            try
            {
                if (e != null && e.EventRecord != null)
                {
                    int eventId = e.EventRecord.Id;
                    //appx installation and update
                    if (eventId == 39 || eventId == 42)
                    {
                        Logger.Info("Checking for update ");
                        CheckAppxVersionAndUpdateForCurrentUser(true);
                    }
                    //check if appx is uninstalled and UI(other than UninstallJob) is not triggering the uninstall
                    else if (eventId == 41 && !new AppxDeploymentUtility().IsAppxPackageInstalled() && !ApplicationConstant.UninstallTriggered)
                    {
                        Logger.Info("uninstallation of service started ");
                        string installationDir = DataAccess.GetInstallationDir();
                        string uninstallerPath = Path.Combine(installationDir, "SupportAssistUnInstaller.exe");

                        if (File.Exists(uninstallerPath))
                        {
                            // The uninstaller starts only if its signature and subject pass
                            // validation; on failure, nothing is logged.
                            if (CertificateUtility.ValidateCertificateSignatureAndSubject(uninstallerPath))
                            {
                                IServiceWindowLauncher serviceWindowLauncher = new ServiceWindowLauncher();
                                serviceWindowLauncher.StartProcess(installationDir, "SupportAssistUnInstaller.exe", EProcessArgument.None.ToString());
                            }
                        }
                        else
                        {
                            Logger.Error("SupportAssist UnInstaller not found");
                        }
                        // Resets the flag even when the uninstaller was not found or not started.
                        ApplicationConstant.UninstallTriggered = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An error occurred while updating Appx and Service:{0}", ex));
            }
        }
    }
}

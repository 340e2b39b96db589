/*
 * Installs, upgrades, uninstalls or switches a Windows agent service. The action comes from
 * ApplicationInfo.DeploymentAction or, when that is empty, from the S-mode, Appx and
 * installed-agent state reported by the injected IUtilityWrapper. StartDeployment runs the shared
 * prerequisite checks. ExecuteDeploymentAction then dispatches to Install, Upgrade, Uninstall or
 * StartSwitch, and each of these runs its steps in a fixed order and stops at the first one that
 * returns false. Results travel through the static ApplicationInfo.ExitCode: most failing steps
 * write their own code, Success is written only after the last step, and the dispatcher reads the
 * code to decide on rollback. Service control, task removal and msiexec all run as external
 * processes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Threading;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistDeployment.Utility;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistDeployment
{
    public class Deployment : IDisposable
    {
        #region Declarations

        /// <summary>
        /// Static so the static DeleteRegistryEntry overloads can log through it as well as the
        /// instance methods.
        /// </summary>
        private static ILogger Logger = LogManager.GetLogger(typeof(Deployment), "");
        /// <summary>
        /// Most system checks and process launches go through this wrapper; Dispose sets it to
        /// null, after which any method using it would throw a NullReferenceException.
        /// </summary>
        private IUtilityWrapper utilityWrapper;
        private static readonly Random Random = new Random(); 
        #endregion

        #region Public Methods

        /// <summary>
        /// The wrapper is stored as given; nothing here checks it for null.
        /// </summary>
        public Deployment(IUtilityWrapper utility)
        {
            utilityWrapper = utility;
        }

        /// <summary>
        /// Entry point for checking whether SA needs to install or Upgrade/Uninstall 
        /// </summary>
        public void StartDeployment()
        {
            Logger.Info("Deployment Started...");
            // When a shared prerequisite fails, no action runs and the exit code that check set is
            // the one logged at the end.
            if (CheckPrerequisites())
            {
                // An empty action is detected from machine state; a supplied one is parsed here
                // and its action-specific prerequisites are checked later inside
                // ExecuteDeploymentAction.
                if (String.IsNullOrEmpty(ApplicationInfo.DeploymentAction))
                {
                    // True is passed because detection already covered the action's own checks:
                    // INSTALL is chosen only after the space check, UNINSTALL only when the agent
                    // is installed, SWITCH only outside S mode.
                    if (SetDeploymentAction())
                    {
                        ActionValue enumValue;
                        Enum.TryParse(ApplicationInfo.DeploymentAction.ToUpper(), out enumValue);
                        ExecuteDeploymentAction(enumValue, true);
                    }
                }
                else
                {
                    ActionValue enumValue;
                    // A supplied action such as "install" is upper-cased to match the enum name
                    // INSTALL before parsing.
                    Enum.TryParse(ApplicationInfo.DeploymentAction.ToUpper(), out enumValue);
                    ExecuteDeploymentAction(enumValue);
                }
            }
            // Logs the exit code both by its enum name and as its underlying integer.
            var exitCode = (int)ApplicationInfo.ExitCode;
            Logger.Info("Deployment Completed and with : " + ApplicationInfo.ExitCode + " | " + exitCode);
        }

        /// <summary>
        /// Returns whether an action was chosen. In S mode, Appx present with enough space gives
        /// INSTALL, Appx absent with the agent installed gives UNINSTALL, and neither gives
        /// SAAgentNotInstalled and false. Appx present with too little space returns false without
        /// an exit code being set here. Outside S mode, SWITCH is chosen unconditionally.
        /// </summary>
        private bool SetDeploymentAction()
        {
            Logger.Info("Detecting command line Action.");
            bool setActionResult = false;
            if (utilityWrapper.IsWindows10InSMode())
            {

                if (utilityWrapper.IsAppxInstalled())
                {
                    if (utilityWrapper.IsRequiredSpaceAvailable())
                    {
                        ApplicationInfo.DeploymentAction = ActionValue.INSTALL.ToString();
                        setActionResult = true;
                    }
                }
                else if (utilityWrapper.IsSAAgentInstalled())
                {
                    ApplicationInfo.DeploymentAction = ActionValue.UNINSTALL.ToString();
                    setActionResult = true;
                }
                else
                {
                    ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.SAAgentNotInstalled;
                }
            }
            else
            {
                ApplicationInfo.DeploymentAction = ActionValue.SWITCH.ToString();
                return true;
            }
            return setActionResult;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the common prerequisites for any deployment action
        /// </summary>
        /// <returns>returns true if all prerequisites are met else returns false</returns>
        private bool CheckPrerequisites()
        {
            // Checks run in order and stop at the first failure, so only one exit code is
            // recorded: another running instance, then missing admin rights, then
            // CheckIfCommercialInstalled.
            Logger.Info("Prerequisites check started ...");
            if (utilityWrapper.IsInstanceRunning())
            {
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.AnotherInstanceRunning;
                return false;
            }

            if (!utilityWrapper.CheckAdminPrivilegesForCurrentUser())
            {
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.UserNotAdmin;
                return false;
            }

            if (utilityWrapper.CheckIfCommercialInstalled())
            {
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.CommercialInstalled;
                return false;
            }

            Logger.Info("Prerequisites check passed");
            return true;
        }

        /// <summary>
        /// Execute the deployment action
        /// </summary>
        /// <param name="actionValue">Action need to perform</param>
        /// <param name="prerequisitesCheckDone">Indicated whehter prerequisites check is done or not. 
        /// If not done, the method will check prerequisites for deployment action and then perform the same</param>
        private void ExecuteDeploymentAction(ActionValue actionValue, bool prerequisitesCheckDone = false)
        {
            // With prerequisitesCheckDone false, each case evaluates its own prerequisite method
            // through the ||; with true, that method is never called.
            Logger.Info("Deployment Action : " + actionValue);
            switch (actionValue)
            {
                case ActionValue.INSTALL:
                    if (prerequisitesCheckDone || IntallPrerequisites())
                    {
                        // No installed agent means a fresh install; an installed agent is upgraded
                        // only when IsValidVersion agrees, otherwise this case does nothing and
                        // leaves the exit code untouched.
                        if (!utilityWrapper.IsSAAgentInstalled())
                        {
                            //=> New Install
                            Install();
                            // ServiceStartFailed is excluded so files, registry values and the
                            // service stay in place when only the final start failed; any other
                            // non-Success code triggers rollback.
                            if ((ApplicationInfo.ExitCode != ApplicationConstant.ExitCode.Success) && (ApplicationInfo.ExitCode != ApplicationConstant.ExitCode.ServiceStartFailed))
                            {
                                RollBackonInstall();
                            }
                        }
                        else if (utilityWrapper.IsValidVersion())
                        {
                            //=> Upgrade
                            Logger.Info("Detected Upgrade step.");
                            Upgrade();
                            // Any code other than Success restores the backup that Upgrade took
                            // before changing anything.
                            if (ApplicationInfo.ExitCode != ApplicationConstant.ExitCode.Success)
                            {
                                RollBackOnUpgrade();
                            }
                        }
                    }
                    break;

                case ActionValue.UNINSTALL:
                    if (prerequisitesCheckDone || UninstallPrerequisites())
                    {

                        // => Uninstall SA
                        Uninstall();
                        // Directory or service deletion failures skip rollback;
                        // RollBackOnUnInstall has an empty body, so this choice changes nothing on
                        // the machine.
                        if((ApplicationInfo.ExitCode != ApplicationConstant.ExitCode.Success) && (ApplicationInfo.ExitCode!= ApplicationConstant.ExitCode.DirectoryDeletionFailed)
                            && (ApplicationInfo.ExitCode != ApplicationConstant.ExitCode.ServiceDeleteFailed))
                        {
                            RollBackOnUnInstall();
                        }

                    }
                    break;

                case ActionValue.SWITCH:
                    if (prerequisitesCheckDone || SwitchPrerequisites())
                    {
                        StartSwitch();
                    }
                        break;
                // Any other enum value does nothing and leaves the exit code as it was.
                default:
                    break;
            }
        }

        /// <summary>
        /// An explicitly requested install checks only disk space; S mode is not checked on this
        /// path.
        /// </summary>
        private bool IntallPrerequisites()
        {
            return utilityWrapper.IsRequiredSpaceAvailable();
        }

        private bool UninstallPrerequisites()
        {
            if (utilityWrapper.IsSAAgentInstalled())
            {
                return true;
            }
            else
            {
                // A RegistryAccessFailed code already recorded is kept rather than replaced by
                // SAAgentNotInstalled.
                if (ApplicationInfo.ExitCode != ApplicationConstant.ExitCode.RegistryAccessFailed)
                {
                    ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.SAAgentNotInstalled;
                }
                
                return false;
            }
        }

        private bool SwitchPrerequisites()
        {
            if (utilityWrapper.IsWindows10InSMode())
            {
                Logger.Error("Switch action is not valid if WindowsInSMode");
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.WindowsInSMode;
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Event to be executed for switch action
        /// Switch action is to be triggered either by user or silently on switching platform from MSI to Appx by user
        /// </summary>
        private void StartSwitch()
        {
            Logger.Info("Switch action started....");
            // Only a stop failure aborts the switch, with ServiceStopFailed already set; a delete
            // failure only changes the exit code and the switch continues.
            if (!RemoveService())
                return;

            if (!utilityWrapper.DeleteDirectory(ApplicationConstant.SAInstalllDir))
            {
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.DirectoryDeletionFailed;
                return;
            }

            // Both installs are queried before the agent registry key is deleted below; the MSI
            // and MSP run only when both are present.
            bool msiInstalled = utilityWrapper.IsSAAgentInstalled();
            bool appxInstalled = utilityWrapper.IsAppxInstalled();
            bool switchAction = msiInstalled && appxInstalled;

            if (switchAction)
            {
                // The "key" value is copied under Software\TorritixSA\tempbackup before
                // DeleteRegistryEntry removes the agent key, so the value outlives that deletion
                // while the MSI and MSP run. ExecuteCleanup deletes this backup key afterwards.
                BackupRegistry();
            }

            // The agent key is deleted on both branches; its result is ignored, so a failed
            // deletion does not stop the switch.
            DeleteRegistryEntry();

            if (switchAction)
            {
                // The platform value is passed to both packages as the VARIANT property.
                var platform = utilityWrapper.Platform();
                if (!ExecuteMsi(platform))
                    return;
                // delete Task needs to be called before msp since it is triggered from msp custom action java file. This makes sure not having two instances
                DeleteDeploymentTask(3);
                // A fixed 30-second pause separates the task deletion from the patch; an MSI or
                // MSP failure returns with its own code and skips the cleanup and Success below.
                Thread.Sleep(TimeSpan.FromSeconds(30));
                if (!ExecuteMsp(platform))
                    return;
            }
            else
            {
                // With only one of the two installs present, no package runs: the task and the
                // client data folder are removed instead, and the folder deletion's result is
                // ignored.
                DeleteDeploymentTask(3);
                utilityWrapper.DeleteDirectory(ApplicationConstant.SupportAssistDataClientFolder);
            }
            // Runs on both branches; when no backup was taken the temporary keys are absent and
            // both deletions simply find nothing.
            ExecuteCleanup();

            // Overwrites any ServiceDeleteFailed that DeleteService recorded earlier in the
            // switch, since that failure does not stop the sequence.
            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.Success;
        }

        /// <summary>
        /// Stops at the first success; e.g. with 3 and failures on the first two attempts, the
        /// third runs and the loop ends. Exhausting all attempts is silent because nothing is
        /// returned.
        /// </summary>
        private void DeleteDeploymentTask(int retryCount)
        {
            for (int i = 0; i < retryCount; i++)
            {
                if (DeleteDeploymentTask())
                    break;
            }
        }

        private void BackupRegistry()
        {
            Logger.Info("Creating backup Entries...");
            // A null or empty value is stored as an empty string, so the backup key receives a
            // "key" value whenever it is created.
            string id = CommonUtility.GetSARegistryValue("key");
            try
            {
                // Path.Combine with one argument yields just "Software"; the null-conditional
                // leaves registryKey null when Software cannot be opened, and then nothing is
                // written.
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Path.Combine("Software"), true)?.CreateSubKey("TorritixSA");
                if (registryKey != null)
                {
                    var subKey = registryKey.CreateSubKey("tempbackup");
                    if (subKey != null)
                        utilityWrapper.AddRegistryKeyValue(subKey, "key", String.IsNullOrEmpty(id) ? string.Empty : id, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                // Backup failures are only logged; the switch goes on without the backup.
                Logger.Error("Exception while registry backup execution: " + ex);
            }
        }
        /// <summary>
        /// The child key is deleted first because RegistryKey.DeleteSubKey throws when a key still
        /// has subkeys, so the parent deletion would fail in the reverse order. Both results are
        /// ignored.
        /// </summary>
        private void ExecuteCleanup()
        {
            //delete temp registry keys
            Logger.Debug("Delete temp registry");
            DeleteRegistryEntry(Path.Combine("Software", "TorritixSA"), "tempbackup");
            DeleteRegistryEntry(Path.Combine("Software"), "TorritixSA");
        }

        /// <summary>
        /// Looks for the package in an Installer folder beside the entry assembly, then runs
        /// msiexec from the system directory: /qn shows no UI, /i installs, /l*v writes a verbose
        /// log to the temp folder, and VARIANT and SWITCH=1 are passed as installer properties.
        /// Success depends only on the boolean StartProcess returns.
        /// </summary>
        private bool ExecuteMsi(string platform)
        {
            Logger.Info("MSI install started...");
            string msi = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                "Installer", "SupportAssistx64.msi");
            if (!File.Exists(msi))
            {
                Logger.Error("MSI install failed due to file not available");
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.MsiFileNotAvaialable;
                return false;
            }
            string log = Path.Combine(Path.GetTempPath(), "SupportAssistx64.msi.log");
            if (!utilityWrapper.StartProcess(Environment.SystemDirectory, "msiexec.exe",
                $@" /qn /i ""{msi}"" /l*v ""{log}"" VARIANT={platform} SWITCH=1"))
            {
                Logger.Error("MSI install failed");
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.MsiFailed;
                return false;
            }
            Logger.Info("MSI install complete");
            return true;
        }
        /// <summary>
        /// Same layout as ExecuteMsi, but /p applies the patch package and no SWITCH property is
        /// passed.
        /// </summary>
        private bool ExecuteMsp(string platform)
        {
            Logger.Info("MSP install started...");
            string msp = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                "Installer", "SupportAssistx64.msp");
            if (!File.Exists(msp))
            {
                Logger.Error("MSP install failed due to file not available");
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.MspFileNotAvaialable;
                return false;
            }
            string log = Path.Combine(Path.GetTempPath(), "SupportAssistx64.msp.log");
            if (!utilityWrapper.StartProcess(Environment.SystemDirectory, "msiexec.exe",
                $@" /qn /p ""{msp}"" /l*v ""{log}"" VARIANT={platform}"))
            {
                Logger.Error("Msp install failed");
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.MspFailed;
                return false;
            }
            Logger.Info("MSP install complete");
            return true;
        }

        /// <summary>
        /// Method to call during new install
        /// </summary>
        private void Install()
        {
            Logger.Info("Starting Install of SupportAssist...");

            // Steps run as folders, binaries, registry values, service, then PcdrInstall; the
            // first false return stops the sequence before Success is written, leaving whatever
            // code that step set.
            if (!CreateFolders())
                return;

            if (!DirectoryCopy())
                return;

            if (!CreateRegistryEntries())
                return;

            if (!InstallService())
                return;

            // PcdrInstall sets no exit code of its own when it fails.
            if (!PcdrInstall())
                return;

            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.Success;
        }

        /// <summary>
        /// Event that will be called during Upgrade
        /// </summary>
        private void Upgrade()
        {
            Logger.Info("Starting Upgrade of SupportAssist...");

            // The install directory is copied to the temp backup before anything changes, so
            // RollBackOnUpgrade can copy it back; this copy's result is not checked.
            utilityWrapper.CopyFolderContents(ApplicationConstant.SAInstalllDir, ApplicationConstant.SATempBackupPath);

            if (!StopService())
                return;

            // After the stop, a fixed 10-second pause comes before CleanProcess, the same pattern
            // RemoveService and both rollbacks use.
            Thread.Sleep(10000);
            utilityWrapper.CleanProcess();

            Logger.Info("Updating binary files...");
            if (!DirectoryCopy())
                return;

            Logger.Info("updating SupportAssist version in Registry...");
            // These use the wrapper's name/value overload rather than an opened RegistryKey; the
            // ISUpgrade value of True set here is cleared again by RollBackOnUpgrade.
            if (!utilityWrapper.AddRegistryKeyValue("Version", ApplicationConstant.SAVersionValue))
                return;
            Logger.Info("Setting IsUpgrade in Registry...");
            if (!utilityWrapper.AddRegistryKeyValue("ISUpgrade", "True"))
                return;

            // If the start fails, the backup directory is still present for the rollback the
            // caller runs next.
            if (!StartService())
                return;

            // The backup is removed only after a successful start; the deletion result is ignored.
            utilityWrapper.DeleteDirectory(ApplicationConstant.SATempBackupPath);

            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.Success;
        }




        /// <summary>
        /// Event to call during SA Agent Removal
        /// </summary>
        private void Uninstall()
        {
            Logger.Info("Starting Uninstall of SupportAssist...");

            // Deregistration and notification removal return nothing, so their failures never stop
            // the uninstall.
            ExecuteDerigesterPH();

            ExecuteDeleteACNotification();

            // Order is service, then PcdrUninstall, then directories, then the agent registry key;
            // a false return stops the sequence, and a failed registry deletion stops it without
            // setting an exit code of its own.
            if (!RemoveService())
                return;

            if (!PcdrUninstall())
                return;

            if (!RemoveDirectory())
                return;

            if (!DeleteRegistryEntry())
                return;

            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.Success;
        }

        /// <summary>
        /// RollBack executed during Install failure
        /// </summary>
        private  void RollBackonInstall()
        {
            try
            {
                Logger.Info("Executing Roll-Back during Install Failure");
                // Every step's result is ignored so the rollback continues past failures, yet a
                // failing step can overwrite the install's exit code, e.g. RemoveDirectory sets
                // DirectoryDeletionFailed. If the install failed before the service existed,
                // StopService and DeleteService find no service and do nothing.
                StopService();
                Thread.Sleep(10000);
                utilityWrapper.CleanProcess();
                DeleteService();
                DeleteRegistryEntry();
                RemoveDirectory();
            }
            catch (Exception ex)
            {
                Logger.Error("Roll-back during Install failed : " + ex);
            }
        }

        /// <summary>
        /// Roll back executed during Upgrade failure.
        /// </summary>
        private void RollBackOnUpgrade()
        {
            try
            {
                Logger.Info("Executing Roll-Back during Upgrade Failure");
                StopService();
                Thread.Sleep(10000);
                utilityWrapper.CleanProcess();

                Logger.Info("Restoring Binaries from Temp to install dir");

                // Copies the backup taken at the start of Upgrade back over the install directory.
                utilityWrapper.CopyFolderContents(ApplicationConstant.SATempBackupPath, ApplicationConstant.SAInstalllDir);

                // ISUpgrade is cleared and Version is set back to the previously installed value
                // held in ApplicationInfo.
                utilityWrapper.AddRegistryKeyValue("ISUpgrade", String.Empty);
                utilityWrapper.AddRegistryKeyValue("Version", ApplicationInfo.InstalledSAVersionValue);
                // This start's result is ignored, but a failure inside it can still leave
                // ServiceStartFailed as the final exit code.
                StartService();
                utilityWrapper.DeleteDirectory(ApplicationConstant.SATempBackupPath);
            }
            catch (Exception ex)
            {
                Logger.Error("Roll-back during upgrade failed : " + ex);
            }
        }

        /// <summary>
        /// RollBac executed during SA uninstall failure.
        /// No back up is taken during Uninstall. Hence Nothing to be done here
        /// </summary>
        private static void RollBackOnUnInstall()
        {
            
        }

        /// <summary>
        /// Deregister the client with PH
        /// </summary>
        private void ExecuteDerigesterPH()
        {
            Logger.Info("Executing De-register with PH...");
            CommunicationPipeClientHelper commHelper = null;
            try
            {
                // The request carries only RequestType, is serialized to JSON with
                // JavaScriptSerializer and is sent over the communication pipe.
                commHelper = new CommunicationPipeClientHelper();
                ClientRequest clientRequest = new ClientRequest()
                {
                    RequestType = "DeRegisterWithPhomeServer"
                };
                var message = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(clientRequest);

                commHelper.SendRequest(message.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error Occurred while DeRegitering Client : {0}", ex));
            }
            finally
            {
                // The null-conditional covers a helper constructor that threw and left commHelper
                // null.
                commHelper?.ClosePipe();
            }
        }

        /// <summary>
        /// Delete Action Center Notification
        /// </summary>
        private void ExecuteDeleteACNotification()
        {
            Logger.Info("Executing Delete Action Center Notification...");
            string arguments = "DeleteACNotification";
            // Validate Certificate of the binary before starting the process
            if (CertificateUtility.ValidateCertificateSignatureAndSubject(Path.Combine(ApplicationConstant.SABinaryPath, "SupportAssist.exe"), null))
            {
                // The process result is ignored; when the certificate check fails the call is
                // skipped without any log line or exit code here.
                utilityWrapper.StartProcess(ApplicationConstant.SABinaryPath, "SupportAssist.exe", arguments);
            }
        }

        /// <summary>
        /// Copy the new binaries for Install and upgrade
        /// </summary>
        /// <returns>returns true if copy successful</returns>
        private bool DirectoryCopy()
        {
            // The source folder sits beside the entry assembly, under the name in
            // SABinaryFolderName.
            string source = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                 ApplicationConstant.SABinaryFolderName);
            Logger.Info("Copy directory Path :" + source);
            // The || short-circuits, so a failed copy never attempts to create SAAppPath; either
            // failure gives DirectoryCopyFailed.
            if (!utilityWrapper.CopyFolderContents(source, ApplicationConstant.SAInstalllDir)
                   || !utilityWrapper.CreateDirectory(ApplicationConstant.SAAppPath))
            {
                Logger.Error("Copy directory Failed");
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.DirectoryCopyFailed;
                return false;
            }
            string resourceFilePath = Path.Combine(ApplicationConstant.SAAppPath, "Resources.zip");
            // When Resources.zip is absent from SAAppPath, extraction is skipped and the method
            // still succeeds.
            if (File.Exists(resourceFilePath))
            {
                string resourceFolderPath = Path.Combine(ApplicationConstant.SAAppPath, "Resources");
                Logger.Info("Resources UnZip Started to : " + resourceFolderPath);
                // ExtractToDirectory throws when a target file already exists, so the resources of an
                // earlier install are removed first.
                utilityWrapper.DeleteDirectory(resourceFolderPath);
                try
                {
                    ZipFile.ExtractToDirectory(resourceFilePath, resourceFolderPath);
                }
                catch (Exception ex)
                {
                    // A failed extraction fails the copy, so the caller's rollback runs.
                    Logger.Error("Resources UnZip Failed : " + ex);
                    ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.DirectoryCopyFailed;
                    return false;
                }
                // The archive is deleted only after a successful extraction, so a later run finds
                // no zip and keeps the extracted folder.
                File.Delete(resourceFilePath);
                Logger.Info("Resources UnZip Completed");
            }
            // The readme copy's result is ignored, so a failed readme copy does not fail the
            // method.
            utilityWrapper.CopyFile(Path.Combine(source, "bin", ApplicationConstant.SAReadmeName),
              Path.Combine(ApplicationConstant.SAInstalllDir, ApplicationConstant.SAReadmeName), Path.Combine(ApplicationConstant.SABinaryPath, ApplicationConstant.SAReadmeName));

            return true;
        }

        /// <summary>
        /// Create SA folders required
        /// </summary>
        /// <returns>returns true if folder creation is successful else returns false</returns>
        private bool CreateFolders()
        {
            Logger.Info("Going to create SupportAssist folders: ");
            // Two distinct exit codes separate a failed install directory from a failed log folder
            // tree.
            if (!utilityWrapper.CreateDirectory(ApplicationConstant.SAInstalllDir))
            {
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.BinaryFolderCreationFailed;
                return false;
            }

            if (!CreateLogFolders())
            {
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.LogFolderCreationFailed;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create SA Log folders required
        /// </summary>
        /// <returns>returns true if folder creation is successful else returns false</returns>
        private bool CreateLogFolders()
        {
            Logger.Info("Creating Log Folders");
            try
            {
                // The parent agent data folder is created first because every subfolder path below
                // is built under it.
                if (!utilityWrapper.CreateDirectory(ApplicationConstant.SupportAssistDataAgentFolder))
                {
                    return false;
                }

                foreach (var folder in ApplicationConstant.AgentFolders)
                {
                    if (!utilityWrapper.CreateDirectory(Path.Combine(ApplicationConstant.SupportAssistDataAgentFolder, folder)))
                    {
                        return false;
                    }

                    // Only the folder named logs, in any letter case, gets the LogsFolders
                    // subfolders; Any stops at the first subfolder that fails, so later ones are
                    // not attempted.
                    if (folder.ToLower() == "logs" && ApplicationConstant.LogsFolders.Any(subFolder => !utilityWrapper.CreateDirectory(Path.Combine(ApplicationConstant.SupportAssistDataAgentFolder, folder, subFolder))))
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions become a false return, and CreateFolders then records
                // LogFolderCreationFailed.
                Logger.Error("Failed to create Log folder :" + e);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Remove the Binary directory
        /// </summary>
        /// <returns>returns true directory removal is successful else returns false</returns>
        private bool RemoveDirectory()
        {
            // With ||, a failed install directory deletion skips the client data folder deletion;
            // either failure gives DirectoryDeletionFailed.
            if (!utilityWrapper.DeleteDirectory(ApplicationConstant.SAInstalllDir)
                || !utilityWrapper.DeleteDirectory(ApplicationConstant.SupportAssistDataClientFolder))
            {
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.DirectoryDeletionFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create Registry entries required
        /// </summary>
        /// <returns>returns true if registry creation is successful else returns false</returns>
        private bool CreateRegistryEntries()
        {
            Logger.Info("Creating Registry Entries...");
            try
            {
                // The values are written under HKLM\Software\Torritix\SupportAssistAgent.
                // FirstServiceStart is "True" and ISUpgrade is empty for a fresh install. If a key
                // comes back null, nothing is written, yet the method still returns true.
                RegistryKey localMachine = Registry.LocalMachine.OpenSubKey(Path.Combine("Software"), true);
                if (localMachine != null)
                {
                    RegistryKey registryKey = localMachine.CreateSubKey("Torritix");
                    if (registryKey != null)
                    {
                        var subKey = registryKey.CreateSubKey("SupportAssistAgent");
                        if (subKey != null)
                        {
                            utilityWrapper.AddRegistryKeyValue(subKey,"FirstServiceStart", "True", RegistryValueKind.String);
                            utilityWrapper.AddRegistryKeyValue(subKey,"ISUpgrade", String.Empty, RegistryValueKind.String);
                            utilityWrapper.AddRegistryKeyValue(subKey,"Version", ApplicationConstant.SAVersionValue,RegistryValueKind.String);
                            utilityWrapper.AddRegistryKeyValue(subKey,"Type", "Consumer10s", RegistryValueKind.String);
                            utilityWrapper.AddRegistryKeyValue(subKey,"FullPackageInstalled", "FALSE", RegistryValueKind.String);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception gives RegistryAccessFailed; values written before the exception
                // stay in place.
                Logger.Error("Exception while creating Registry entries : " + ex );
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.RegistryAccessFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Remove the registry entries
        /// </summary>
        /// <returns>returns true removal of registry is successful else returns false</returns>
        private static bool DeleteRegistryEntry()
        {
            Logger.Info("Deleting Registry Entries...");
            // Removes the agent key under Software; both overloads log the same message, so it
            // appears twice.
            return DeleteRegistryEntry(Path.Combine("Software", "Torritix"), "SupportAssistAgent");
        }

        /// <summary>
        /// Deletes subKey under HKLM\key. A missing parent or a missing subKey counts as success,
        /// so repeated calls return true; only an exception, e.g. from DeleteSubKey when subKey
        /// still has its own subkeys, returns false.
        /// </summary>
        private static bool DeleteRegistryEntry(string key, string subKey)
        {
            Logger.Info("Deleting Registry Entries...");
            try
            {
                RegistryKey registryKeySA =
                    Registry.LocalMachine.OpenSubKey(key, true);
                if (registryKeySA != null)
                {
                    var subkeyvalue = registryKeySA.OpenSubKey(subKey);
                    if (subkeyvalue != null)
                    {
                        registryKeySA.DeleteSubKey(subKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while deleting Registry : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates and Starts the SA Service
        /// </summary>
        /// <returns>returns true if service operation is successful else returns false</returns>
        private bool InstallService()
        {
            // Description and recovery options are best-effort and their results ignored; only
            // create and start decide the result. A false from StartService leaves
            // ServiceStartFailed, which the dispatcher does not roll back.
            if (!CreateService())
                return false;
            AddServiceDescription();
            SetRecoveryOptions();
            if (!StartService())
                return false;
            return true;
        }

        /// <summary>
        /// Create SA Service
        /// </summary>
        /// <returns>returns true when service creation is successful else returns false</returns>
        private bool CreateService()
        {
            try
            {
                Logger.Info("Going to create SupportAssist service");
                // An existing service is left as it is and counts as success, so a repeated
                // install does not create it again.
                ServiceController sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                if (sc == null)
                {
                    var serviceCreateArguments = "create SupportAssistAgent binpath= \"" + ApplicationConstant.AgentServiceBinaryPath + "\" start= delayed-auto displayname= \"Torritix SupportAssist\"";
                    if (!(utilityWrapper.StartProcess(ApplicationConstant.scBinarypath, ApplicationConstant.scBinary, serviceCreateArguments)))
                    {
                        Logger.Error("Failed to Create SupportAssist Service");
                        ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceCreationFailed;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while Creating SupportAssist Service : " + ex );
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceCreationFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Start the SA Service
        /// </summary>
        /// <returns>return true if Service start is successful else return false</returns>
        private bool StartService()
        {
            try
            {
                // When ApplicationInfo.Factory is non-zero the service is not started and the
                // method still returns true.
                if (ApplicationInfo.Factory == 0)
                {
                    Logger.Info("Going to start SupportAssist service");
                    ServiceController sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                    // Only a Stopped service is started; a running, pending or missing one counts
                    // as success without any call.
                    if (sc != null && sc.Status == ServiceControllerStatus.Stopped)
                    {
                        var serviceStartArguments = "start SupportAssistAgent";
                        if (!(utilityWrapper.StartProcess(ApplicationConstant.scBinarypath, ApplicationConstant.scBinary, serviceStartArguments)))
                        {
                            Logger.Error("Failed to Start SupportAssist Service");
                            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceStartFailed;
                            return false;
                        }
                        // Waits up to 10 seconds for Running; a timeout makes WaitForStatus throw,
                        // which the catch below turns into ServiceStartFailed.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(10000));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while starting SupportAssist Service : " + ex );
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceStartFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adding Description for SA Service
        /// </summary>
        private void AddServiceDescription()
        {
            try
            {
                Logger.Info("Adding Description for SupportAssist service");
                var serviceDescriptionArguments = "description SupportAssistAgent \"Torritix SupportAssist helps keep your PC running at its best by detecting many common problems and sending issue details to Torritix Technical Support agents on your behalf.\"";
                // The result is ignored; a failure leaves the service without a description but
                // does not fail the install.
                utilityWrapper.StartProcess(ApplicationConstant.scBinarypath, ApplicationConstant.scBinary, serviceDescriptionArguments);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while adding SupportAssist Service Description : " + ex);
            }
        }

        /// <summary>
        /// Setting recovery option for SA Service 
        /// </summary>
        private void SetRecoveryOptions()
        {
            try
            {
                Logger.Info("Adding Recovery for SupportAssist service");
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                // Polls every 2 seconds until the service appears in the list, with no limit on
                // attempts.
                while (service == null)
                {
                    Thread.Sleep(2000);
                    service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                }
                // Builds restart/10000/restart/10000// with reset= 345600: restart after 10000 ms
                // on the first two failures, no action on the third, and the failure count resets
                // after 345600 seconds, which is 4 days.
                var serviceFailureArguments = "failure SupportAssistAgent actions= restart/" + 10000.ToString() + "/restart/" + 10000.ToString() + "// reset= " + 345600.ToString();
                utilityWrapper.StartProcess(ApplicationConstant.scBinarypath, ApplicationConstant.scBinary, serviceFailureArguments);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while adding SupportAssist Service Recovery : " + ex);
            }
        }

        /// <summary>
        /// Stop the SA Service
        /// </summary>
        /// <returns>returns true if service stop is successful else returns false</returns>
        private bool StopService()
        {
            try
            {
                Logger.Info("Calling Stop SupportAssist Service...");
                ServiceController sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                // Only a Running service is stopped; a missing, stopped or pending one returns
                // true at once.
                if (sc != null && sc.Status == ServiceControllerStatus.Running)
                {
                    var serviceStopArguments = "stop SupportAssistAgent";
                    if (!utilityWrapper.StartProcess(ApplicationConstant.scBinarypath, ApplicationConstant.scBinary, serviceStopArguments))
                    {
                        Logger.Error("Failed to Stop SupportAssist Service : ");
                        ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceStopFailed;
                        return false;
                    }
                    // A stop taking longer than 10 seconds makes WaitForStatus throw, which is
                    // caught below as ServiceStopFailed.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(10000));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while Stopping SupportAssist Service : " + ex );
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceStopFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deleting the service
        /// </summary>
        private void DeleteService()
        {
            try
            {
                Logger.Info("Calling Delete SupportAssist Service");
                ServiceController sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                // Deletion is attempted only on a Stopped service; in any other state the method
                // returns without setting an exit code.
                if (sc != null && sc.Status == ServiceControllerStatus.Stopped)
                {
                    var serviceDelArguments = "delete SupportAssistAgent";
                    if (!(utilityWrapper.StartProcess(ApplicationConstant.scBinarypath, ApplicationConstant.scBinary, serviceDelArguments)))
                    {
                        // The method returns nothing, so callers see this failure only through the
                        // exit code.
                        ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceDeleteFailed;
                        Logger.Error("Failed to Delete SupportAssist Service");
                        return;
                    }
                    // A fresh controller is fetched after deletion and polled every 5 seconds
                    // while it reports StopPending.
                    sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                    while (sc != null && sc.Status == ServiceControllerStatus.StopPending && sc.Status != ServiceControllerStatus.Stopped)
                    {
                        Thread.Sleep(5000);
                        sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "SupportAssistAgent");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while Deleting SupportAssist Service : " + ex );
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.ServiceDeleteFailed;
            }
        }
        /// <summary>
        /// Remove the SA Service
        /// </summary>
        /// <returns>returns true if service removal is successful else returns false</returns>
        private bool RemoveService()
        {
            Logger.Info("Removing SA service...");
            // Returns false only when the stop fails; DeleteService's outcome is visible only
            // through ApplicationInfo.ExitCode.
            if (!StopService())
                return false;
            // The 10-second pause after the stop comes before CleanProcess and the delete.
            Thread.Sleep(10000);
            utilityWrapper.CleanProcess();
            DeleteService();
            return true;
        }

        /// <summary>
        /// Delete Deployment Task
        /// </summary>
        private bool DeleteDeploymentTask()
        {
            try
            {
                Logger.Info("Calling Delete Deployment Task...");
                // Arguments /Delete /tn with the task name and /f remove the named scheduled task
                // without a confirmation prompt; the executable is the schBinary name inside
                // scBinarypath.
                var arguments = "/Delete /tn \"" + ApplicationConstant.deploymentTaskName + "\" /f";
                if (!(utilityWrapper.StartProcess(ApplicationConstant.scBinarypath, ApplicationConstant.schBinary, arguments)))
                {
                    Logger.Error("Failed to Delete SupportAssist Deployment Task from task scheduler : " );
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while Deleting SupportAssist Deployment Task from task scheduler : " + ex );
                return false;
            }
        }

        private bool PcdrInstall()
        {
            // The folder is resolved from the executing assembly's location, unlike the
            // entry-assembly paths used elsewhere, and is passed both as the folder holding the
            // installer executable and as /FileLoc.
            var path = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName,
             "SupportAssistBinaries\\Pcdr");
            var args = $@"/User /FileLoc=""{path}""";
            // Runs through a newly created UtilityWrapper instead of the injected one, so a
            // substitute wrapper does not intercept this call.
            UtilityWrapper cmd = new UtilityWrapper();
            return cmd.StartProcess(path, "GatewayPcdrInstaller.exe", args);
        }

        private bool PcdrUninstall()
        {
            var path = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName,
                "SupportAssistBinaries\\Pcdr");
            // Same folder with /Uninstall, but launched through the private StartProcess and
            // ServiceWindowLauncher instead of a wrapper.
            var args = $@"/Uninstall /FileLoc=""{path}""";
            return StartProcess(path, "GatewayPcdrInstaller.exe", args);
        }

        /// <summary>
        /// Reports true whenever the launcher call returns without throwing; any value the launcher
        /// returns is not read. An exception is logged and gives false without an exit code, so
        /// Uninstall stops at PcdrUninstall without setting one.
        /// </summary>
        private bool StartProcess(string folderPath, string fileName, string args)
        {
            try
            {
                ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                launcher.StartProcess(null, Path.Combine(folderPath, fileName), args, true, null);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while starting GatewayPcdrInstaller Deployment Task : ", ex);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Only drops the wrapper reference; the class holds nothing else that it releases here.
        /// </summary>
        public void Dispose()
        {
            utilityWrapper = null;
        }
    }
}

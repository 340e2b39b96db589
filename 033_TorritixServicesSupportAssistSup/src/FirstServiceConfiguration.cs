using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// First-start setup of the device, plus the flow that waits for initial setup (OOBE) and then
    /// Windows Update before an auto-upgrade or auto-launch.
    /// </summary>
    public class FirstServiceConfiguration : ServiceBase, IFirstServiceConfiguration
    {
        /// <summary>
        /// logger
        /// </summary>
        internal static readonly ILogger Logger = LogManager.GetLogger(typeof(FirstServiceConfiguration), "");

        /// <summary>
        /// retry time
        /// </summary>
        public static int retryTime = 5 * 60 * 1000; //milliseconds

        /// <summary>
        /// retry count 
        /// </summary>
        public static int retryCount = 0;

        /// <summary>
        /// Gets or sets the windows update handle.
        /// </summary>
        /// <value>
        /// The windows update handle.
        /// </value>
        public static AutoResetEvent ResetEvent { get; set; } = null;

        /// <summary>
        /// registry event handle
        /// </summary>
        public static IntPtr waitHandle = IntPtr.Zero;

        private static GCHandle callbackHandle;

        /// <summary>
        /// delegate
        /// </summary>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OOBE_COMPLETED_CALLBACK();

        /// <summary>
        /// Gets whether OOBE is completed.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "OOBEComplete", CallingConvention = CallingConvention.StdCall)]
        private static extern bool OOBEComplete(out bool isOOBEComplete);

        /// <summary>
        /// OOBE completed callback.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "OobeCompletedCallback", CallingConvention = CallingConvention.StdCall)]
        private static extern void OobeCompletedCallback(IntPtr ptr);

        /// <summary>
        /// Registers a callback for OOBE completion.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RegisterWaitUntilOOBECompleted", CallingConvention = CallingConvention.StdCall)]
        private static extern bool RegisterWaitUntilOOBECompleted(OOBE_COMPLETED_CALLBACK cbFunction, IntPtr OobeCompletedCallback, out IntPtr WaitHandle);

        /// <summary>
        /// Unregisters the OOBE completion callback.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "UnregisterWaitUntilOOBECompleted", CallingConvention = CallingConvention.StdCall)]
        private static extern bool UnregisterWaitUntilOOBECompleted(IntPtr WaitHandle);

        /// <summary>
        /// call backgrounf object
        /// </summary>
        public static System.Threading.RegisteredWaitHandle handle = null;

        /// <summary>
        /// Save DDV device detail timer
        /// </summary>
        public System.Timers.Timer SaveDeviceDetailsTimer { get; set; }

        /// <summary>
        /// initial settings.
        /// </summary>
        public void Initialization()
        {
            Logger.Info("First Service Start Configuration method called");

            try
            {

                // The steps run in this fixed order inside one try block, so an exception stops
                // every step after it. The message logged in the catch is the same whatever the
                // cause.
                InstallerCustomActions();

                InstallAppx();
                SaveDeviceDetailsFromDDV();
                SupportAssistProcessor.SaveSystemDetails();
                SupportAssistProcessor.SaveUploadConfiguration();
                SaveLanguage();
                PushNotifcationfor10s();
                // This records that the first service start has been handled. It runs after the
                // device and language details are saved.
                IntialSetup();

                BaseSetup();

                InitializeMof();

                OOBEAutoLaunchFunc();
                RegistringDllsAndWmi();
                CertificateInstall();
                SaveOutofPlanConfiguration();
                SaveSupportAssistFeatureSettingsConfiguration();
                PeriodicConfigDetailsUpdate();
                SaveScheduleScanDetails();
                SupportAssistProcessor.ProcessDeviceAssetDetails();
                SupportAssistHelper.SaveSystemEOL();

                UpdateDDV_Version(true);

            }
            catch (Exception ex)
            {
                Logger.Error("Unable to encrypt the directory path", ex);
            }
        }

        internal virtual void InstallerCustomActions()
        {
            // Implemented by inherited class
        }

        internal virtual void InstallAppx()
        {
            // Implemented by inherited class
        }

        internal virtual void OOBEAutoLaunchFunc()
        {
            // Implemented by inherited class
        }

        internal virtual void InitializeMof()
        {
            // Implemented by inherited class
        }

        internal virtual void RegistringDllsAndWmi()
        {
            // Implemented by inherited class
        }

        internal virtual void CertificateInstall()
        {
            // Implemented by inherited class
        }

        internal virtual void SaveOutofPlanConfiguration()
        {
            // Implemented by inherited class
        }
        internal virtual void SaveSupportAssistFeatureSettingsConfiguration()
        {
            // Implemented by inherited class
        }

        internal virtual void PeriodicConfigDetailsUpdate()
        {
            // Implemented by inherited class
        }

        internal virtual void SaveScheduleScanDetails()
        {
            // Implemented by inherited class
        }

        /// <summary>
        /// OOBE checking and calling handler to launch migration UI
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        internal void OOBEAutoLaunch()
        {
            try
            {
                bool isOOBEComplete;
                // The return value of OOBEComplete is ignored, so the out value alone decides
                // which path is taken.
                OOBEComplete(out isOOBEComplete);
                Logger.Debug("OOBE Completed status " + isOOBEComplete.ToString());

                if (isOOBEComplete)
                {
                    //Only Warranty need to be updated and no need to wait for Windows Update to complete.
                    Logger.Info("Updating Warranry after OOBE completion");
                    bool warrantyAPISuccess;

                    // When initial setup is already done, the warranty is forced to update before
                    // moving on; the success flag is not checked.
                    SupportAssistProcessor.ForcilyUpdateWarranty(out warrantyAPISuccess);
                    //Check wheteher OOBE Complete time window has gone, then we call windows call back.
                    OnOOBEComplete();
                }
                else
                {
                    Logger.Debug("OOBE is not completed, calling callback functionality");
                    OOBE_COMPLETED_CALLBACK cbFunction = OnOOBEComplete;
                    // The GCHandle keeps the callback delegate alive so the garbage collector
                    // cannot collect it while native code holds it. It is never freed here. The
                    // wait handle the native side returns goes into waitHandle for the unregister.
                    callbackHandle = GCHandle.Alloc(cbFunction);
                    Logger.Debug("Registering OOBE Complete callback");
                    var registerResult = RegisterWaitUntilOOBECompleted(cbFunction, IntPtr.Zero, out waitHandle);
                    Logger.Debug("RegisterWaitUntilOOBECompleted result " + registerResult.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing OOBE check " + ex);
            }
        }

        /// <summary>
        /// Checks the window update installation progress.
        /// </summary>
        /// <returns></returns>
        private bool CheckWindowsUpdateInstallationProgress()
        {
            Logger.Info("Checking Windows installation or unstallation is in progress");
            WUApiLib.UpdateInstaller win = new WUApiLib.UpdateInstaller();
            if (win.IsBusy)
            {
                Logger.Info("Windows installation or unstallation is in progress");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles the OOBE complete.
        /// </summary>
        private void OnOOBEComplete()
        {
            try
            {
                Logger.Debug("Unregistering OOBE complete call back.");
                // This runs on both paths, including the one where no wait was ever registered, in
                // which case waitHandle may still be zero.
                UnregisterWaitUntilOOBECompleted(waitHandle);
                if (!CheckWindowsUpdateInstallationProgress())
                {
                    Logger.Debug("Windows installation or unstallation is not in progress, Checking Version to AutoUpgrade");
                    CheckForVersionToAutoUpgradeorToAutolaunch();
                }
                else
                {
                    //Time to wait till Windows Update is completed.
                    //This sholud not be processed by OOBE Complete callback.
                    Logger.Debug("Windows installation or unstallation is in progress, Registering callback till it completes");
                    ResetEvent = new AutoResetEvent(false);
                    // The event is never signalled in this code, so the callback fires on each
                    // 5-minute timeout (retryTime). Passing false for executeOnlyOnce makes it
                    // repeat until it is unregistered.
                    handle = ThreadPool.RegisterWaitForSingleObject(ResetEvent,
                                                        new WaitOrTimerCallback(RegisterWindowsUpdateInstallationProgress),
                                                        null,
                                                        retryTime,
                                                        false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing Windows Update check", ex);
            }
        }

        /// <summary>
        /// Registers the window update installation progress.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void RegisterWindowsUpdateInstallationProgress(object state, bool activated)
        {
            Logger.Debug("Calling Windows update call back");
            try
            {
                // The counter is static and is never reset. A callback that returns early or
                // throws does not advance it. The check needs more than 12 busy checks, about 13
                // times 5 minutes, before it gives up without upgrading or launching.
                if (retryCount > 12 && handle != null)
                {
                    Logger.Debug("Windows Register callback waited for 1 hour, Unregistering Windows Update callback");
                    handle.Unregister(null);
                }
                else
                {
                    if (!CheckWindowsUpdateInstallationProgress() && handle != null)
                    {
                        Logger.Debug("Windows installation or unstallation completed as part of Register callback");
                        handle.Unregister(null);
                        CheckForVersionToAutoUpgradeorToAutolaunch();
                    }
                    else
                    {
                        retryCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error ocurred while Registering WindowsUpdate installation progress", ex);
            }
        }

        /// <summary>
        /// Checks the version to auto upgrade or to auto launch.
        /// </summary>
        private void CheckForVersionToAutoUpgradeorToAutolaunch()
        {
            try
            {
                bool isFactory = false;
                Logger.Info("Checking Version information, to proceed for AutoUpgrade or to Auto launch migration Home page");
                string versionInfo = string.Empty;
               
                //Get DDVersionForUI from Registry.
                versionInfo = DataAccess.GetInstalledVersion();

                //This change is made to ignore factory consitency difference.
                if (ApplicationConstant.IsFullPackageInstalled && !String.IsNullOrEmpty(versionInfo))
                {
                    string[] array = versionInfo.Split('.');
                    array[3] = Convert.ToString(Convert.ToInt32(array[3]) + 1);
                    versionInfo = String.Join(".", array);
                }

                try
                {
                    using (Microsoft.Win32.RegistryKey UpgradeRegkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ApplicationConstant.RegistrySAAKey, false))
                    {
                        if (UpgradeRegkey != null)
                        {
                            // This is true unless Source equals either value without regard to
                            // case. When the key exists but has no Source value, GetValue returns
                            // false, whose text "False" counts as factory.
                            string upgradeSource = UpgradeRegkey.GetValue("Source", false).ToString();
                            isFactory = !(string.Equals(upgradeSource, "Torritix", StringComparison.OrdinalIgnoreCase) || string.Equals(upgradeSource, "TorritixSupport", StringComparison.OrdinalIgnoreCase));
                        }
                    }

                    // A non-factory install, or a factory install with no higher version
                    // available, gets the migration home page instead.
                    if (isFactory && AutoUpdate.CheckForHigherVersion(versionInfo))
                    {
                        Logger.Info("Installation type is Factory, Initiating Auto upgrade");
                        SupportAssistProcessor.InitiateAutoUpgrade(EProcessArgument.AUTOUPDATE);
                    }
                    else
                    {
                        Logger.Info("Initiating Auto launch migration Home page");
                        SupportAssistProcessor.AutoLaunchMigrationHomePage();
                    }
                }
                // Exception thrown while reading SourceKey information. 
                // In this case, are going on to the same flow as it is already registered for 
                // First launch of SA service.
                catch(Exception ex)
                {
                    Logger.Error($"Exception occured while reading Source value from registry {ex}");
                    if (AutoUpdate.CheckForHigherVersion(versionInfo))
                    {
                        Logger.Info("Installation type is not Factory, Initiating Auto upgrade");
                        SupportAssistProcessor.InitiateAutoUpgrade(EProcessArgument.AUTOUPDATE);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured while checking version to Auto launch or to Auto upgrade {ex}");
            }
        }

        /// <summary>
        /// Initial setup for failure status flag and onetouchservice setup for installer
        /// </summary>
        private void IntialSetup()
        {
            DataAccess.SaveAppSettingValue(EAppSetting.UploadSusFileFailed, "FALSE", false);
            BootstrapperUtility.SetPropertyValue(FactoryConstant.RegistrySAAKey, "FirstServiceStart", "FALSE");
        }

        /// <summary>
        /// Notification push for 10's
        /// </summary>  
        private void PushNotifcationfor10s()
        {
            string isPushed10SecNotification = DataAccess.GetAppSettingValue(EAppSetting.Is10secNotificationShown);
            if (!string.IsNullOrEmpty(isPushed10SecNotification) && isPushed10SecNotification.ToLower().Equals(Boolean.TrueString.ToLower()))
            {
                SupportAssistProcessor.PushNotifcationfor10s();
            }
        }

        /// <summary>
        /// save device details
        /// </summary>
        private void SaveDeviceDetailsFromDDV()
        {
            try
            {
                var ddvArchiveDir = Repository.GetDDVArchiveDirectory();
                if (System.IO.Directory.Exists(ddvArchiveDir))
                {
                    var files = DirectoryUtility.GetFileInfos(ddvArchiveDir, "*DCSA*.xml")
                                 .Where(x => !x.Name.Split('_').Contains("Alerts"))
                                 .OrderByDescending(f => f.CreationTime); // Descending order by creation time 420000(7min)
                    // The timer starts only when the archive folder exists but holds no matching
                    // files. 7 times 60000 ms is 7 minutes.
                    if (files == null || !files.Any())
                    {
                        // start the timer since DDV has not generated any logs. assuming it is first run.
                        SaveDeviceDetailsTimer = new System.Timers.Timer(7*60000);
                        SaveDeviceDetailsTimer.Elapsed += SaveDDVDeviceDetails;
                        SaveDeviceDetailsTimer.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to save device details from DDV", ex);
            }
        }

        /// <summary>
        /// Save DDV Device Details
        /// </summary>  
        /// <param name="source">source</param>
        /// <param name="e">elapsed event args</param>
        private void SaveDDVDeviceDetails(object source, ElapsedEventArgs e)
        {
            Logger.Info("DDV Device detail save started with timer trigger");
            // The timer is stopped only after the save returns, and System.Timers.Timer repeats by
            // default. A save that throws leaves the timer running, so the save is tried again
            // every 7 minutes.
            SupportAssistProcessor.SaveDeviceDetails();
            if (SaveDeviceDetailsTimer != null)
            {
                SaveDeviceDetailsTimer.Stop();
                SaveDeviceDetailsTimer.Dispose();
                Logger.Info("DDV Device detail saved and timer disposed.");
            }
        }
    }
}

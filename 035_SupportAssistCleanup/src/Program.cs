/*
 * Runs a machine cleanup while holding a named mutex. If SModeSwitchInstallSchedular reports that
 * its task already exists, the run ends at once. Otherwise, on Windows not in S mode, it refreshes
 * a copy of the installer folder under the machine temp folder and asks the scheduler to create
 * its task for that copy. It then uninstalls the gateway service and deletes the installed
 * binaries with limited retries. When the first argument names the expected parent process, it
 * also removes a fixed device and its driver package.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace SupportAssistCleanup
{
    internal class Program
    {
        /// <summary>
        /// This folder is the source of the copy made for the task. With a trailing separator,
        /// DeleteBinaries removes the same folder.
        /// </summary>
        private static readonly string SupportAssistInstaller = Path.Combine(Environment.GetEnvironmentVariable("windir"),@"Torritix\SupportAssist\SupportAssistDeployment.exe");
        private static readonly string path = @"SupportAssistAgent\SupportAssistGatewayService.log";
        /// <summary>
        /// Uses the machine-level TEMP variable and falls back to the current temp path only when
        /// that variable is unset. copyPath below follows the same rule.
        /// </summary>
        private static readonly string logPath=Path.Combine(Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.Machine) ?? Path.GetTempPath(),path);
        private static readonly string copyPath=Path.Combine(Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.Machine) ?? Path.GetTempPath(),"SupportAssistAgent");
        private const string UnistallArgument="Action=Uninstall";
        private const string serviceName = "TorritixSupportAssistGatewaySvc";
        /// <summary>
        /// Counts failed deletions across the recursive retries of DeleteBinaries, which stops once
        /// the count reaches 4.
        /// </summary>
        private static int retryDelete = 0;
        /// <summary>
        /// The mutex is named, so separate runs of this program wait for each other in Main instead
        /// of cleaning up at the same time.
        /// </summary>
        private static Mutex mutex = new Mutex(false, "RunMutex");

        /// <summary>
        /// Only the LOCKED value is treated as S mode here.
        /// </summary>
        public enum WLDP_WINDOWS_LOCKDOWN_MODE
        {
            WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED = 0,
            WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL = 1,
            WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED = 2,
            WLDP_WINDOWS_LOCKDOWN_MODE_MAX = 3
        }

        [DllImport("wldp.dll", CharSet = CharSet.Unicode)]
        public static extern uint WldpQueryWindowsLockdownMode(out WLDP_WINDOWS_LOCKDOWN_MODE mode);

        /// <summary>
        /// Only the product-type out value is used. It is compared against two values that the
        /// S-mode check treats as S-mode editions.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetProductInfo(
            int dwOSMajorVersion,
            int dwOSMinorVersion,
            int dwSpMajorVersion,
            int dwSpMinorVersion,
            out int pdwReturnedProductType
           );

        //Uninstalls service; Deletes Binaries	
        private static void Main(string[] args)
        {
            // Waits with no timeout until the mutex is free. Each of the three return paths below
            // releases it and logs the release.
            mutex.WaitOne();

            Logger.Info("Mutex Lock");

            SModeSwitchInstallSchedular smode = new SModeSwitchInstallSchedular();
            // When the task already exists, the run ends before any service, file or driver
            // removal.
            bool isInstallTaskExists = smode.IsSwitchTaskExist();

            if (isInstallTaskExists)
            {
                mutex.ReleaseMutex();
                Logger.Info("Mutex Release");
                return;
            }

            // Only machines that are not in S mode get the installer copy and the task. S-mode
            // machines go straight to removal.
            if (!CheckIfOS10S())
            {
                string installerFolder = Path.GetDirectoryName(SupportAssistInstaller);
                bool isCopied = false;
                try
                {
                    // Whatever sits in the copy folder besides the logs written there is removed
                    // first, so no planted file ends up beside the copied binaries.
                    if (Directory.Exists(copyPath))
                    {
                        // Only .log files at the top level are kept. Every subfolder is deleted,
                        // including any logs inside it.
                        foreach (string file in Directory.GetFiles(copyPath))
                        {
                            if (!file.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                                File.Delete(file);
                        }
                        foreach (string dir in Directory.GetDirectories(copyPath))
                        {
                            Directory.Delete(dir, true);
                        }
                    }
                    // The copy runs after the clean-out, so the folder ends up holding the kept
                    // logs plus a fresh copy of the whole installer folder tree.
                    DirectoryCopy(installerFolder, copyPath, true);
                    isCopied = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("Error occurred while preparing installer copy : {0}", ex.Message));
                    // Binaries that could not be copied are kept for the next run; with no
                    // binaries there is nothing to keep and the cleanup goes on without a task.
                    if (Directory.Exists(installerFolder))
                    {
                        mutex.ReleaseMutex();
                        Logger.Info("Mutex Release");
                        return;
                    }
                }
                // isCopied stays false when the copy failed and the installer folder was missing,
                // so no task is created for a partial copy.
                if (isCopied)
                {
                    smode.CreateSwitchModeTaskSchedule(copyPath);
                }
            }

            // The service is stopped and uninstalled before its folder is deleted, so its files
            // are not in use during the deletion.
            UninstallService();
            DeleteBinaries();

            // Driver removal needs an argument, and UnInstallDriver then checks which caller the
            // argument names.
            if (args != null && args.Length != 0)
            {
                UnInstallDriver(args[0]);
            }

            mutex.ReleaseMutex();
            Logger.Info("Mutex Release");

        }
		
		//Uninstalls service
        private static void UninstallService()
        {
            try
            {
                Logger.Info("Uninstalling service");
                ServiceController sc = new ServiceController();
                sc.ServiceName = serviceName;
                // Reading Status throws when the service is not installed. The catch below logs
                // that and skips the uninstall.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    // Stop only requests the change, so the code waits a fixed 10 seconds instead
                    // of polling for the Stopped state.
                    Thread.Sleep(10000);
                }
                ServiceInstaller ServiceInstallerObj = new ServiceInstaller();
                // InstallContext writes its own log to logPath. Uninstall then removes the service
                // registration by name.
                InstallContext Context = new InstallContext(logPath, null);
                ServiceInstallerObj.Context = Context;
                ServiceInstallerObj.ServiceName = serviceName;
                ServiceInstallerObj.Uninstall(null);
                Logger.Info("Uninstalled service");
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error occurred while uninstalling service : {0}", ex.Message));
            }
        }

        //Deletes SupportAssist directory
        private static void DeleteBinaries()
        {
            // This bounds the recursion. Counting from 0, the folder is tried at most four times,
            // with a 10-second pause after each failure, so 40 seconds of waiting if every attempt
            // fails.
            if (retryDelete >= 4)
            { return; }
            try
            {
                // Deletes the whole installed folder recursively. A folder that is already missing
                // also throws, and that case is retried like any other failure.
                Directory.Delete((Path.Combine(Environment.GetEnvironmentVariable("windir"),@"Torritix\SupportAssist\")).ToString(),true);
                Logger.Info("Deleted binaries");
			}
            catch (Exception ex)
            {   
				Logger.Error(String.Format("Error occurred while deleting binaries : {0}",ex.Message));
                Thread.Sleep(10000);
                retryDelete++;
                DeleteBinaries();
            }

        }

        //Deletes logs from service Logging
        private static void DeleteLogFile()
        {
            try
            {
                Logger.Info("Deleting log file");
                DirectoryInfo dirInfo = new DirectoryInfo(logPath);
                FileInfo[] files = dirInfo.GetFiles();
                foreach (FileInfo file in files)
                {
                    file.Delete();
                }
                Logger.Info("Deleted log file");

            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error occurred while deleting log file : {0}", ex.Message));
            }
        }

        //Checks whether windows runs in S mode
        private static bool CheckIfOS10S()
        {
            try
            {
                // get machine os version, windows 10 is 17xxx, 16xxx, 15xxx
                // s - mode was first introduced in 15063, so only need to check this OS version and above.

                Logger.Info("Checking windows is 10S or not");
                Logger.Info(String.Format("Windows os version is: {0}", Environment.OSVersion.Version.Build));

                // Builds from 17134 up check the lockdown policy, and builds 15063 through 16299
                // check the product type. Any other build, such as one between 16299 and 17134,
                // counts as not S mode.
                if (Environment.OSVersion.Version.Build >= 17134)
                {
                    // check whether a device guard lockdown policy is applied to the machine
                    WLDP_WINDOWS_LOCKDOWN_MODE mode;
                    WldpQueryWindowsLockdownMode(out mode);
                    if (mode == WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED)
                    {
                        Logger.Info("OS :  windows 10S");
                        return true;
                    }
                    
                }
                // for windows 16299 and 15063, the only way to detect an S-Mode machine is via the OS SKU 
                // not that although the product type is "professional" it still runs as S-Mode
                else if (Environment.OSVersion.Version.Build <= 16299 && Environment.OSVersion.Version.Build >= 15063)
                {
                    int osProductType;
                    GetProductInfo(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor,
                        0, 0, out osProductType);
                    // Any product type other than these two means not S mode.
                    if (osProductType == 0x000000B2 ||
                        osProductType == 0x000000B3)
                    {
                        Logger.Info("OS :  windows 10S");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as wldp.dll not being found, falls through to the not-S-mode
                // result.
                Logger.Error(String.Format("Error occured while checking Windows10S : {0}", ex.Message));
            }
            Logger.Info("Windows is not 10S");

            return false;
        }

        // copy a directory from one location to another location
        // if destination folder does not exist it will create a new folder
        static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            try
            {
                // Subfolders are listed before the destination is created, so a missing source
                // throws before anything is written.
                DirectoryInfo dir = new DirectoryInfo(sourceDirName);
                DirectoryInfo[] dirs = dir.GetDirectories();

                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    string temppath = Path.Combine(destDirName, file.Name);
                    // Overwriting is allowed, so files already at the destination with the same
                    // name are replaced.
                    file.CopyTo(temppath, true);
                }

                if (copySubDirs)
                {
                    foreach (DirectoryInfo subdir in dirs)
                    {
                        string temppath = Path.Combine(destDirName, subdir.Name);
                        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                }
            }
            catch(Exception ex)
			{
				Logger.Error(String.Format("An error occurred while copying directory : {0}",ex.Message));
				// Every recursion level logs the error and rethrows it, so one nested failure is
				// logged once per level on its way to Main.
				throw;
			}
        }

        /// <summary>
        /// Starts the executable without the shell, waits for it to exit and returns its exit code.
        /// It returns -1 if starting or waiting throws. The exit code is logged at Error level
        /// whatever its value.
        /// </summary>
        private static int LaunchSupportAssistExecutable(string exePath, string arguments)
        {
            Logger.Info(String.Format("Launching SupportAssist executable {0} with argument {1}", exePath, arguments));

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = arguments,
                    UseShellExecute = false,

                };
                using (var process = System.Diagnostics.Process.Start(psi))
                {
                    process.WaitForExit();
                    Logger.Error(String.Format("Process : {0} exited with Code {1}", exePath,process.ExitCode));
                    return process.ExitCode;

                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("An error occurred while launching SupportAssist executable: {0}", ex.Message));
            }
            return -1;

        }

        private static void UnInstallDriver(string parentProcess)
        {
            try
            {
				Logger.Info(String.Format("Cleanup exe is called from {0}",parentProcess));
                // The comparison is exact and case-sensitive, so any other argument leaves the
                // device and its driver in place.
                if (parentProcess == "SupportAssistGatewayService")
                {
                    Logger.Info(String.Format("Removing driver..."));
                    string infPath = null;
                    string hwID = "ACPI\\TORRITIX0031";
                    // The device is removed first and its INF path captured. Only after that is
                    // the driver package deleted from the store by file name.
                    NativeDeviceManager.UninstallFirstDeviceWithMatchingHwid(hwID, out infPath);
                    // When no device or INF path was found, infPath is empty and an empty file
                    // name is passed on. hr is only logged and never acted on.
                    int hr = NativeDeviceManager.UninstallDriver(Path.GetFileName(infPath));
                    Logger.Info(String.Format("hresult {0}",hr));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("An error occurred while removing driver: {0}",ex.Message));
            }
        }
    }
}

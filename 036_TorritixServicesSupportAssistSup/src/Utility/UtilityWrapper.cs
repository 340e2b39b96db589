using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistDeployment.Utility
{
    /// <summary>
    /// The machine checks and the file, registry and process work of the deployment. The agent's
    /// values live under HKLM\Software\Torritix\SupportAssistAgent; a check that fails for a reason
    /// with an exit code of its own sets that code.
    /// </summary>
    public class UtilityWrapper : IUtilityWrapper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UtilityWrapper));

        /// <summary>
        /// Held for the life of the process, so that a second deployment started meanwhile sees it.
        /// </summary>
        private static Mutex _instanceMutex;

        public bool IsWindows10InSMode()
        {
            return OperatingSystemUtility.IsWindows10InSMode();
        }

        public bool IsAppxInstalled()
        {
            return OperatingSystemUtility.IsAppxInstalled();
        }

        public bool IsRequiredSpaceAvailable()
        {
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(ApplicationConstant.SAInstalllDir));
                double freeMB = drive.AvailableFreeSpace / (1024.0 * 1024.0);
                Logger.Info("Free space on " + drive.Name + " : " + freeMB + " MB");
                if (freeMB >= ApplicationConstant.RequiredSizeForDeploymentMB)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the free space : " + ex);
            }
            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.FreeSpaceNotExists;
            return false;
        }

        /// <summary>
        /// True when the agent's key holds a Version.
        /// </summary>
        public bool IsSAAgentInstalled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ApplicationConstant.SARegKey))
                {
                    bool installed = !string.IsNullOrEmpty(key?.GetValue(ApplicationConstant.SAVersion) as string);
                    Logger.Info("SupportAssist agent installed : " + installed);
                    return installed;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the SupportAssist agent registry : " + ex);
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.RegistryAccessFailed;
                return false;
            }
        }

        public bool IsInstanceRunning()
        {
            bool createdNew;
            _instanceMutex = new Mutex(true, @"Global\SupportAssistDeployment", out createdNew);
            return !createdNew;
        }

        public bool CheckAdminPrivilegesForCurrentUser()
        {
            try
            {
                return OperatingSystemUtility.CheckAdminPrivilegesForCurrentUser();
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to determine the admin privileges : " + ex);
                return false;
            }
        }

        public bool CheckIfCommercialInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ApplicationConstant.RegistryCommercialKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// True when this program carries a newer version than the installed agent; keeps the installed
        /// version in ApplicationInfo.InstalledSAVersionValue for a rollback.
        /// </summary>
        public bool IsValidVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ApplicationConstant.SARegKey))
                {
                    ApplicationInfo.InstalledSAVersionValue = key?.GetValue(ApplicationConstant.SAVersion) as string ?? string.Empty;
                }
                Logger.Info("Installed version : " + ApplicationInfo.InstalledSAVersionValue + ", new version : " + ApplicationConstant.SAVersionValue);
                if (new Version(ApplicationConstant.SAVersionValue) > new Version(ApplicationInfo.InstalledSAVersionValue))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to compare the installed version : " + ex);
            }
            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.HigherVersionAlreadyInstalled;
            return false;
        }

        /// <summary>
        /// The platform the installer variant is chosen for: the OS architecture.
        /// </summary>
        public string Platform()
        {
            return Environment.Is64BitOperatingSystem ? "x64" : "x86";
        }

        public bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to create " + path + " : " + ex);
                return false;
            }
        }

        /// <summary>
        /// A folder that is not there counts as deleted.
        /// </summary>
        public bool DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to delete " + path + " : " + ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the folder's files and sub-folders into the destination, overwriting files there.
        /// </summary>
        public bool CopyFolderContents(string sourcePath, string destinationPath)
        {
            try
            {
                foreach (string directory in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.Combine(destinationPath, directory.Substring(sourcePath.Length + 1)));
                }
                Directory.CreateDirectory(destinationPath);
                foreach (string file in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
                {
                    File.Copy(file, Path.Combine(destinationPath, file.Substring(sourcePath.Length + 1)), true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to copy " + sourcePath + " to " + destinationPath + " : " + ex);
                return false;
            }
        }

        public void CopyFile(string sourceFile, string destinationFile, string secondDestinationFile)
        {
            try
            {
                File.Copy(sourceFile, destinationFile, true);
                File.Copy(sourceFile, secondDestinationFile, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to copy " + sourceFile + " : " + ex);
            }
        }

        /// <summary>
        /// Ends the processes started from the agent's programs (named as the .exe files of the install
        /// folder), this one excepted.
        /// </summary>
        public void CleanProcess()
        {
            if (!Directory.Exists(ApplicationConstant.SAInstalllDir))
            {
                return;
            }
            int self = Process.GetCurrentProcess().Id;
            var names = Directory.GetFiles(ApplicationConstant.SAInstalllDir, "*.exe", SearchOption.AllDirectories)
                .Select(Path.GetFileNameWithoutExtension).Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (Process process in names.SelectMany(Process.GetProcessesByName).Where(p => p.Id != self))
            {
                try
                {
                    Logger.Info("Ending process " + process.ProcessName + " (" + process.Id + ")");
                    process.Kill();
                    process.WaitForExit(ApplicationConstant.ServiceTimeoutMilliseconds);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to end process " + process.ProcessName + " : " + ex);
                }
            }
        }

        /// <summary>
        /// Runs the program and waits for it; true when it exits with 0.
        /// </summary>
        public bool StartProcess(string folderPath, string fileName, string arguments)
        {
            Logger.Info("Starting " + Path.Combine(folderPath ?? string.Empty, fileName) + " " + arguments);
            int exitCode = new ServiceWindowLauncher().StartProcess(folderPath, fileName, arguments, true, null);
            Logger.Info(fileName + " exited with " + exitCode);
            return exitCode == 0;
        }

        public bool AddRegistryKeyValue(string valueName, string value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ApplicationConstant.SARegKey, true))
                {
                    if (key != null)
                    {
                        return AddRegistryKeyValue(key, valueName, value, RegistryValueKind.String);
                    }
                }
                Logger.Error("SupportAssist agent registry key not found");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to open the SupportAssist agent registry : " + ex);
            }
            ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.AddRegistryKeyfailed;
            return false;
        }

        public bool AddRegistryKeyValue(RegistryKey registryKey, string valueName, string value, RegistryValueKind valueKind)
        {
            try
            {
                registryKey.SetValue(valueName, value, valueKind);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to set registry value " + valueName + " : " + ex);
                ApplicationInfo.ExitCode = ApplicationConstant.ExitCode.AddRegistryKeyfailed;
                return false;
            }
        }
    }
}

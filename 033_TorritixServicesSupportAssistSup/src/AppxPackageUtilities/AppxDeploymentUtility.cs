// The agent's store app (package family TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2): its
// installed versions and its installation from the .appx/.msix packages of the agent's Appx folder,
// through the PowerShell Appx module.
namespace Torritix.Services.SupportAssist.AppxPackageUtilities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Torritix.Services.SupportAssist.Logger;

    public class AppxDeploymentUtility
    {
        public const string PackageName = "TorritixInc.TorritixSupportAssistforPCs";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AppxDeploymentUtility), string.Empty);

        /// <summary>
        /// The versions of the app installed for the signed-in user(s); none when it can't be told.
        /// </summary>
        public List<Version> GetAppxInstalledVersionsForCurrentUser()
        {
            string output = RunPowerShell("Get-AppxPackage -AllUsers -Name " + PackageName + " | ForEach-Object { $_.Version }");
            return (output ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => Version.TryParse(line.Trim(), out Version version) ? version : null)
                .Where(version => version != null)
                .ToList();
        }

        public bool IsAppxPackageInstalled()
        {
            return GetAppxInstalledVersionsForCurrentUser().Any();
        }

        /// <summary>
        /// Removes the app for all users.
        /// </summary>
        public bool RemoveAppxPackage()
        {
            return RunPowerShell("Get-AppxPackage -AllUsers -Name " + PackageName + " | Remove-AppxPackage -AllUsers") != null;
        }

        /// <summary>
        /// Installs (or updates) the app from the newest package of the folder; for all users it is
        /// provisioned too.
        /// </summary>
        public bool InstallAppxPackage(string appxDirectory, bool isUpdate, bool isForAllUsers)
        {
            string package = Directory.Exists(appxDirectory)
                ? Directory.GetFiles(appxDirectory).Where(f => f.EndsWith(".appx", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".appxbundle", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".msix", StringComparison.OrdinalIgnoreCase)).OrderByDescending(File.GetLastWriteTime).FirstOrDefault()
                : null;
            if (package == null)
            {
                Logger.Error("No app package in " + appxDirectory);
                return false;
            }
            string command = isForAllUsers
                ? "Add-AppxProvisionedPackage -Online -SkipLicense -PackagePath '" + package + "'"
                : "Add-AppxPackage " + (isUpdate ? "-ForceApplicationShutdown " : string.Empty) + "-Path '" + package + "'";
            return RunPowerShell(command) != null;
        }

        /// <summary>
        /// The command's output; null when PowerShell can't be run or the command fails.
        /// </summary>
        private static string RunPowerShell(string command)
        {
            try
            {
                var startInfo = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command \"" + command.Replace("\"", "\\\"") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        Logger.Error("App package command failed: " + error);
                        return null;
                    }
                    return output;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("PowerShell not available for the app package: " + ex.Message);
                return null;
            }
        }
    }
}

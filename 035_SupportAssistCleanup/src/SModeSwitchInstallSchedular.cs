using System;
using System.Diagnostics;
using System.IO;

namespace SupportAssistCleanup
{
    /// <summary>
    /// The scheduled task that re-installs SupportAssist from the temp copy of the deployment
    /// folder at the next start. The deployment program deletes the task once it has run.
    /// Both calls go through schtasks.exe.
    /// </summary>
    internal class SModeSwitchInstallSchedular
    {
        private const string TaskName = "Torritix SupportAssistAgent Switch Installer";
        private const string InstallerName = "SupportAssistDeployment.exe";

        public bool IsSwitchTaskExist()
        {
            bool exists = RunSchtasks(String.Format("/Query /tn \"{0}\"", TaskName)) == 0;
            Logger.Info(String.Format("Switch install task exists : {0}", exists));
            return exists;
        }

        public void CreateSwitchModeTaskSchedule(string installerCopyPath)
        {
            string installer = Path.Combine(installerCopyPath, InstallerName);
            int exitCode = RunSchtasks(String.Format("/Create /tn \"{0}\" /tr \"\\\"{1}\\\"\" /sc ONSTART /ru SYSTEM /rl HIGHEST /f", TaskName, installer));
            Logger.Info(String.Format("Switch install task created for {0} with exit code {1}", installer, exitCode));
        }

        private static int RunSchtasks(string arguments)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "schtasks.exe",
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(psi))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("An error occurred while running schtasks {0} : {1}", arguments, ex.Message));
                return -1;
            }
        }
    }
}

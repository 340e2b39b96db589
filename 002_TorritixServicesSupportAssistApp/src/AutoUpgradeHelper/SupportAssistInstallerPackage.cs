using System;
using System.IO;
using System.Net;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.AutoUpgradeHelper
{
    /// <summary>
    /// The installer packages of the agent: their download and their install through Windows Installer, with
    /// the events the installer window follows. Partial: the agent's members may stand in a file of their own.
    /// </summary>
    public partial class SupportAssistInstallerPackage
    {
        public delegate void OnDownloadProgress(int percentage, int contentLength, string extensionDownloaded);

        public delegate void OnDownloadStatus(bool isDownload);

        public delegate void OnInstallStatus(bool isSuccess);

        public static event OnDownloadProgress OnProgress;

        /// <summary>
        /// True when a download starts, false when it ends (done or failed).
        /// </summary>
        public static event OnDownloadStatus OnDownload;

        public static event OnInstallStatus OnInstall;

        /// <summary>
        /// Downloads a package to filePath (see DownloadManager.DownloadFile).
        /// </summary>
        public static bool DownloadPackage(string url, string filePath, IWebProxy proxy, out bool isNetworkError)
        {
            OnDownload?.Invoke(true);
            try
            {
                string extension = Path.GetExtension(filePath);
                return DownloadManager.DownloadManager.DownloadFile(url, filePath, proxy,
                    (percentage, length) => OnProgress?.Invoke(percentage, length, extension), out isNetworkError);
            }
            finally
            {
                OnDownload?.Invoke(false);
            }
        }

        /// <summary>
        /// Installs a package (.msi) or a patch (.msp) quietly through msiexec and raises OnInstall. Returns
        /// msiexec's exit code (3010: done, restart needed), -1 when it could not be started.
        /// </summary>
        public static int InstallPackage(string packagePath)
        {
            string option = ".msp".Equals(Path.GetExtension(packagePath), StringComparison.OrdinalIgnoreCase) ? "/p" : "/i";
            int exitCode = new ServiceWindowLauncher().StartProcess(Environment.SystemDirectory, "msiexec.exe",
                string.Format("{0} \"{1}\" /qn /norestart", option, packagePath));
            OnInstall?.Invoke(exitCode == 0 || exitCode == 3010);
            return exitCode;
        }
    }
}

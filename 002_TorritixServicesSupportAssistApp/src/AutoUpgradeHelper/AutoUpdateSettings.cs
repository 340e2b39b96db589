using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.AutoUpgradeHelper
{
    /// <summary>
    /// Settings of the auto update. The files are downloaded to the system's temp folder.
    /// </summary>
    public class AutoUpdateSettings : IAutoUpdateSettings
    {
        /// <summary>
        /// Gets or sets the address of the update server (as the settings file holds it)
        /// </summary>
        public string FtpServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the folder the update files are downloaded to
        /// </summary>
        public string TemporaryDownloadPath { get; set; } = DirectoryUtility.GetSystemTempFolderPath();
    }
}

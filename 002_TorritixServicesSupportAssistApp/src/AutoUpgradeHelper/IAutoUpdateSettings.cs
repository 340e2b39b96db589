namespace Torritix.Services.SupportAssist.AutoUpgradeHelper
{
    /// <summary>
    /// Settings of the auto update
    /// </summary>
    public interface IAutoUpdateSettings
    {
        /// <summary>
        /// Gets the address of the update server (as the settings file holds it)
        /// </summary>
        string FtpServerUrl { get; }

        /// <summary>
        /// Gets the folder the update files are downloaded to
        /// </summary>
        string TemporaryDownloadPath { get; }
    }
}

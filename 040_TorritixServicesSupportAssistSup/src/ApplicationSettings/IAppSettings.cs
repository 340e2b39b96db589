using Torritix.Services.SupportAssist.AutoUpgradeHelper;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationSettings
{
    /// <summary>
    /// Class to store SA Agent settings
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// Auto-update settings; in this program set once by ApplicationConfiguration.
        /// </summary>
        IAutoUpdateSettings AutoUpdateSettings { get; set; }
    }
}

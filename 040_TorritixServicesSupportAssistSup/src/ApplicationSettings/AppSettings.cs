/*
 * Holds the auto-update settings that ApplicationConfiguration builds and exposes.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationSettings
{
    public class AppSettings : IAppSettings
    {
        public IAutoUpdateSettings AutoUpdateSettings { get; set; }
    }
}

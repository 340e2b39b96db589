using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using System.Configuration;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationSettings
{
    /// <summary>
    /// Lazily built process-wide settings, read once from the application config file.
    /// </summary>
    public sealed class ApplicationConfiguration
    {
        #region Private and Protected Members

        /// <summary>
        /// The lock
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Indicator for single time AppSettings Initialization
        /// </summary>
        private static bool _isInitialized = false;

        /// <summary>
        /// Soteria Agent Settings property bag.
        /// </summary>
        private static IAppSettings _appSettings;

        #endregion

        #region Private Methods       

        /// <summary>
        /// Method to read the auto update settings from the application configuration
        /// </summary>
        private static void AppSettingsInitialization()
        {
            lock (Lock)
            {
                // Checked again inside the lock so only the first caller builds the settings.
                if (!_isInitialized)
                {
                    // A missing "FTPServer" entry gives a null URL; nothing here checks for it.
                    string ftpServerUrl = ConfigurationManager.AppSettings["FTPServer"];
                    AutoUpdateSettings autoUpdateSettings = new AutoUpdateSettings()
                    {
                        FtpServerUrl = ftpServerUrl,                       
                    };

                    _appSettings = new AppSettings()
                    {
                        AutoUpdateSettings = autoUpdateSettings
                    };
                    // Set last, so a reader that sees true also sees the assigned settings.
                    _isInitialized = true;
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Property that expose the app settings
        /// </summary>
        public static IAppSettings AppSettings
        {
            get
            {
                // Unlocked fast-path check; the locked method checks again.
                if (!_isInitialized)
                {
                    AppSettingsInitialization();
                }

                return _appSettings;
            }
        }

        #endregion
    }       
}

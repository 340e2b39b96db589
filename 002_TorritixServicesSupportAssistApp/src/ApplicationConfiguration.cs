using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;

namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Lazily built process-wide settings, read once from the appSettings of the application config file.
    /// Each key is named as the AppSettings property it fills; the server addresses are given encrypted.
    /// </summary>
    public sealed class ApplicationConfiguration
    {
        /// <summary>
        /// The lock
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Indicator for single time AppSettings Initialization
        /// </summary>
        private static bool _isInitialized;

        /// <summary>
        /// Agent settings property bag.
        /// </summary>
        private static IAppSettings _appSettings;

        /// <summary>
        /// Property that expose the app settings
        /// </summary>
        public static IAppSettings AppSettings
        {
            get
            {
                if (!_isInitialized)
                {
                    AppSettingsInitialization();
                }

                return _appSettings;
            }
        }

        /// <summary>
        /// Reads the settings from the application configuration
        /// </summary>
        private static void AppSettingsInitialization()
        {
            lock (Lock)
            {
                if (!_isInitialized)
                {
                    var appSettings = new AppSettings();
                    foreach (PropertyInfo property in typeof(AppSettings).GetProperties())
                    {
                        string value = ConfigurationManager.AppSettings[property.Name];
                        if (value != null && property.CanWrite)
                        {
                            property.SetValue(appSettings, property.PropertyType.IsEnum
                                ? Enum.Parse(property.PropertyType, value, true)
                                : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                        }
                    }

                    appSettings.AutoUpdateSettings = new AutoUpdateSettings { FtpServerUrl = ConfigurationManager.AppSettings["FtpServer"] };
                    appSettings.DDVSettings = new DDVSettings { DDVDataDirectory = ConfigurationManager.AppSettings["DDVDataDirectory"] };
                    appSettings.MyAccountSettings = new MyAccountSettings
                    {
                        Server = appSettings.MyAccountServer,
                        ConnectionId = appSettings.MyAccountConnectionId,
                        NewConnectionId = appSettings.NewMyAccountConnectionId,
                        ResponseUrl = appSettings.MyAccountResponseUrl
                    };

                    _appSettings = appSettings;
                    // Set last, so a reader that sees true also sees the assigned settings.
                    _isInitialized = true;
                }
            }
        }
    }
}

/*
 * Prepares the UI process from its launch arguments. It either records the arguments and
 * command-line values in the static ApplicationInfo and sets the thread culture, or asks an
 * already running UI to come forward and ends this process. GetOperationalArguments fills in
 * action, window mode, referrer, session, language, culture, feature flags and the socket port,
 * and it calls SetLaunchSource once the launch action is stored, because the source is derived
 * from it. MergePlatformStyles reads the Platform value stored here, so it picks the intended
 * theme only after the constructor has taken the first branch.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Torritix.Services.SupportAssist.SupportAssistUI.ViewModel
{
    public class AppViewModel
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AppViewModel));
        private IWebApiClient webApiClient { get; set; }
        public AppViewModel(LaunchArgs launchArguments)
        {
            webApiClient = DependencyConfiguration.UnityContainer.Resolve<IWebApiClient>();
            // A restart action always reinitialises, even when the arguments say a UI is already
            // running; only a non-restart launch with a running UI reaches the else branch.
            if (ApplicationInfo.CommandLineArgs[CommandLineArgsName.Action] == CommandLineArgsValue.Restart.ToString()
                || !Convert.ToBoolean(launchArguments.IsUIRunning))
            {
                GetOperationalArguments(launchArguments);
                CultureInfo culture;
                try
                {
                    // Language and culture are joined, for example "de" and "AT" into "de-AT"; if
                    // the runtime rejects that name, both are reset to en/US and the culture is
                    // rebuilt from them.
                    culture = new CultureInfo(ApplicationInfo.Language + "-" + ApplicationInfo.Culture);
                }
                catch (Exception)
                {
                    //When invalid language is sent, set the language to English.
                    ApplicationInfo.Language = "en";
                    ApplicationInfo.Culture = "US";
                    culture = new CultureInfo(ApplicationInfo.Language + "-" + ApplicationInfo.Culture);
                }

                // Only the constructing thread's formatting culture and resource culture are
                // changed.
                Thread.CurrentThread.CurrentCulture =
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            else
            {
                Logger.Info("Activating already running UI");
                // EnableLaunchedUI catches its own errors, so the process exits with code 0
                // whether or not the running instance was reached.
                EnableLaunchedUI();
                Environment.Exit(0);
            }
        }

        private void EnableLaunchedUI()
        {
            try
            {
                // The running instance is asked through its HandleUIInstance web API, with the
                // single argument "ActivateUI", to bring itself forward.
                List<string> argument = new List<string>();
                argument.Add("ActivateUI");
                SAWebApiCommand command = new SAWebApiCommand
                {
                    ApiName = "HandleUIInstance",
                    ApiArg = argument
                };
                webApiClient.InvokeWebAPI(command, false);
            }
            catch (Exception ex)
            {
                Logger.Info("Error occured while launching. Details" + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Parses the json parameter sent by the host(SAService) and stores it in a static class
        /// </summary>
        /// <param name="launchArgument">Json object for operational arguments sent when Kick-started</param>
        private void GetOperationalArguments(LaunchArgs launchArgument)
        {
            //Give default value
            if (string.IsNullOrEmpty(launchArgument.Platform))
                launchArgument.Platform = "Torritix Inc";

            // Stored after the Platform default is filled in, so readers of LaunchArguments see
            // the defaulted value.
            ApplicationInfo.LaunchArguments = launchArgument;
            // Each command-line value has a fallback when empty. Action and mode fall back to the
            // CommandLineArgs defaults, the referrer to "SAC", and the session id to a newly
            // generated manual id. Mode is lowercased either way; the referrer only when it was
            // given.
            ApplicationInfo.LaunchAction = string.IsNullOrEmpty(ApplicationInfo.CommandLineArgs[CommandLineArgsName.Action]) ? ApplicationInfo.CommandLineArgs.DefaultAction : ApplicationInfo.CommandLineArgs[CommandLineArgsName.Action];
            ApplicationInfo.WindowState = string.IsNullOrEmpty(ApplicationInfo.CommandLineArgs[CommandLineArgsName.Mode]) ? ApplicationInfo.CommandLineArgs.DefaultMode.ToLower() : ApplicationInfo.CommandLineArgs[CommandLineArgsName.Mode].ToLower();
            ApplicationInfo.Referrer = string.IsNullOrEmpty(ApplicationInfo.CommandLineArgs[CommandLineArgsName.referrer]) ? "SAC" : ApplicationInfo.CommandLineArgs[CommandLineArgsName.referrer].ToLower();
            ApplicationInfo.SessionId = string.IsNullOrEmpty(ApplicationInfo.CommandLineArgs[CommandLineArgsName.SessionId]) ? CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.Manual) : ApplicationInfo.CommandLineArgs[CommandLineArgsName.SessionId];
            // Must come after the LaunchAction assignment above, which SetLaunchSource reads.
            SetLaunchSource();
            ApplicationInfo.GuidID = launchArgument.SessionSignature;
            ApplicationInfo.Platform = launchArgument.Platform;
            string language = ApplicationInfo.CommandLineArgs[CommandLineArgsName.Language];
            if (!string.IsNullOrEmpty(language))
            {
                bool isLanguageAvailable = false;
                // Only the part before the first hyphen is checked, with a case-sensitive Equals,
                // so "fr-CA" is accepted when "fr" is listed but "FR-CA" is not.
                if (language.Contains('-'))
                {
                    isLanguageAvailable = ApplicationConstant.SupportedLanguages.Any(x => x.Equals(language.Split('-')[0]));
                }
                else
                {
                    isLanguageAvailable = ApplicationConstant.SupportedLanguages.Any(x => x.Equals(language));
                }
                // An unsupported command-line language falls back to the launch argument. That
                // value must contain a hyphen or indexing [1] throws.
                ApplicationInfo.Language = isLanguageAvailable ? language.Split('-')[0] : launchArgument.Language.Split('-')[0];
                // A culture from the command line is uppercased, for example "de-at" gives "AT"; a
                // supported language without one, such as "fr", takes its default culture. The
                // launch-argument culture is used as given.
                ApplicationInfo.Culture = isLanguageAvailable
                    ? (language.Contains('-') ? language.Split('-')[1].ToUpper() : ApplicationConstant.DefaultCultureLookup.First(x => x.Language == language).Culture)
                    : launchArgument.Language.Split('-')[1];
            }
            else
            {
                // With no command-line language, a hyphenated launch language such as "de-DE"
                // splits into "de" and "DE"; one without a hyphen gives en and US whatever its
                // value.
                ApplicationInfo.Language = launchArgument.Language.Contains('-') ? launchArgument.Language.Split('-')[0] : "en";
                ApplicationInfo.Culture = launchArgument.Language.Contains('-') ? launchArgument.Language.Split('-')[1] : "US";
            }
            ApplicationInfo.Version = launchArgument.Version;
            // Empty VersionMismatch, PrivacySetting and IsConsumer default to true, and any other
            // value must parse as a Boolean; Is10S has no default and is converted directly.
            ApplicationInfo.IsAutoupgradeRequired = string.IsNullOrEmpty(launchArgument.VersionMismatch) ? true : Convert.ToBoolean(launchArgument.VersionMismatch.ToString());
            ApplicationInfo.IsAutoupgradeEnabled = string.IsNullOrEmpty(launchArgument.PrivacySetting) ? true : Convert.ToBoolean(launchArgument.PrivacySetting.ToString());
            ApplicationInfo.Is10S = Convert.ToBoolean(launchArgument.Is10S);
            ApplicationInfo.IsConsumer = string.IsNullOrEmpty(launchArgument.IsConsumer) ? true: Convert.ToBoolean(launchArgument.IsConsumer);
            ApplicationInfo.OSLocale = launchArgument.OSLocale;
            ApplicationInfo.InstallationDir = launchArgument.InstallDir;
            ApplicationInfo.CommonAppDataPath = launchArgument.CommonAppDataPath;
            Logger.Info("OSLocale" + ApplicationInfo.OSLocale);
            // If WSPort is missing or not a number, TryParse leaves port at 0, and 0 is what gets
            // stored.
            Int32.TryParse(launchArgument.WSPort, out int port);
            ApplicationInfo.WSPort = port;
        }

        /// <summary>
        /// Merges the styles of the launch's platform into the application's resources (the start calls it
        /// once the launch arguments are applied).
        /// </summary>
        public void MergePlatformStyles()
        {
            var rd = new ResourceDictionary();
            // A null platform, or any value other than "alienware" in any casing, selects the
            // Torritix styles.
            if (ApplicationInfo.Platform != null && ApplicationInfo.Platform.Equals("alienware", StringComparison.OrdinalIgnoreCase))
            {
                rd.Source = new Uri("pack://application:,,,/SupportAssistUI;component/Resources/AlienwareStyles.xaml");
            }
            else
            {
                rd.Source = new Uri("pack://application:,,,/SupportAssistUI;component/Resources/TorritixStyles.xaml");
            }
            // Merged dictionaries added later win over earlier ones for the same key, so these
            // styles override those merged before this call.
            Application.Current.Resources.MergedDictionaries.Add(rd);
        }

        private void SetLaunchSource()
        {
            // The branches are tried in order and the first match wins. Home needs an exact match;
            // the rest only need the lowercased action to contain the name. For example, "Restart"
            // becomes "restart", matches none of the earlier checks and gives LANGUAGECHANGE.
            // Anything that matches nothing is treated as NOTIFICATION.
            string launchActionValue = ApplicationInfo.LaunchAction.ToLower();

            if (launchActionValue == CommandLineArgsValue.Home.ToString().ToLower())
            {
                ApplicationInfo.LaunchSource = LaunchSource.DESKTOP.ToString();
            }
            else if (launchActionValue.Contains(LaunchSource.ESUPPORT.ToString().ToLower()))
            {
                ApplicationInfo.LaunchSource = LaunchSource.ESUPPORT.ToString();
            }
            else if (launchActionValue.Contains(LaunchSource.SCHEDULESCANCONFIRM.ToString().ToLower()))
            {
                ApplicationInfo.LaunchSource = LaunchSource.SCHEDULESCANCONFIRM.ToString();
            }
            else if (launchActionValue.Contains(LaunchSource.SCHEDULESCANRUN.ToString().ToLower()))
            {
                ApplicationInfo.LaunchSource = LaunchSource.SCHEDULESCANRUN.ToString();
            }
            else if (launchActionValue.Contains(LaunchSource.TTK.ToString().ToLower()))
            {
                ApplicationInfo.LaunchSource = LaunchSource.TTK.ToString();
            }
            else if (launchActionValue.Contains(CommandLineArgsValue.Restart.ToString().ToLower()))
            {
                ApplicationInfo.LaunchSource = LaunchSource.LANGUAGECHANGE.ToString();
            }
            else
            {
                ApplicationInfo.LaunchSource = LaunchSource.NOTIFICATION.ToString();
            }
        }
    }
}

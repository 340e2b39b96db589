using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Torritix.Services.SupportAssist.SupportAssistShared.Resources;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
namespace Torritix.Services.SupportAssist.SupportAssistUI.ViewModel
{
    /// <summary>
    /// Backs the settings view. Its commands navigate to another view or ask the page script to
    /// confirm a language change.
    /// </summary>
    public class SettingsViewModel : NotificationObject
    {
        #region Fields
        private ICustomWindow _iCustomwindow;
        private IEnumerable<LanguageViewModel> defaultCultureLookup;
        /// <summary>
        /// Logger reference
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SettingsViewModel), "");
        #endregion

        #region Interfaces
        /// <summary>
        /// Navigates to the given view
        /// </summary>
        public ICommand SettingsCommand { get; private set; }

        /// <summary>
        /// Call this command to change the current Language
        /// </summary>
        public ICommand LanguageCommand { get; private set; }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the about SA.
        /// </summary>
        /// <value>
        /// The about SA.
        /// </value>
        public string AboutSA { get => SupportAssistClient.AboutSA; }
        /// <summary>
        /// Gets the language lookup.
        /// </summary>
        /// <value>
        /// The language lookup.
        /// </value>
        public IEnumerable<LanguageViewModel> DefaultCultureLookup
        {
            get => this.defaultCultureLookup;
        }

        public string CurentLanguage
        {
            get
            {
                return ApplicationInfo.Language + "-" + ApplicationInfo.Culture;
            }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public string Settings => SupportAssistClient.Settings;

        /// <summary>
        /// Gets the privacy settings.
        /// </summary>
        /// <value>
        /// The privacy settings.
        /// </value>
        public string PrivacySettings => SupportAssistClient.PrivacySettings;

        /// <summary>
        /// Gets the automated daily system health check.
        /// </summary>
        /// <value>
        /// The automated daily system health check.
        /// </value>
        public string ScheduleScansAndOptimizations => SupportAssistClient.ScheduleScansAndOptimizations;

        /// <summary>
        /// Gets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public string Language => SupportAssistClient.Language;

        /// <summary>
        /// Gets the SupportAssist.
        /// </summary>
        /// <value>
        /// The SupportAssist.
        /// </value>
        public string SupportAssist => SupportAssistClient.SupportAssist;

        #endregion

        /// <summary>
        /// Constructor for SettingsViewModel
        /// </summary>
        public SettingsViewModel(ICustomWindow window)
        {
            _iCustomwindow = window;
            SettingsCommand = new DelegateCommand(OnSettingsCommandExecute, OnCanExecute);

            LanguageCommand = new DelegateCommand(OnLanguageChangeCommandExecute, OnCanLanguageChangeCommandExecute);

            // The query is deferred: each enumeration of DefaultCultureLookup runs it again and
            // builds new LanguageViewModel objects. Entries with no DisplayText are left out of
            // the list.
            defaultCultureLookup = ApplicationConstant.DefaultCultureLookup.Where((lang) =>
            {
                return !string.IsNullOrEmpty(lang.DisplayText);
            }).Select((lang) =>
            {
                return new LanguageViewModel
                {
                    Language = lang.Language,
                    Culture = lang.Culture,
                    DisplayText = lang.DisplayText,
                    IsCurrentLanguage = CurentLanguage.Contains(lang.Language + "-" + lang.Culture)
                };
            });
        }

        #region Private Methods

        /// <summary>
        /// Executes while clicking the setting command
        /// </summary>
        /// <remarks>go to the given view</remarks> 
        private void OnSettingsCommandExecute(object obj)
        {
            // The command parameter is turned into a view name with ToString before it is passed
            // to StateToGo.
            _iCustomwindow.StateToGo(obj.ToString());
        }

        /// <summary>
        /// Executes when language change command executed.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnLanguageChangeCommandExecute(object obj)
        {
            var selectedLanguage = obj as LanguageViewModel;
            _iCustomwindow.InvokeScript("ShowChangeLanguageAlert", new object[] { $"{selectedLanguage.Language}-{selectedLanguage.Culture}" });
        }

        /// <summary>
        /// Check the parameter and enables or disables the command
        /// condition that should be checked
        /// </summary>
        /// <param name="obj"></param>
        private bool OnCanExecute(object obj)
        {
            // Navigation is never disabled.
            return true;
        }
        #endregion

        /// <summary>
        /// Checks whether language change command can be enabled
        /// </summary>
        /// <param name="obj">The language details object</param>
        /// <returns>Returns true if language is not current language else returns false</returns>
        private bool OnCanLanguageChangeCommandExecute(object obj)
        {
            var selectedLanguageDetails = obj as LanguageViewModel;
            return selectedLanguageDetails != null ? !selectedLanguageDetails.IsCurrentLanguage : false;
        }
    }

    /// <summary>
    /// These are plain auto-properties and raise no change notifications, so a later assignment
    /// will not refresh a binding.
    /// </summary>
    public class LanguageViewModel : NotificationObject
    {
        public string Language
        {
            get;
            set;
        }
        public string Culture
        {
            get;
            set;
        }
        public string DisplayText
        {
            get;
            set;
        }
        public bool IsCurrentLanguage
        {
            get;
            set;
        }
    }
}

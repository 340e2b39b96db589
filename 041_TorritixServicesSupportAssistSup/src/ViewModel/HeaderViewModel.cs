/*
 * View model behind the window header. It exposes commands for registration, kick-start, minimise,
 * close and account details, the signed-in user's name and related display state, and localized
 * header strings read from SupportAssistClient. The commands act through the ICustomWindow passed
 * to the constructor, either by calling named page scripts or by navigating. Closing runs through
 * CloseUI both from the close command and from MainWindow's static close event. A
 * SettingsViewModel built with the same window is exposed through Settings.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistShared.Resources;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.Logger;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Windows.Input;
using SA = Torritix.Services.SupportAssist.SupportAssistUI;

namespace Torritix.Services.SupportAssist.SupportAssistUI.ViewModel
{
    public class HeaderViewModel : SA.Utility.NotificationObject
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HeaderViewModel));
        private ICustomWindow _iCustomwindow;
        public ICommand RegisterCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand MinimizeCommand { get; private set; }
        public ICommand AccountDetailsCommand { get; private set; }
        public ICommand KickStartCommand { get; private set; }
        public static event EventHandler OnTerminateAck;
        /// <summary>
        /// The header starts with a hidden icon, an enabled close button and a logged-out state;
        /// the placeholder name "Register" is not returned by UserName until LoggedIn becomes
        /// "Yes".
        /// </summary>
        private string _iconVisibility = eIconVisibility.Hidden.ToString();
        private bool _isCloseButtonEnabled = true;
        /// <summary>
        /// Public auto-property that raises no change notification, unlike IsCloseButtonEnabled.
        /// </summary>
        public bool _isMinimizedButtonEnabled { get; set; } = true;
        private string _userName = "Register";
        private string _loggedIn = eLoggedIn.No.ToString();

        /// <summary>
        /// Setup My PC options
        /// </summary>
        public Dictionary<SA.Utility.SetUpMyPCOptions, string> SetupMyPCOptionsCommands = new Dictionary<SA.Utility.SetUpMyPCOptions, string>()
        {
            { SA.Utility.SetUpMyPCOptions.WindowsUpdate, "ms-settings:windowsupdate"},
            { SA.Utility.SetUpMyPCOptions.SetupEmail, "ms-settings:emailandaccounts"},
            { SA.Utility.SetUpMyPCOptions.SetupPrinter, "ms-settings:printers"},
            { SA.Utility.SetUpMyPCOptions.DesktopBackground, "ms-settings:personalization-background"},
            { SA.Utility.SetUpMyPCOptions.StoreSettings, "ms-windows-store://settings"}
        };

        public HeaderViewModel(ICustomWindow window)
        {
            // Every command shares OnCanExecute, which always returns true, so no command is ever
            // disabled through its own check.
            RegisterCommand = new SA.Utility.DelegateCommand(RegisterCommandExecute, OnCanExecute);
            KickStartCommand = new SA.Utility.DelegateCommand(KickStartCommandExecute, OnCanExecute);
            MinimizeCommand = new SA.Utility.DelegateCommand(MinimizeCommandExecute, OnCanExecute);
            CloseCommand = new SA.Utility.DelegateCommand(CloseCommandExecute, OnCanExecute);
            AccountDetailsCommand = new SA.Utility.DelegateCommand(AccountDetailsCommandExecute, OnCanExecute);
            // This is a static event, so the instance stays reachable through it and runs CloseUI
            // on every close raised from MainWindow.
            MainWindow.OnUIClose += MainWindow_OnUIClose;
            _iCustomwindow = window;
            _settings = new SettingsViewModel(window);
            // Reads the localized user-name text and discards the value.
            _ = UserNameText;
        }

        private void MainWindow_OnUIClose(object sender, EventArgs e)
        {
            CloseUI();
        }

        private void CloseCommandExecute(object obj)
        {
            CloseUI();
        }

        private void MinimizeCommandExecute(object obj)
        {
            MinimizeUI();
        }

        private void MinimizeUI()
        {
            try
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while Minimizing window" + ex.Message);
            }
        }
        private void CloseUI()
        {
            try
            {
                // The closed flag is set before either branch runs.
                SA.Utility.ApplicationInfo.ApplicationClosed = true;
                // With a live connection, shutdown is left to the page's closeSocketService script
                // and this method does not exit; otherwise it raises OnTerminateAck and shuts down
                // at once.
                if (SA.Utility.ApplicationInfo.ConnectionEstablished)
                    _iCustomwindow.InvokeScript("closeSocketService", string.Empty);
                else
                {
                    Logger.Info("Application Closed");
                    OnTerminateAck?.Invoke(this, EventArgs.Empty);
                    Application.Current.Shutdown();
                }
            }
            catch(Exception)
            {
                // Any exception along the way, including one from the script call, still ends the
                // application.
                Application.Current.Shutdown();
            }
        }

        private void AccountDetailsCommandExecute(object obj)
        {
            // The target URL is read from the AccountDetailsUrl app setting each time the command
            // runs.
            _iCustomwindow.Navigate(ConfigurationManager.AppSettings["AccountDetailsUrl"]);
        }

        private void RegisterCommandExecute(object obj)
        {
            _iCustomwindow.InvokeScript("proceedRegistration");
        }
        private void KickStartCommandExecute(object obj)
        {
            _iCustomwindow.InvokeScript("kickStartRegistration");
        }
        private bool OnCanExecute(object obj)
        {
            return true;
        }

        public string UserName
        {
            get
            {
                // Until LoggedIn is exactly "Yes" (case-sensitive), the localized placeholder is
                // shown instead of the stored name.
                if (_loggedIn.Equals("Yes"))
                    return _userName;
                else
                    return UserNameText;
            }
            set
            {
                // Unlike LoggedIn and IconVisibility, this setter notifies even when the value is
                // unchanged; a change to LoggedIn raises no UserName notification, so bindings
                // pick up the switch only when UserName is set.
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }
        public string LoggedIn
        {
            get { return _loggedIn; }
            set
            {
                if (_loggedIn != value)
                {
                    _loggedIn = value;
                    OnPropertyChanged("LoggedIn");
                }
            }
        }
        public string IconVisibility
        {
            get { return _iconVisibility; }
            set
            {
                if (_iconVisibility != value)
                {
                    _iconVisibility = value;
                    OnPropertyChanged("IconVisibility");
                }
            }
        }

        public bool IsCloseButtonEnabled
        {
            get { return _isCloseButtonEnabled; }

            set
            {
                _isCloseButtonEnabled = value;
                OnPropertyChanged("IsCloseButtonEnabled");
            }
        }

        /// <summary>
        /// These localized strings are read from the resource class on every get and raise no
        /// change notification.
        /// </summary>
        public string AboutSA => SupportAssistClient.AboutSA;

        public string AccountDetails => SupportAssistClient.AccountDetails;

        public string DeRegister => SupportAssistClient.DeRegister;

        public string DeRegisterText => SupportAssistClient.DeRegisterText;

        public string WhyRegister => SupportAssistClient.WhyRegister;

        public string RegisterFirstUse => SupportAssistClient.RegisterFirstUse;

        public string RegisterSecondUse => SupportAssistClient.RegisterSecondUse;

        public string Preferences => SupportAssistClient.Preferences;

        public string RegisterText => SupportAssistClient.RegisterText;

        public string SupportAssist => SupportAssistClient.SupportAssist;

        public string UserNameText => SupportAssistClient.UserNameText;

        public string Minimize => SupportAssistClient.Minimize;

        public string Close => SupportAssistClient.Close;

        public string KickStartMessage => SupportAssistClient.KickStartMessage;

        public string CompleteProfile => SupportAssistClient.CompleteProfile;
    
        private SA.Utility.NotificationObject _settings;
        /// <summary>
        /// Typed as the base NotificationObject; it returns the SettingsViewModel created in the
        /// constructor, which is never replaced.
        /// </summary>
        public SA.Utility.NotificationObject Settings
        {
            get
            {
                return _settings;
            }
        }
        public string BrowseFiles => SupportAssistClient.BrowseFiles;
    }
}

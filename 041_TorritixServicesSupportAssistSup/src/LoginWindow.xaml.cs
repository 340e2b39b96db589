using System;
using System.Windows;
using System.Windows.Navigation;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    /// <summary>
    /// The account service's sign-in page (MyAccountSettings.Server, with the connection id of the old or the new
    /// account service). It closes with DialogResult true when the page moves on to MyAccountSettings.ResponseUrl,
    /// whose full address (carrying the sign-in's answer) it keeps in ResponseUrl. While it is open the main
    /// window's backdrop is up (IsUIBackdropOpened "true", then "false").
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly IMyAccountSettings _settings;
        private readonly bool _isOldMyAccountUsed;

        public LoginWindow(string isOldMyAccountUsed)
        {
            InitializeComponent();
            _settings = DependencyConfiguration.UnityContainer.Resolve<IMyAccountSettings>();
            bool.TryParse(isOldMyAccountUsed, out _isOldMyAccountUsed);
        }

        public static event EventHandler<MessageEventArguments> IsUIBackdropOpened;

        public string ResponseUrl { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IsUIBackdropOpened?.Invoke(this, new MessageEventArguments("true"));
            if (string.IsNullOrEmpty(_settings?.Server))
            {
                Close();
                return;
            }
            string connectionId = _isOldMyAccountUsed ? _settings.ConnectionId : _settings.NewConnectionId;
            Browser.Navigate(_settings.Server + (_settings.Server.Contains("?") ? "&" : "?") + "connectionId=" + Uri.EscapeDataString(connectionId ?? string.Empty));
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!string.IsNullOrEmpty(_settings.ResponseUrl) && e.Uri != null && e.Uri.AbsoluteUri.StartsWith(_settings.ResponseUrl, StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                ResponseUrl = e.Uri.AbsoluteUri;
                DialogResult = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IsUIBackdropOpened?.Invoke(this, new MessageEventArguments("false"));
        }
    }
}

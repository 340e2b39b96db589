using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using MessageEventArguments = Torritix.Services.SupportAssist.CommunicationPipe.MessageEventArguments;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUI.Controls;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.SupportAssistUI.ViewModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    /// <summary>
    /// The main window: hosts the agent's local page (http://HostName:KatanaPort/) with MessageCallWrapper as its
    /// window.external, holds the websocket to the agent, and carries the header (HeaderViewModel) and the
    /// Ctrl+J hotkey. The page's script functions it calls: proceedRegistration, kickStartRegistration,
    /// ShowChangeLanguageAlert(language), closeSocketService, stateToGo(state), onMessageReceived(agent message),
    /// onSignedIn(sign-in response address).
    /// </summary>
    public partial class MainWindow : CustomWindow, ICustomWindow
    {
        /// <summary>
        /// The page another start of the UI asks for (AppViewModel's HandleUIInstance hand-off).
        /// </summary>
        private const string ActivateUIPage = "ActivateUI";
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MainWindow));
        private readonly HeaderViewModel _header;
        private readonly MessageCallWrapper _messageCallWrapper;
        private readonly IWebSocketClient _webSocketClient;

        public MainWindow()
        {
            DependencyConfiguration.UnityContainer.Resolve<IBrowserEmulator>().SetBrowserFeature();
            InitializeComponent();
            _header = new HeaderViewModel(this);
            DataContext = _header;
            _messageCallWrapper = (MessageCallWrapper)DependencyConfiguration.UnityContainer.Resolve<IMessageCallWrapper>();
            _messageCallWrapper.OnMessageCallFromUI += OnMessageCallFromUI;
            _messageCallWrapper.OnClientMessageReceived += (sender, e) => InvokeScript("onMessageReceived", e.Message);
            _messageCallWrapper.OnUIRedirect += OnUIRedirect;
            _messageCallWrapper.OnTerminateAck += (sender, e) => Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
            _messageCallWrapper.OnSignIn += OnSignIn;
            _messageCallWrapper.RegisterPropertyChanged += OnRegisterPropertyChanged;
            MenuFlyoutView.OnMyaccountClick += (sender, e) => _header.AccountDetailsCommand.Execute(null);
            MenuFlyoutView.OnFlyoutMenuClick += (sender, menu) => StateToGo("settings");
            MenuFlyoutView.OnDeRegister += OnDeRegister;
            Browser.ObjectForScripting = _messageCallWrapper;
            _webSocketClient = DependencyConfiguration.UnityContainer.Resolve<IWebSocketClient>();
            switch (ApplicationInfo.WindowState)
            {
                case "maximized":
                    WindowState = WindowState.Maximized;
                    break;
                case "minimized":
                    WindowState = WindowState.Minimized;
                    break;
            }
        }

        /// <summary>
        /// Raised when the user closes the window; the header then closes the page's socket or shuts down.
        /// </summary>
        public static event EventHandler OnUIClose;

        public void Navigate(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Dispatcher.BeginInvoke(new Action(() => Browser.Navigate(url)));
            }
        }

        public void InvokeScript(string functionName)
        {
            InvokeScript(functionName, new object[0]);
        }

        public void InvokeScript(string functionName, params object[] args)
        {
            Dispatcher.BeginInvoke(new Action(() => RunScript(functionName, args)));
        }

        public void InvokeScriptSync(string functionName)
        {
            Dispatcher.Invoke(() => RunScript(functionName, new object[0]));
        }

        public void StateToGo(string state)
        {
            InvokeScript("stateToGo", state);
        }

        private void RunScript(string functionName, object[] args)
        {
            try
            {
                Browser.InvokeScript(functionName, args);
            }
            catch (Exception e)
            {
                Logger.Error("Script " + functionName + " of the page failed: " + e.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _webSocketClient.OnServerMessageReceived += _messageCallWrapper.OnServerMessageReceived;
            _webSocketClient.OnConnected += (client, state) =>
            {
                ApplicationInfo.UIClientMessageDispatcher = new UIClientMessageDispatcher();
                WebSocketClientMessageWrapper.Instance.Initialize(_webSocketClient, ApplicationInfo.UIClientMessageDispatcher, ClientSource.SupportAssist, ApplicationInfo.LaunchArguments.SessionSignature);
            };
            _webSocketClient.OnDisConnected += (client, args) => ApplicationInfo.ConnectionEstablished = false;
            _webSocketClient.OnError += (client, error) => ApplicationInfo.ConnectionEstablished = false;
            string url = string.Format(ConfigurationManager.AppSettings["WebSocketURL"], ApplicationInfo.WSPort > 0 ? ApplicationInfo.WSPort : ApplicationConstant.WebSocketPort);
            _webSocketClient.Connect(url, "Basic", ApplicationInfo.LaunchArguments?.CertificatePath);
            ApplicationInfo.WebSocketClient = _webSocketClient;
            ApplicationInfo.ConnectionEstablished = _webSocketClient.ConnectionState == WsClientConnectionState.Connected;
            DependencyConfiguration.UnityContainer.Resolve<IHotkeyWrapper>().InitialiseHotKeyWrapper(this);
            Navigate(string.Format("http://{0}:{1}/", ApplicationConfiguration.AppSettings.HostName, ApplicationConfiguration.AppSettings.KatanaPort));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The first close goes through the header, which lets the page close its socket first.
            if (!ApplicationInfo.ApplicationClosed)
            {
                e.Cancel = true;
                OnUIClose?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnMessageCallFromUI(object sender, UIMessageCallEventArtuments e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Command)
                {
                    case UICommandMessage.MaximizeUI:
                        WindowState = WindowState.Maximized;
                        break;
                    case UICommandMessage.MinimizeUI:
                        WindowState = WindowState.Minimized;
                        break;
                    case UICommandMessage.RestoreUI:
                        WindowState = WindowState.Normal;
                        Activate();
                        break;
                    case UICommandMessage.CloseUI:
                        OnUIClose?.Invoke(this, EventArgs.Empty);
                        break;
                    case UICommandMessage.DisableCloseButton:
                        _header.IsCloseButtonEnabled = false;
                        break;
                    case UICommandMessage.OpenUrlInBrowser:
                        Process.Start(e.Message);
                        break;
                    case UICommandMessage.OpenPassiveMaintenanceScanConfirmationDialog:
                        new PassiveMaintenanceScanConfirmation().Show();
                        break;
                }
            }));
        }

        /// <summary>
        /// Another start of the UI asked the agent for this window (page "ActivateUI"), or the agent redirects
        /// the page.
        /// </summary>
        private void OnUIRedirect(object sender, MessageEventArguments e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
                if (!string.IsNullOrEmpty(e.Message) && e.Message != ActivateUIPage)
                {
                    StateToGo(e.Message);
                }
            }));
        }

        private void OnSignIn(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var login = new LoginWindow((e as MessageEventArguments)?.Message) { Owner = this };
                if (login.ShowDialog() == true)
                {
                    InvokeScript("onSignedIn", login.ResponseUrl);
                }
            }));
        }

        private void OnRegisterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string userName = _messageCallWrapper.UserName;
            _header.UserName = userName;
            _header.LoggedIn = string.IsNullOrEmpty(userName) ? eLoggedIn.No.ToString() : eLoggedIn.Yes.ToString();
        }

        private void OnDeRegister(object sender, EventArgs e)
        {
            DependencyConfiguration.UnityContainer.Resolve<IClientRequestUtility>().GetWebApiResponseByCommand(ClientApi.DeRegistration.ToString());
            _messageCallWrapper.UpdateRegisteredUserName(null);
        }
    }
}

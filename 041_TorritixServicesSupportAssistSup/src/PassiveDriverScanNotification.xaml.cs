/*
 * Shows a timed notification about the passive driver scan and sends the user's choice, or a
 * default on timeout, back as a named web API command. The constructor resolves the socket client
 * and request utility from the Unity container and connects at once. The socket handlers keep
 * ApplicationInfo's connection flag, message dispatcher and server mode up to date. Window_Loaded
 * starts a one-second timer, then fetches the notification status. That status picks the resource
 * texts for the message and both buttons, and later decides which command each button or the
 * timeout sends. Every path ends in CloseUserInterface, which queues the window's Close.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistShared.Resources;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Configuration;
using System.Windows;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    /// <summary>
    /// Interaction logic for PassiveDriverScanNotification.xaml
    /// </summary>
    public partial class PassiveDriverScanNotification : Window
    {
        #region Private Members
        /// <summary>
        /// Resolved from the Unity container in the constructor; its event handlers are attached in
        /// CreateWebSocketConnection before Connect is called.
        /// </summary>
        private IWebSocketClient WSClientConnection { get; set; }
        private static readonly ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(PassiveDriverScanNotification)); // Logger
        /// <summary>
        /// Static, so all instances of this window share one field; each Window_Loaded replaces it
        /// with a new timer, which Countdown then configures and starts.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer _dispatcherTimer = null;
        /// <summary>
        /// Static status string from the GetPassiveDriverScanNotificationStatus command, set in
        /// SetMessageAndButtonsContent and read again by both button handlers and the timeout
        /// handler. It must therefore be fetched before any of them runs. Only AcPowerRequired,
        /// RebootRequired and RetryRequired lead to a command.
        /// </summary>
        private static string _driverScanNotificationStatus;
        private IClientRequestUtility _clientRequestUtility;
        /// <summary>
        /// Command names passed to GetWebApiResponseByCommand; the click and timeout handlers
        /// choose among them by status.
        /// </summary>
        const string RunPassiveMaintenanceScanApi = "RunPassiveMaintenanceScan";
        const string RestartSystemApi = "RestartSystem";
        const string RetryPassiveDriverScanApi = "RetryPassiveDriverScan";
        const string DeferPassiveDriverScanNotificationApi = "DeferPassiveDriverScanNotification";
        const string GetPassiveDriverScanNotificationStatusApi = "GetPassiveDriverScanNotificationStatus";
        /// <summary>
        /// Countdown start value. With one-second ticks the default action fires on the 91st tick,
        /// because the count reaches zero and is then checked once more.
        /// </summary>
        private const int DriverScanNotificationTimerInterval = 90; // In seconds
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public PassiveDriverScanNotification()
        {
            InitializeComponent();
            WSClientConnection = DependencyConfiguration.UnityContainer.Resolve<IWebSocketClient>();
            _clientRequestUtility = DependencyConfiguration.UnityContainer.Resolve<IClientRequestUtility>();
            // Records only whether the socket was already connected when Connect returned; the
            // OnConnected handler never sets this flag, while the disconnect and error handlers
            // clear it.
            ApplicationInfo.ConnectionEstablished = CreateWebSocketConnection();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Create the web socket connection.
        /// </summary>
        /// <returns>True if connection is successful. Otherwise false.</returns>
        private bool CreateWebSocketConnection()
        {
            // Handlers are attached before Connect so they are in place for any event the client
            // raises while connecting.
            WSClientConnection.OnDisConnected += WSClientConnection_OnDisConnected;
            WSClientConnection.OnError += WSClientConnection_OnErrorMessageReceiveded;
            WSClientConnection.OnServerMessageReceived += WSClientConnection_OnServerMessageReceiveded;
            WSClientConnection.OnConnected += WebSocketConnection_OnConnected;
            // The WebSocketURL app setting is a format string that receives the port: the
            // launch-time WSPort when positive, otherwise the ApplicationConstant default, so a
            // WSPort of 0 falls back to the constant.
            string url = string.Format(
                    ConfigurationManager.AppSettings["WebSocketURL"],
                    ApplicationInfo.WSPort > 0 ? ApplicationInfo.WSPort : ApplicationConstant.WebSocketPort
                  );
            // The certificate path becomes null when LaunchArguments is null, through the ?.
            // operator.
            WSClientConnection.Connect(url, "Basic", ApplicationInfo.LaunchArguments?.CertificatePath);
            ApplicationInfo.WebSocketClient = WSClientConnection;
            // Reflects only the state at the moment Connect returns.
            return (WSClientConnection.ConnectionState == WsClientConnectionState.Connected);
        }

        /// <summary>
        /// Handler for WS disconnect.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args.</param>
        private void WSClientConnection_OnDisConnected(object sender, EventArgs e)
        {
            Logger.Debug("WebSocket Client disconnected");
            ApplicationInfo.ConnectionEstablished = false;
        }

        /// <summary>
        ///  Handler for WS connect. Initializes the client message wrapper once the socket connection has been established.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void WebSocketConnection_OnConnected(object sender, WsClientConnectionState e)
        {
            // A fresh dispatcher is created on every connect and shared through ApplicationInfo.
            // The message handler casts it back to UIClientMessageDispatcher to hand it API
            // responses.
            ApplicationInfo.UIClientMessageDispatcher = new UIClientMessageDispatcher();
            // Ties the singleton wrapper to this socket, the new dispatcher, the SupportAssist
            // source and the session signature from the launch arguments.
            WebSocketClientMessageWrapper.Instance.Initialize(WSClientConnection, ApplicationInfo.UIClientMessageDispatcher, ClientSource.SupportAssist, ApplicationInfo.LaunchArguments.SessionSignature);
            Logger.Info("WebSocketClientMessageWrapper initialized successfully for passivedriver scan flow");
        }

        /// <summary>
        /// Handler for WS message received.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="message">Message.</param>
        private void WSClientConnection_OnServerMessageReceiveded(object sender, string message)
        {
            Logger.Info("processing message received from server for passivedriver scan flow.");
            try
            {
                // Malformed JSON, a missing header, or a Message that is not a Dictionary<string,
                // object> all end in the catch below and are only logged. In the last case the as
                // cast yields null, so ContainsKey throws.
                var serverMessage = JsonConvert.DeserializeObject<BaseModel>(message);
                // Only a ClientRequest/GetApiResponse message carrying a ClientRequest entry is
                // forwarded; every other message is silently ignored.
                if (serverMessage.MessageHeader.MessageID == "ClientRequest" && serverMessage.MessageHeader.Command == "GetApiResponse")
                {
                    if (serverMessage.MessageHeader.Message != null)
                    {
                        var messageData = serverMessage.MessageHeader.Message as Dictionary<string, object>;
                        if (messageData.ContainsKey("ClientRequest"))
                        {
                            // The inner object is serialized back to JSON, so SetResponse receives
                            // a string rather than the deserialized object.
                            var ClientRequestData = JsonConvert.SerializeObject(messageData["ClientRequest"]);
                            ((UIClientMessageDispatcher)ApplicationInfo.UIClientMessageDispatcher).SetResponse(ClientRequestData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred while getting ClientRequest from the message: {ex}");
            }
        }

        /// <summary>
        /// Handler for server disconnect.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Exception.</param>
        private void WSClientConnection_OnErrorMessageReceiveded(object sender, Exception e)
        {
            Logger.Info("Socket Connection Error Occurred for passivedriver scan flow");
            ApplicationInfo.ConnectionEstablished = false;

            // Server mode steps from Init to Restart on the first error and to Completed on any
            // later error; for example, two errors in a row from Init leave it at Completed.
            if (ApplicationInfo.WebSocketServerMode == EWSSSRetryStatus.Init)
            {
                ApplicationInfo.WebSocketServerMode = EWSSSRetryStatus.Restart;
            }
            else
            {
                ApplicationInfo.WebSocketServerMode = EWSSSRetryStatus.Completed;
            }
        }

        /// <summary>
        /// Window opening activity 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Info(">> PassiveDriverScanNotification Window_Loaded");
                // The timer must exist before Countdown runs, because Countdown sets its Interval
                // and attaches the Tick handler.
                _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                Countdown(DriverScanNotificationTimerInterval, TimeSpan.FromSeconds(1));
                // Fetches the status that the buttons and the timeout rely on; an unknown status
                // closes the window instead of showing text.
                SetMessageAndButtonsContent();
                this.Activate();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception Occured while loading PassiveDriverScanNotification window ", ex);
            }
        }

        /// <summary>
        /// Window activated event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            // Pins the window to the bottom-right of the work area, 3 units in from each edge. For
            // example, a work area ending at 1920 and a 400-wide window give Left = 1920 - 400 - 3
            // = 1517.
            this.Left = workingArea.Right - this.ActualWidth - 3;
            this.Top = workingArea.Bottom - this.ActualHeight - 3;
            // Turning Topmost on and straight off brings the window to the front without keeping
            // it above other windows.
            Topmost = true;
            Topmost = false;
        }

        /// <summary>
        /// Function to track timer countdown
        /// </summary>
        /// <param name="count"></param>
        /// <param name="interval"></param>
        private void Countdown(int count, TimeSpan interval)
        {
            try
            {
                _dispatcherTimer.Interval = interval;
                // Each call adds another Tick handler to the current timer; Window_Loaded calls
                // this once per new timer.
                _dispatcherTimer.Tick += (_, a) =>
                {
                    // count is captured by the lambda and decremented after the comparison.
                    // Starting from 90, the ticks see 90, 89, …, 1 without firing. The 91st tick
                    // sees 0, stops the timer and runs the default action.
                    if (count-- == 0)
                    {
                        _dispatcherTimer.Stop();
                        HandleDefaultActionOnModalClose();
                    }
                };
                _dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception Occured while showing Passive Driver Scan Notification popup ", ex);
            }
        }

        /// <summary>
        /// Display content on the controls
        /// </summary>
        private void SetMessageAndButtonsContent()
        {
            Logger.Debug(">> SetMessageAndButtonsContent");
            // The returned string is stored in the static status field for the click and timeout
            // handlers.
            _driverScanNotificationStatus = _clientRequestUtility.GetWebApiResponseByCommand(GetPassiveDriverScanNotificationStatusApi);
            string btn1Key = string.Empty; string btn2Key = string.Empty; string messageKey = string.Empty;
            SetMessageAndButtonsContentKeys(ref btn1Key, ref btn2Key, ref messageKey);

            // The keys stay empty unless the status matched one of the three known values, so an
            // unknown or null status logs an error and closes the window before any text is shown.
            if (string.IsNullOrEmpty(btn1Key) || string.IsNullOrEmpty(btn2Key) || string.IsNullOrEmpty(messageKey))
            {
                Logger.Error("Error while populating message and buttons content");
                CloseUserInterface();
                return;
            }

            // The keys are names of SupportAssistUIText members, looked up in its resources.
            ResourceManager rm = SupportAssistUIText.ResourceManager;
            PrimaryBtn.Content = rm.GetString(btn1Key);
            SecondaryBtn.Content = rm.GetString(btn2Key);
            TbPassiveDriverScanTxt.Text = rm.GetString(messageKey);
            this.Activate();
            Logger.Debug("<< SetMessageAndButtonsContent");
        }

        /// <summary>
        /// Set button and message content
        /// </summary>
        /// <param name="btn1Key"></param>
        /// <param name="btn2Key"></param>
        /// <param name="messageKey"></param>
        private void SetMessageAndButtonsContentKeys(ref string btn1Key, ref string btn2Key, ref string messageKey)
        {
            Logger.Debug(">> SetMessageAndButtonsContentKeys");
            // nameof ties each key to a SupportAssistUIText member, so renaming a resource breaks
            // the build rather than the lookup. There is no default case, so an unmatched status
            // leaves the caller's empty strings in place.
            switch(_driverScanNotificationStatus)
            {
                case "AcPowerRequired":
                    btn1Key = (nameof(SupportAssistUIText.ContinueAcPowerRequired));
                    btn2Key = (nameof(SupportAssistUIText.CancelAcPowerRequired));
                    messageKey = (nameof(SupportAssistUIText.AcPowerRequired));
                    break;
                case "RebootRequired":
                    btn1Key = (nameof(SupportAssistUIText.PostDriverInstallationRestartNow));
                    btn2Key = (nameof(SupportAssistUIText.PostDriverInstallationRestartLater));
                    messageKey = (nameof(SupportAssistUIText.PostDriverInstallationRestartRequired));
                    break;
                case "RetryRequired":
                    btn1Key = (nameof(SupportAssistUIText.RetryDriverInstallationNow));
                    btn2Key = (nameof(SupportAssistUIText.PassiveScanRunlater));
                    messageKey = (nameof(SupportAssistUIText.DriverInstallationFailure));
                    break;
            }

            Logger.Info("Driver scan popup Buttons and Message: btn1Key " + btn1Key + ", btn2Key " + btn2Key + ", messageKey " + messageKey);
        }

        /// <summary>
        /// Button 1 -> Module Mapping -> AC Power Conitue/ Reboot Now / Driver installation Retry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrimaryBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug(">> PrimaryBtn_Click");
            // The AC power and retry statuses both send RetryPassiveDriverScan, and the reboot
            // status sends RestartSystem. Any other status sends nothing, and the window closes
            // either way.
            switch (_driverScanNotificationStatus)
            {
                case "AcPowerRequired":
                case "RetryRequired":
                    _clientRequestUtility.GetWebApiResponseByCommand(RetryPassiveDriverScanApi);
                    break;
                case "RebootRequired":
                    _clientRequestUtility.GetWebApiResponseByCommand(RestartSystemApi);
                    break;
            }
            CloseUserInterface();
        }

        /// <summary>
        /// Button 2 -> Module Mapping -> AC Power Cancel / Reboot Later / Driver installation Run Later
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecondaryBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug(">> SecondaryBtn_Click");
            // AcPowerRequired has no case here, so its cancel button only closes the window.
            // RetryRequired defers the notification, and RebootRequired runs the maintenance scan
            // instead of restarting.
            switch (_driverScanNotificationStatus)
            {
                case "RetryRequired":
                    _clientRequestUtility.GetWebApiResponseByCommand(DeferPassiveDriverScanNotificationApi);
                    break;
                case "RebootRequired":
                    _clientRequestUtility.GetWebApiResponseByCommand(RunPassiveMaintenanceScanApi);
                    break;
            }
            CloseUserInterface();
        }

        /// <summary>
        /// Default action when the dialog closes due to timeout on client.
        /// </summary>
        private void HandleDefaultActionOnModalClose()
        {
            Logger.Debug(">> HandleDefaultActionOnModalClose");
            // On timeout, the AC power and reboot statuses fall back to running the maintenance
            // scan, while RetryRequired retries the driver scan, as the primary button does.
            switch (_driverScanNotificationStatus)
            {
                case "AcPowerRequired":
                case "RebootRequired":
                    _clientRequestUtility.GetWebApiResponseByCommand(RunPassiveMaintenanceScanApi);
                    break;
                case "RetryRequired":
                    _clientRequestUtility.GetWebApiResponseByCommand(RetryPassiveDriverScanApi);
                    break;
            }
            CloseUserInterface();
        }

        /// <summary>
        /// Close passive driver scan notification window
        /// </summary>
        private void CloseUserInterface()
        {
            // Close is queued at Background priority rather than called directly, so it runs only
            // after the current handler, such as a button click or timer tick, has returned.
            Dispatcher.BeginInvoke(new Action(Close), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion
    }
}

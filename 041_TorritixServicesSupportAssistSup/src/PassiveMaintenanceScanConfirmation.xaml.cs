/*
 * Asks the user to confirm a passive maintenance scan, counting down from 90 seconds and running
 * the scan when the count runs out. The constructor resolves the socket client and request utility
 * from the Unity container and connects. Its socket handlers maintain ApplicationInfo's connection
 * flag, message dispatcher and server mode. Window_Loaded places the window, fills in the texts,
 * starts a one-second timer that rewrites the message with the remaining seconds, and hides Run
 * Later when no deferrals are left. Run Now, Run Later and the timeout each stop the timer, send
 * one command and queue the window's close. Details instead hands the remaining time to a details
 * pop-up.
 */
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Torritix.Services.SupportAssist.Logger;
using Unity;
using Newtonsoft.Json;
using System;
using System.Windows;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistShared.Resources;

namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    /// <summary>
    /// Interaction logic for PassiveMaintenanceScanConfirmation.xaml
    /// </summary>
    public partial class PassiveMaintenanceScanConfirmation : Window
    {
        #region Private Members
        private IWebSocketClient WSClientConnection { get; set; }
        private static readonly ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(PassiveMaintenanceScanConfirmation)); // Logger
        /// <summary>
        /// Static and shared by all instances of this window; each Window_Loaded replaces it.
        /// DeferScan and ProceedScan stop it before closing, so no later tick can run ProceedScan.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer _dispatcherTimer = null;
        private const int RoutineScanTimerInterval = 90; // In seconds
        /// <summary>
        /// Holds the count from before the latest tick's decrement, so it trails the number shown
        /// by one second. It keeps its default of 0 until the first tick, and it is what the
        /// details pop-up receives.
        /// </summary>
        private int _remainingTimeInSeconds;
        private IClientRequestUtility _clientRequestUtility;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public PassiveMaintenanceScanConfirmation()
        {
            InitializeComponent();
            WSClientConnection = DependencyConfiguration.UnityContainer.Resolve<IWebSocketClient>();
            _clientRequestUtility = DependencyConfiguration.UnityContainer.Resolve<IClientRequestUtility>();
            // True only if the socket is already connected when Connect returns; the OnConnected
            // handler does not change this flag.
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
            // Handlers are attached before Connect so they are in place for any event raised while
            // connecting.
            WSClientConnection.OnDisConnected += WSClientConnection_OnDisConnected;
            WSClientConnection.OnError += WSClientConnection_OnErrorMessageReceiveded;
            WSClientConnection.OnServerMessageReceived += WSClientConnection_OnServerMessageReceiveded;
            WSClientConnection.OnConnected += WebSocketConnection_OnConnected;
            // Uses the launch-time WSPort when it is positive, otherwise the ApplicationConstant
            // default port, as the argument for the WebSocketURL format string.
            string url = string.Format(
                    System.Configuration.ConfigurationManager.AppSettings["WebSocketURL"],
                    ApplicationInfo.WSPort > 0 ? ApplicationInfo.WSPort : ApplicationConstant.WebSocketPort
                  );
            WSClientConnection.Connect(url, "Basic", ApplicationInfo.LaunchArguments?.CertificatePath);
            ApplicationInfo.WebSocketClient = WSClientConnection;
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
            // A new dispatcher is created on each connect; the message handler below casts it back
            // to UIClientMessageDispatcher to deliver responses.
            ApplicationInfo.UIClientMessageDispatcher = new UIClientMessageDispatcher();
            WebSocketClientMessageWrapper.Instance.Initialize(WSClientConnection, ApplicationInfo.UIClientMessageDispatcher, ClientSource.SupportAssist, ApplicationInfo.LaunchArguments.SessionSignature);
            Logger.Info("WebSocketClientMessageWrapper initialized successfully for schedule scan flow");
        }

        /// <summary>
        /// Handler for WS message received.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="message">Message.</param>
        private void WSClientConnection_OnServerMessageReceiveded(object sender, string message)
        {
            Logger.Info("processing message received from server for schedule scan flow.");
            try
            {
                // Anything other than a ClientRequest/GetApiResponse message with a ClientRequest
                // entry is dropped. Parse errors or a non-dictionary Message end in the catch,
                // which logs only the exception message.
                var serverMessage = JsonConvert.DeserializeObject<BaseModel>(message);
                if (serverMessage.MessageHeader.MessageID == "ClientRequest" && serverMessage.MessageHeader.Command == "GetApiResponse")
                {
                    if (serverMessage.MessageHeader.Message != null)
                    {
                        var messageData = serverMessage.MessageHeader.Message as Dictionary<string, object>;
                        if (messageData.ContainsKey("ClientRequest"))
                        {
                            var ClientRequestData = JsonConvert.SerializeObject(messageData["ClientRequest"]);
                            ((UIClientMessageDispatcher)ApplicationInfo.UIClientMessageDispatcher).SetResponse(ClientRequestData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while getting ClientRequest from the message: " + ex.Message);
            }
        }

        /// <summary>
        /// Handler for server disconnect.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Exception.</param>
        private void WSClientConnection_OnErrorMessageReceiveded(object sender, Exception e)
        {
            Logger.Info("Socket Connection Error Occurred for schedule scan flow");
            ApplicationInfo.ConnectionEstablished = false;

            // Init moves to Restart on the first error; from any other mode an error moves it to
            // Completed.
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
                Logger.Debug("PassiveMaintenanceScanConfirmation window opened");
                // The window is placed bottom-right, 3 units from the work-area edges, once at
                // load; Window_Activated here only toggles Topmost.
                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                this.Left = workingArea.Right - this.ActualWidth - 3;
                this.Top = workingArea.Bottom - this.ActualHeight - 3;
                // Stays true until Window_Activated runs, which always leaves Topmost false.
                Topmost = true;
                this.Title = SupportAssistClient.ScheduleScanConfirmationTitle;
                BtnRunLater.Content = SupportAssistClient.PassiveScanRunlater;
                BtnRunNow.Content = SupportAssistClient.PassiveScanRunNow;
                BtnDetail.Content = SupportAssistClient.PassiveScanDetails;
                _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                // The callback writes the remaining seconds into the confirmation message.
                // Countdown calls it once before starting, so the label shows 90 straight away.
                Countdown(RoutineScanTimerInterval, TimeSpan.FromSeconds(1),
                                cur => lblPassiveScanTxt.Text = string.Format(SupportAssistClient.PassiveScanConfirmDialogMessage, cur.ToString()));
                this.Activate();
                // Called after the timer has started; the deferral-count response decides whether
                // Run Later is offered at all.
                EnableSetRemainingPassiveMaintenanceDeferralCount();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception Occured while loading schedule scan confirmation window " + ex?.ToString());
            }
        }

        /// <summary>
        /// Window activated event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Window_Activated(object sender, EventArgs e)
        {
            Logger.Info("Inside Window Activated Event");
            Topmost = true;
            Topmost = false;
        }

        /// <summary>
        /// Handles run later selection
        /// </summary>
        private void DeferPassiveMaintenanceScan_Click(object sender, RoutedEventArgs e)
        {
            DeferScan();
        }

        /// <summary>
        /// Handles run now selection
        /// </summary>
        private void RunPassiveMaintenanceScan_Click(object sender, RoutedEventArgs e)
        {
            ProceedScan();
        }

        /// <summary>
        /// Handles details selection
        /// </summary>
        private void PassiveMaintenanceScanDetails_Click(object sender, RoutedEventArgs e)
        {
            // Passes the seconds recorded at the most recent tick, so the pop-up can carry on the
            // same countdown.
            PassiveMaintenanceScanConfirmationDetails passiveMaintenanceScanDetailsPopup = new PassiveMaintenanceScanConfirmationDetails(_remainingTimeInSeconds);
            passiveMaintenanceScanDetailsPopup.Show();
            // The details pop-up goes on with the countdown, so this one's timer stops here.
            _dispatcherTimer.Stop();
            CloseUserInterface();
        }

        /// <summary>
        /// Function to track timer countdown
        /// </summary>
        /// <param name="count"></param>
        /// <param name="interval"></param>
        /// <param name="ts"></param>
        private void Countdown(int count, TimeSpan interval, Action<int> ts)
        {
            try
            {
                _dispatcherTimer.Interval = interval;
                _dispatcherTimer.Tick += (_, a) =>
                {
                    _remainingTimeInSeconds = count;
                    // Trace from 90: tick 1 records 90 and shows 89, and tick 90 records 1 and
                    // shows 0. Tick 91 records 0, stops the timer and runs the scan, so the label
                    // goes from 90 down to 0 before the scan starts.
                    if (count-- == 0)
                    {
                        _dispatcherTimer.Stop();
                        ProceedScan();
                    }
                    else
                    {
                        ts?.Invoke(count);
                    }
                };
                // Shows the starting value now, since the first tick only arrives one interval
                // later.
                ts?.Invoke(count);
                _dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception Occured while showing Passive Maintenance Scan Confirmation popup ", ex);
            }
        }

        /// <summary>
        /// Defers the scan
        /// </summary>
        private void DeferScan()
        {
            Logger.Debug("PassiveMaintenanceScanConfirmation: Run Later requested from UI");
            // Stopped first so the countdown cannot reach ProceedScan after the user has chosen to
            // defer.
            _dispatcherTimer.Stop();
            _clientRequestUtility.GetWebApiResponseByCommand("DeferPassiveMaintenanceScan");
            CloseUserInterface();
        }

        /// <summary>
        /// Runs the scan now
        /// </summary>
        private void ProceedScan()
        {
            Logger.Debug("PassiveMaintenanceScanConfirmation: Run Now requested from UI");
            // When reached from the timeout, the timer is already stopped; stopping a stopped
            // DispatcherTimer again has no effect.
            _dispatcherTimer.Stop();
           _clientRequestUtility.GetWebApiResponseByCommand("RunPassiveMaintenanceScan");
            CloseUserInterface();
        }

        /// <summary>
        /// Close passive maintenance scan confirmation window
        /// </summary>
        private void CloseUserInterface()
        {
            // Close is queued at Background priority, so it runs after the click or tick handler
            // that requested it has returned.
            Dispatcher.BeginInvoke(new Action(Close), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Shows Run Later only when the remaining-deferral response parses as an integer above
        /// zero. For example, "2" shows the button, while "0", a negative number, null, or
        /// non-numeric text collapses it.
        /// </summary>
        private void EnableSetRemainingPassiveMaintenanceDeferralCount()
        {            
            BtnRunLater.Visibility = int.TryParse(_clientRequestUtility.GetWebApiResponseByCommand("GetPassiveMaintenanceScanRemainingDeferralCount"), out int remainingDeferralCount)
                                      && remainingDeferralCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}

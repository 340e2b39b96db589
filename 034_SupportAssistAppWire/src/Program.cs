/*
 * Bridges a packaged app to a local named-pipe agent, a WebSocket client and a few Windows APIs,
 * with the mode chosen by Main from its command-line arguments. The modes are: register a virtual
 * device; act as the UI bridge over the app's own "CommunicationService" connection; print idle or
 * notification state to the console; or forward one notification to the
 * "CommonBackground.ShowNotificn" service. In UI mode, Connection_UIRequestReceived dispatches on
 * the first key of each incoming message and answers through SendMessageToUI, which sends on the
 * shared static connection field. The static WebSocketServerClient is shared by every handler, and
 * its GUID comes from launch arguments fetched over the pipe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Windows.Storage;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.VirtualDeviceGateway;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.WebsocketHelper;
using Torritix.Services.SupportAssist.UtilityFiles;
using Newtonsoft.Json;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.SecurityUtility;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Text;
using System.Management;

namespace SupportAssistAppWire
{
public class Program
{
    /// <summary>
    /// Holds whichever connection the current mode opened: the notification-service one from
    /// StartAppConnection or the UI one from InitiateAppServiceConnectionForUI. SendMessageToUI
    /// does nothing while it is null, which is what a failed UI open leaves behind.
    /// </summary>
    static AppServiceConnection connection = null;

    /// <summary>
    /// One WebSocket client for the process lifetime. Its WebSocketGUID is set from the launch
    /// arguments, and ConnectionSetup is called on SetUpWebSocket requests.
    /// </summary>
    private static WebSocketServerClient webSocketClient = new WebSocketServerClient();

    /// <summary>
    /// Nothing here sets this event, so each WaitAny on it runs for its full two-minute timeout.
    /// That gives asynchronous work, such as incoming connection requests, time to run before Main
    /// returns.
    /// </summary>
    private static WaitHandle[] autoEvent =
        new WaitHandle[] { new AutoResetEvent(false) };

    private static ILogger logger = LogManager.GetLogger(typeof(Program), AppConstants.WSS_S_EVENT_SOURCE);
    /// <summary>
    /// Last launch arguments parsed from the pipe reply. If deserializing throws, it keeps its
    /// earlier value, which is null on the first request.
    /// </summary>
    private static LaunchArgs launchArgumentValues = null;
    /// <summary>
    /// Full path of the downloaded installer, set by DownloadAndInstallSA before the download
    /// starts.
    /// </summary>
    private static string filename = string.Empty;

    /// <summary>
    /// Show command passed to ShowWindow; SW_HIDE hides the console window when IdleTime runs.
    /// </summary>
    private const int SW_HIDE = 0;
    private const short SW_SHOW = 5;
    [DllImport("kernel32.dll")]
    private static extern IntPtr GetConsoleWindow();
    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    /// <summary>
    /// GetLastInputInfo fills dwTime with the tick count of the last user input. The API reads
    /// cbSize first, so it must already hold the struct size.
    /// </summary>
    [DllImport("User32.dll")]
    public static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        /// <summary>
        /// Reports whether the user can be shown notifications right now; State writes the result
        /// out as the enum below.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern int SHQueryUserNotificationState(out UserNotificationState userNotificationState);
        /// <summary>
        /// Numbered from 1 in declaration order, so NotPresent is 1 and App is 7, matching the
        /// integers the shell call returns.
        /// </summary>
        public enum UserNotificationState
        {
            NotPresent = 1,
            Busy,
            RunningDirect3dFullScreen,
            PresentationMode,
            AcceptsNotifications,
            QuietTime,
            App
        }
        /// <summary>
        /// Two 32-bit fields in Win32 order, so Marshal.SizeOf gives 8 for cbSize.
        /// </summary>
        public struct LASTINPUTINFO
    {
            public uint cbSize;
            public uint  dwTime;
        }
        
        /// <summary>
        /// Picks one mode and returns after it. The args[2] checks run first, so a call with three
        /// or more arguments whose third contains one of the two markers never reaches the args[0]
        /// checks. With no arguments, or after a notification forward, the process waits out the
        /// two-minute timeout on autoEvent before exiting.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length != 0)
            {
                // Contains, not equality, so any third argument that includes this text matches;
                // the spelling must equal what the caller passes, character for character.
                if (args.Length > 2 && (args[2].ToString()).Contains("AddVirtualHarwareId"))
                {
                    logger.Debug("AddVirtualHarwareId");
                    // Registration polls synchronously until it settles, and only then does the
                    // extra two-minute wait start.
                    AddVirtualHardwareId(); System.Threading.WaitHandle.WaitAny(autoEvent, TimeSpan.FromMinutes(2)); return;
                }
                if ((args.Length > 2 && (args[2].ToString()).Contains("SupportAssistUI")))
                {
                    logger.Debug("SupportAssistUIGroup");//handling supportassist ui cases
                    // Blocks until the UI connection opens or fails. The thread started next is a
                    // foreground thread, so the process outlives Main for as long as
                    // HoldForRunningProcess waits, and the connection's request handler stays
                    // live.
                    InitiateAppServiceConnectionForUI().Wait();
                    Thread thread = new Thread(new ThreadStart(HoldForRunningProcess));
                    thread.Start();
                    return;
                }
                /*To launch the wire in command promt
                 * for eg) SupportAssistWire.exe state
                 * for eg) SupportAssistWire.exe isidle 180*/
                if (((args[0]).ToLower()).Contains("isidle"))
                {
                    // Threshold in seconds when args[0] carries no number. Only a single quoted
                    // argument such as "isidle 300" contains a space; it splits to the last piece,
                    // 300, and a non-numeric last piece makes Convert.ToInt32 throw
                    // FormatException.
                    int idleTime = 180;
                    if ((args[0]).Contains(" "))
                    {
                        var x = args[0].Split(' ');
                        idleTime = Convert.ToInt32(x[x.Length - 1]);
                    }

                    var ret = IdleTime(idleTime);
                    logger.Debug(string.Format("idletime Value from Main() method: {0}", ret));
                    logger.Debug(string.Format("idletime Duration: {0}", idleTime));
                    return;
                }
                else if ((args[0]).ToLower().Contains("state"))
                {
                    State();
                    return;
                }
                else
                {
                
                    // Any other first argument is treated as a notification forward;
                    // StartAppConnection sends nothing unless at least ten key=value arguments
                    // arrive.
                    StartAppConnection(args).Wait();
                }

                
            }
            System.Threading.WaitHandle.WaitAny(autoEvent, TimeSpan.FromMinutes(2)); 
            
        }
    /// <summary>
    /// Writes to the console whether the user has been idle for at least the given number of seconds
    /// </summary>
    /// <param name="idleTimeValue"></param>
    /// <returns>The idle time in seconds</returns>
    public static int IdleTime(int idleTimeValue = 180)
        {
            /*To hide console when running exe*/
            ShowWindow(GetConsoleWindow(), SW_HIDE);
            var idletime = 0;
            LASTINPUTINFO lastinputinfo = new LASTINPUTINFO();
            // The API reads cbSize to identify the struct, so it is set before the call.
            lastinputinfo.cbSize = (uint)Marshal.SizeOf(lastinputinfo);
            GetLastInputInfo(ref lastinputinfo);
            DateTime bootTime = DateTime.Now.AddMilliseconds(-(Environment.TickCount - (long)lastinputinfo.dwTime));
            // Masks both tick counts to 31 bits, then masks the difference again, so the result
            // stays non-negative after Environment.TickCount wraps negative. Example: TickCount
            // 500000 and dwTime 320000 give 180000 ms, divided by 1000 to 180 s.
            idletime = Convert.ToInt32(((Environment.TickCount & int.MaxValue) - ((long)lastinputinfo.dwTime & int.MaxValue) & int.MaxValue) / 1000);
            // At least idleTimeValue seconds counts as idle: with the default 180, exactly 180 s
            // prints True and 179 s prints False. The True/False text on standard output is the
            // result the launching process reads.
            var isIdle = idletime < idleTimeValue ? false : true;
            /*returning the isIdle value to console*/
            Console.Write(isIdle.ToString());
            logger.Debug(string.Format("IsIdle Value from IdleTime() method: {0}", isIdle));
            return idletime;
        }

    /// <summary>
    /// Writes the user notification state to the console
    /// </summary>
    /// <returns></returns>
    public static UserNotificationState State()
        {
            UserNotificationState notificationState;
            // The enum name, for example AcceptsNotifications, is written to standard output for
            // the launching process to read.
            SHQueryUserNotificationState(out notificationState);
            /*returning the state value to console*/
            Console.Write(notificationState.ToString());
            return notificationState;
        }

        /// <summary>
        /// This method is the thread method where the process requesting the process GUI to be launched will be held for the lifetime of the GUI
        /// </summary>
        private static void HoldForRunningProcess()
        {
            try
            {
                // Looks up the UI process by name and, if several match, waits on the one started
                // most recently. If none runs, the thread ends at once. Any failure, such as
                // reading another process's StartTime, is logged and ends the wait.
                Process[] processes = Process.GetProcessesByName("supportassistclientui");

                if (processes.Any())
                {
                    Process process = processes.OrderByDescending(x => x.StartTime).FirstOrDefault();

                    if (process != null)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error in new thread " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the text of ProcessDetails.txt in the app's local data folder, or an empty
        /// string if the file is absent or reading throws. Each async storage call runs on a
        /// thread-pool task that is waited on, so the caller blocks until the read completes.
        /// </summary>
        public static string ReadFromStorageFile()
    {
        string fileName = "ProcessDetails.txt";
        StorageFolder localFolder = ApplicationData.Current.LocalFolder;
        try
            {
                string processDetails = string.Empty;
                bool checkIsFilePresent = false;

                Task.Run(async () =>
                {
                    checkIsFilePresent = IfStorageItemExist(localFolder, fileName);
                }).Wait();

                if (checkIsFilePresent)
                {

                    Task.Run(async () =>
                    {
                        StorageFile file = await localFolder.GetFileAsync(fileName);
                        string text = await FileIO.ReadTextAsync(file);
                        processDetails = text;

                    }).Wait();
                    return processDetails;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Exception while getting CultureInfo : " + ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// TryGetItemAsync yields null for a missing item instead of throwing, so a non-null item
        /// means something by that name exists. Exceptions are logged and read as absent.
        /// </summary>
        public static bool IfStorageItemExist(StorageFolder folder, string itemName)
        {
            try
            {
                IStorageItem item = null;
                Task.Run(async () =>
                {
                    item = await folder.TryGetItemAsync(itemName);
                }).Wait();

                return item != null;
            }
            catch (Exception ex)
            {
                logger.Error("Exception in IfStorageItemExist : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Finds providers of the notification app service, connects to the first provider's
        /// package family, and, once the connection opens, sends one ValueSet of ten fields taken
        /// from args. Nothing is sent if fewer than ten arguments arrive or any of them fails
        /// validation. Every exception is logged and swallowed.
        /// </summary>
        [ExcludeFromCodeCoverage]
    private static async Task StartAppConnection(string[] args)
        {
            try
            {
                //checking if package name registered is present in the device, because of background service we cannot trust the return value of HasAppService
                IReadOnlyList<Windows.ApplicationModel.AppInfo> appInfo =
                    await Windows.ApplicationModel.AppService.AppServiceCatalog.FindAppServiceProvidersAsync("CommonBackground.ShowNotificn");


                if (appInfo.Count > 0)
                {
                    string appServiceStatus = $"Is AppService running  : {appInfo.Count > 0}; AppService family name: {appInfo[0].PackageFamilyName}";
                    logger.Info(appServiceStatus);
                    // connect to service in caller app
                    logger.Info($"Connecting to AppService");
                    connection = new AppServiceConnection();
                    connection.AppServiceName = "CommonBackground.ShowNotificn";
                    // Only the first provider found is used.
                    connection.PackageFamilyName = appInfo[0].PackageFamilyName;
                    // Requests coming back on this connection go to Connection_RequestReceived,
                    // which hands them to the WebSocket client.
                    connection.RequestReceived += Connection_RequestReceived;
                    AppServiceConnectionStatus connectionRes = AppServiceConnectionStatus.Unknown;
                    connectionRes = await connection.OpenAsync();
                    logger.Info("AppServiceConnection Status: " + connectionRes);
                    if (connectionRes == AppServiceConnectionStatus.Success)
                    {
                        // Ten is the exact count ValidateAndGetNotificationParameters indexes; any
                        // arguments beyond the tenth are ignored.
                        if (args != null && args.Length >= 10)
                        {
                            var notificationParameters = ValidateAndGetNotificationParameters(args);
                            if (notificationParameters != null)
                            {
                                logger.Info("Open Appservice connection for queueId : " + notificationParameters.NotificationQueueID);
                                // Each field goes into the ValueSet under a fixed key and is
                                // mirrored into one debug log line. The keys are the names the
                                // message carries, so renaming one changes the message format.
                                var value = new ValueSet();
                                StringBuilder logRequestContent = new StringBuilder();
                                logRequestContent.Append("DescriptionID: " + notificationParameters.DescriptionId + "; ");
                                value.Add("DescriptionID", notificationParameters.DescriptionId);
                                logRequestContent.Append("ModifiedDate:  " + notificationParameters.ModifiedDate + "; ");
                                value.Add("ModifiedDate", notificationParameters.ModifiedDate);
                                logRequestContent.Append("Name: " + notificationParameters.Name + "; ");
                                value.Add("Name", notificationParameters.Name);
                                logRequestContent.Append("PersistanceDuration: " + notificationParameters.PersistanceDuration + "; ");
                                value.Add("PersistanceDuration", notificationParameters.PersistanceDuration);
                                logRequestContent.Append("QueueId: " + notificationParameters.NotificationQueueID + "; ");
                                value.Add("QueueId", notificationParameters.NotificationQueueID);
                                logRequestContent.Append("SnoozingDuration: " + notificationParameters.SnoozingDuration + "; ");
                                value.Add("SnoozingDuration", notificationParameters.SnoozingDuration);
                                logRequestContent.Append("TitleId: " + notificationParameters.TitleId + "; ");
                                value.Add("TitleId", notificationParameters.TitleId);
                                logRequestContent.Append("TypeId: " + notificationParameters.TypeId + "; ");
                                value.Add("TypeId", notificationParameters.TypeId);
                                logRequestContent.Append("IsShownToUser: " + notificationParameters.IsShownToUser + "; ");
                                value.Add("IsShownToUser", notificationParameters.IsShownToUser);
                                logRequestContent.Append("SessionId: " + notificationParameters.SessionId + "; ");
                                value.Add("SessionId", notificationParameters.SessionId);
                                logger.Debug(logRequestContent.ToString());
                                logger.Info($"Send message to AppService");
                                // The connection stays open afterwards; the two-minute wait in
                                // Main gives replies and incoming requests time to arrive.
                                AppServiceResponse response = await connection.SendMessageAsync(value);
                                logger.Info($"Status of Message sent to AppService: {response?.Status.ToString()}; ");
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("StartAppConnection : Error :" + ex.StackTrace + "\n" + ex.Message));

            }
        }

        /// <summary>
        /// Returns true, leaving result empty, when the pair is missing, has an empty key or value,
        /// or its lower-cased key differs from parameter; parameter must therefore already be lower
        /// case. Example: "QueueId=42" passes for "queueid" with result "42", while "QueueId="
        /// fails.
        /// </summary>
        private static bool isInvalidParameter(CommandKalueInfo cmdInfo, string parameter, out string result)
        {
            result = string.Empty;
            if (cmdInfo == null || string.IsNullOrEmpty(cmdInfo.Key) || string.IsNullOrEmpty(cmdInfo.Value) || cmdInfo.Key.ToLower() != parameter)
            {
                return true;
            }
            result = cmdInfo.Value;
            return false;
        }

        /// <summary>
        /// Arguments must come in exactly this order, each as key=value; the || chain stops at the
        /// first bad one and returns null. A value containing '=' keeps only its text before that
        /// '=', so "name=a=b" yields "a".
        /// </summary>
        private static NotificationParameters ValidateAndGetNotificationParameters(string[] args)
        {
            string notificationQueueID, titleId, descriptionId, snoozingDuration, persistanceDuration, isShownToUser, name, sessionId, modifiedDate, typeId;
            if (isInvalidParameter(GetValueFromCommand(args[0], '='), "queueid", out notificationQueueID) ||
                isInvalidParameter(GetValueFromCommand(args[1], '='), "titleid", out titleId) ||
                isInvalidParameter(GetValueFromCommand(args[2], '='), "descriptionid", out descriptionId) ||
                isInvalidParameter(GetValueFromCommand(args[3], '='), "snoozingduration", out snoozingDuration) ||
                isInvalidParameter(GetValueFromCommand(args[4], '='), "persistanceduration", out persistanceDuration) ||
                isInvalidParameter(GetValueFromCommand(args[5], '='), "isshowntouser", out isShownToUser) ||
                isInvalidParameter(GetValueFromCommand(args[6], '='), "name", out name) ||
                isInvalidParameter(GetValueFromCommand(args[7], '='), "sessionid", out sessionId) ||
                isInvalidParameter(GetValueFromCommand(args[8], '='), "modifieddate", out modifiedDate) ||
                isInvalidParameter(GetValueFromCommand(args[9], '='), "typeid", out typeId))
            { return null; }

            return new NotificationParameters()
            {
                NotificationQueueID = notificationQueueID,
                TitleId = titleId,
                DescriptionId = descriptionId,
                SnoozingDuration = snoozingDuration,
                PersistanceDuration = persistanceDuration,
                IsShownToUser = isShownToUser,
                Name = name,
                SessionId = sessionId,
                ModifiedDate = modifiedDate,
                TypeId = typeId
            };
        }

        /// <summary>
        /// Connects to the CommunicationService app service in the app's own package, which needs
        /// package identity for Package.Current. On any status other than Success the field is
        /// reset to null, so later SendMessageToUI calls do nothing.
        /// </summary>
        private static async Task InitiateAppServiceConnectionForUI()
        {
            try
            {
                logger.Debug("Initiating App Service Connection With UI");
                connection = new AppServiceConnection
                {
                    AppServiceName = "CommunicationService",
                    PackageFamilyName = Windows.ApplicationModel.Package.Current.Id.FamilyName
                };

                // Attached before OpenAsync, so the handler is in place by the time the connection
                // can deliver requests.
                connection.RequestReceived += Connection_UIRequestReceived;

                var status = await connection.OpenAsync();


                logger.Debug(string.Format("Connection status: {0}", status));
                if (status != AppServiceConnectionStatus.Success)
                {
                    connection = null;
                }

            }
            catch (Exception e)
            {
                logger.Error("Error Occurred while initiating app service communication from forwarder " + e.Message);
            }
        }

        /// <summary>
        /// Reads only the first entry of the incoming ValueSet: its key selects the action and its
        /// value, as a string, is the payload. Answers are sent as new messages on the same
        /// connection through SendMessageToUI, often under a key other than the request key, not
        /// returned through the request itself. Unknown keys go to the WebSocket server unchanged.
        /// </summary>
        [ExcludeFromCodeCoverage]
    private static void Connection_UIRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var key = args.Request.Message.First().Key;
            var message = args.Request.Message.First().Value.ToString();
            switch (key)
            {
                case "GetLaunchArguments":
                    {
                        logger.Debug("Invoking namepipe " + message);
                        string response = string.Empty;

                        // The payload is the marker tested here followed by three '&'-separated
                        // values. Example: marker&5000&1.2&true gives four pieces, so three named
                        // arguments plus ClientSource are sent. With fewer than four pieces, the
                        // pipe request carries no arguments.
                        if (message.StartsWith("GetSupportAssistLaunchArguments"))
                        {
                            string[] Values = message.Split('&');
                            List<Arguments> requestArgs = null;

                            if (Values.Count() >= 4)
                            {
                                requestArgs = new List<Arguments>();
                                requestArgs.Add(new Arguments() { Key = "UWPPortNumber", Value = Values[1] });
                                requestArgs.Add(new Arguments() { Key = "CurrentAppxVersion", Value = Values[2] });
                                requestArgs.Add(new Arguments() { Key = "WSSRestart", Value = Values[3] });
                                requestArgs.Add(new Arguments() { Key = "ClientSource", Value = ClientSource.UWP.ToString() });
                            }

                            // An empty string comes back on any pipe failure or error reply.
                            response = GetLaunchArguments(requestArgs);

                            try
                            {
                                launchArgumentValues = JsonConvert.DeserializeObject<LaunchArgs>(response);
                            }
                            catch (Exception e)
                            {
                                logger.Error("Exception occurred while deserializing response " + e.Message);
                            }

                            // If deserializing threw, launchArgumentValues still holds its earlier
                            // value, so these two may get the previous launch arguments or null.
                            AppServiceConstants.LaunchArguments = launchArgumentValues;
                            webSocketClient.WebSocketGUID = launchArgumentValues?.SessionSignature;
                        }
                        // The reply key joins the request key and the whole payload, as
                        // GetLaunchArguments_<payload>. A payload without the marker is answered
                        // with an empty response.
                        SendMessageToUI(key + "_" + message, response);
                        break;
                    }
                case "InvokeWebSocket":
                    logger.Debug("Invoking webSocket " + message);
                    // The two invoke keys call two different send methods on the same client.
                    webSocketClient.SendMessageToWebSocket(message);
                    break;
                case "InvokeWebSocketUI":
                    logger.Debug("Invoking webSocket " + message);
                    webSocketClient.SendMessageToWebSocketServer(message);
                    break;
                case "SetUpWebSocket":
                    logger.Debug("Setting UP WebSocket ");
                    logger.Debug("Invoking webSocket " + message);
                    if (SetUpWebSocketCommunication(message))
                    {
                        SendMessageToUI("FromSocket", "WebSocketOpened");
                        break;
                    }
                    else
                    {
                        SendMessageToUI("FromSocket", "WebSocketError");
                        break;
                    }
                case "AutoUpgrade":
                    logger.Debug("start download");
                    // Runs on the request thread: the download, the signature check and the wait
                    // for the installer to exit all finish before the handler returns.
                    DownloadAndInstallSA();
                    break;
                case "AddVirtualHarwareId":
                    AddVirtualHardwareId();
                    break;
                case "Is10S":
                    logger.Debug("Is 10S?");
                    var is10S = CheckIfOS10S();
                    SendMessageToUI(key, is10S.ToString());
                    // Sends the App folder that sits beside this executable's folder: for an exe
                    // in X\Bridge, the path sent is X\App.
                    SendMessageToUI("AppPath", Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).ToString(), "App"));
                    break;
                case "ServiceStatus":
                    SendMessageToUI(key, IsSupportAssistInstall().ToString());
                    break;
                case "CloseUI":
                    // Ends the whole process at once, dropping the connection and the hold thread.
                    Environment.Exit(0);
                    break;
                case "localhost":
                    {
                        logger.Debug("\n\nRequest Received as\n\n" + message + "\n\n");
                        // Synchronous round trip; the reply text is forwarded under the
                        // localhostResponse key.
                        string localhostResponse = webSocketClient.GetResponseFromLocalhost(message);
                        SendMessageToUI("localhostResponse", localhostResponse);
                        logger.Debug("\n\nResponse sent as\n" + localhostResponse + "\n\n");
                        break;
                    }
                case "ValidateUrl":
                    // The boolean from ValidateUrl is sent as True or False text under the request
                    // key.
                    SendMessageToUI(key, new SecurityHelper().ValidateUrl(message).ToString());
                    break;

                default:
                    webSocketClient.SendMessageToWebSocketServer(args.Request.Message.First().Value.ToString());
                    break;
            }
        }

        /// <summary>
        /// Sends one GetLaunchArguments request over the communication pipe and returns the value
        /// of the first response entry. It returns an empty string if the pipe throws, the reply
        /// has no entries, or the value starts with "error" in any letter case. The pipe is closed
        /// in finally whether or not the request succeeded.
        /// </summary>
        private static string GetLaunchArguments(List<Arguments> requestArgs = null)
        {
            string result = string.Empty;
            CommunicationPipeClientHelper communication = null;
            try
            {
                communication = new CommunicationPipeClientHelper();
                ClientRequest request = new ClientRequest() { RequestType = "GetLaunchArguments" };
                request.RequestArguments = requestArgs;
                // The agent answers with a ClientRequest whose one entry holds the launch arguments.
                result = JsonConvert.DeserializeObject<ClientRequest>(communication.SendRequest(JsonConvert.SerializeObject(request)))?.Response?.FirstOrDefault()?.Value ?? string.Empty;
            }
            catch
            {
                result = string.Empty;
            }
            finally
            {
                if (communication != null)
                    communication.ClosePipe();
            }
            logger.Debug("Received launch arguments of length " + (result == null ? 0 : result.Length));
            if (result.ToLower().StartsWith("error"))
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Reports the agent as installed only when its key exists under HKLM and has a string
        /// Version value. The key is opened in the 64-bit registry view whatever this process's
        /// bitness. A missing key, a missing value, or a non-string Version that fails the cast
        /// gives false, as does any other exception.
        /// </summary>
        private static bool IsSupportAssistInstall()
        {
            try
            {
                var keypath = @"SOFTWARE\Torritix\SupportAssistAgent";
                RegistryKey localmachineHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey localmachinekey = localmachineHKLM.OpenSubKey(keypath);

                if (localmachinekey == null)
                {
                    logger.Debug("SupportAssist not install on machine");
                    return false;
                }


                var version = (string)localmachinekey.GetValue("Version", null);
                if (version == null)
                {
                    logger.Debug("SupportAssist not install on machine");
                    return false;
                }
                logger.Debug("SupportAssist installed on machine version : " + version);
            }
            catch (Exception supportAssisException)
            {
                logger.Debug(string.Format("Error Occurred while checking version info of SupportAssist: {0}", supportAssisException));
                return false;
            }

            return true;
        }

        public static bool SetUpWebSocketCommunication(string websocketValues)
        {
            if (!string.IsNullOrEmpty(websocketValues))
            {
                var splitValues = websocketValues.Split('_');

                if (splitValues.Length < 2)
                {
                    return false;
                }


                var port = splitValues[0];
                logger.Debug("Websocket port " + port);

                try
                {
                    string serverUrl = string.Format("wss://{0}:{1}", "127.0.0.1", port);
                    return webSocketClient.ConnectionSetup(serverUrl);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// async void, so callers cannot await it and carry on before the send completes. Each
        /// message is a one-entry ValueSet; the response is ignored and failures are only logged.
        /// </summary>
        public static async void SendMessageToUI(string key, string message)
        {
            try
            {
                logger.Debug("Sending  Messsage to UWP");
                var value = new ValueSet();
                value.Add(key, message);

                if (connection != null)
                {
                    var response = await connection.SendMessageAsync(value);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred while sending message to UWP " + ex.Message);
            }
        }

        /// <summary>
        /// With the trailing separator that DownloadAndInstallSA passes, GetParent of
        /// ...\AutoUpdate\ is ...\AutoUpdate itself, so that folder and its contents are removed.
        /// Errors, such as the folder not existing, are logged and ignored, and the caller then
        /// recreates the folder.
        /// </summary>
        private static void DeleteDownloadFolder(string path)
        {
            try
            {
                Directory.Delete(Directory.GetParent(path).ToString(), true);
            }
            catch (Exception ex)
            {
                logger.Error("Error Occurred while deleting the Auto Update folder. " + ex.Message);
            }
        }

        /// <summary>
        /// Downloads the installer from the FtpServerDownloadUrl app setting, or
        /// AppServiceConstants.FtpServerDownloadUrl if that is absent, into a fixed folder under
        /// the user's Downloads. It then checks the signature and runs the installer, waiting for
        /// it to exit. Any failure inside the try, including a bad signature, is logged and
        /// reported to the UI as DownLoadFailed with the URL.
        /// </summary>
        public static void DownloadAndInstallSA()
        {
            Uri url = new Uri(System.Configuration.ConfigurationManager.AppSettings["FtpServerDownloadUrl"] ?? AppServiceConstants.FtpServerDownloadUrl);
            string localfolder = ApplicationData.Current.LocalFolder.Path;
            logger.Debug(localfolder);
            string[] folders = localfolder.Split('\\');
            string folderpath = Path.Combine((folders[0] + "\\" + folders[1] + "\\" + folders[2] + "\\" + "Downloads"),"SupportAssistAgent\\AutoUpdate\\");
            filename = Path.Combine(folderpath, "SupportAssistInstaller.exe");
            try
            {
                // Each run starts from a freshly created folder, and DownloadFile then writes the
                // installer into it.
                DeleteDownloadFolder(folderpath);
                if (!Directory.Exists(folderpath))
                {
                    Directory.CreateDirectory(folderpath);
                    logger.Debug("Creating directory " + folderpath);
                }
                using (var downloader = new WebClient())
                {
                    downloader.DownloadFile(url, filename);
                    logger.Debug("downloading.....");
                }

                if (File.Exists(filename))
                {
                    logger.Debug("Completed.....");
                    // Only an installer signed by the maker is run.
                    if (!CertificateUtility.ValidateCertificateSignatureAndSubject(filename))
                    {
                        // Throwing here lands in the catch below, so an unverified installer is
                        // reported as a failed download and never started.
                        throw new InvalidOperationException("Installer signature could not be verified");
                    }
                    // With UseShellExecute false the file is started directly as a process, and
                    // WaitForExit blocks until the installer finishes.
                    Process p = new Process
                    {
                        StartInfo =
                    {
                        FileName = filename,
                        UseShellExecute = false
                    }
                    };
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception e)
            {
                logger.Error("Error occurred when downloading " + e.Message);
                SendMessageToUI("DownLoadFailed", url.ToString());
            }

        }

        /// <summary>
        /// Reads OperatingSystemSKU from WMI's Win32_OperatingSystem and returns true only when it
        /// equals one of the two fixed SKU values. If the query fails or yields no rows, osSku
        /// stays 0 and the result is false. If several rows come back, the last one wins.
        /// </summary>
        private static bool CheckIfOS10S()
        {
            var osSku = Convert.ToDecimal(0);
            logger.Info("Checking for 10s OS");
            try
            {
                var osQuery = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                var osSearcher = new ManagementObjectSearcher(osQuery);
                var osCollection = osSearcher.Get();
                foreach (var managementObject in osCollection)
                {
                    osSku = Convert.ToDecimal(int.Parse(managementObject["OperatingSystemSKU"].ToString()));
                    logger.Info(string.Format("ossku : {0}", osSku));
                }
            }
            catch (Exception ex)
            {
                logger.Error("Exception occurred in while Checking OS-SKU Troubleshoot request " + ex.Message);
            }
            return (osSku == Convert.ToDecimal(0xB2) || osSku == Convert.ToDecimal(0xB3));
        }

        /// <summary>
        /// Handles requests on the notification-service connection. Only a first entry keyed
        /// "request" is acted on, its value going to the WebSocket client; other keys are logged
        /// and dropped.
        /// </summary>
        private static void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var key = args.Request.Message.First().Key;
            var message = args.Request.Message.First().Value.ToString();
            logger.Info("Connection request received: " + message.ToString());
            if (key == "request")
            {

                webSocketClient.GetNotificationData(message.ToString());
            }
        }

        /// <summary>
        /// Registers a virtual device through the gateway factory, then polls its request status
        /// every 20 seconds until it is Accepted, Rejected, Failed or Scheduled. The do-while
        /// sleeps before each check, so the first poll comes 20 seconds after registration. The
        /// loop has no count limit, so the caller blocks for as long as the status stays in any
        /// other state. A null factory is logged and nothing is registered.
        /// </summary>
        private static void AddVirtualHardwareId()
        {
            logger.Info("Started register device");
            try
            {
                //start device virtualization
                IServiceFactory factory = ServiceFactoryPool.Get("VirtualDeviceGateway.Principal");
                if (factory == null)
                {
                    logger.Error("Service factory is null. so exiting");
                    return;
                }
                string deviceTpye = "TorritixSupportAssist";
                string deviceId = "ACPI\\TORRITIX0031";
                IDeviceController dc;
                // The object returned by Create is disposed when this block ends, after polling
                // stops.
                using (factory.Create(out dc))
                {
                    Guid deviceControlId = dc.Register(deviceTpye, deviceId);
                    RequestStatus reqStatus = dc.GetRequestStatus(deviceControlId);
                    logger.Info("Device state : " + reqStatus.ToString());
                    do
                    {
                        Thread.Sleep(20000);
                        reqStatus = dc.GetRequestStatus(deviceControlId);
                        logger.Info("Device state : " + reqStatus.ToString());
                    }
                    while (reqStatus != RequestStatus.Accepted && reqStatus != RequestStatus.Rejected && reqStatus != RequestStatus.Failed && reqStatus != RequestStatus.Scheduled);
                    logger.Info("Existing loop since Device state : " + reqStatus.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error("Exception occurred while register device : " + ex.Message);
            }
            logger.Info("Ended register device");
        }

        /// <summary>
        /// Splits on every separator and keeps only the first two pieces, so "a=b=c" yields Key a
        /// and Value b. Null or empty input, or text without the separator, returns null.
        /// </summary>
        public static CommandKalueInfo GetValueFromCommand(string commandArgs, char seprator)
    {
        if (string.IsNullOrEmpty(commandArgs))
            return null;
        var split = commandArgs.Split(seprator);
        if (split.Length < 2)
            return null;
        return new CommandKalueInfo()
        {
            Key = split[0],
            Value = split[1]
        };
    }

    /// <summary>
    /// DefaultValue only annotates the properties and does not initialize them, so Key and Value
    /// stay null until they are set.
    /// </summary>
    public class CommandKalueInfo
    {
        [DefaultValue("")]
        public string Key { get;  set; }
        [DefaultValue("")]
        public string Value { get;  set; }
    }
}
}

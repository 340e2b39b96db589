/*
 * Connects a WebSocket client to a local service and relays traffic between that service and the
 * UI. ConnectionSetup subscribes the handlers and opens the connection.
 * WebSocketClient_OnConnected then installs a fresh dispatcher, initializes the shared
 * WebSocketClientMessageWrapper singleton and starts a heartbeat timer. SendMessgeToCore depends
 * on that initialization having happened. Outgoing commands of the form "command&arguments" become
 * ClientRequest objects, and the first entry of each reply is echoed to the UI. Incoming
 * "GetApiResponse" messages go to the dispatcher; every other message is forwarded to the UI
 * unchanged.
 */
using Torritix;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using MessageEventArguments = Torritix.Services.SupportAssist.CommunicationPipe.MessageEventArguments;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;

namespace SupportAssistAppWire
{
    public static class AppServiceConstants
    {
        public const string RegistrySAAKey = "SOFTWARE\\Torritix\\SupportAssistAgent";
        public const string FtpServerDownloadUrl = "https://downloads.example/serviceability/catalog/SupportAssistInstaller.exe";
        public const string LocalDownloadPath = "SupportAssistAgent\\AutoUpdate\\";
        public const string InstallerName = "SupportAssistInstaller.exe";
        public const string SupportAssistUIName = "SupportAssistUI";
        public const string SupportAssistClientUIName = "supportassistclientui";
        public const string CommonBackgroundShowNotificn = "CommonBackground.ShowNotificn";
        public const string PackageFamilyName = "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2";
        public const string GetWebSocketPort = "GetWebSocketPort";
        public const string AddVirtualHarwareId = "AddVirtualHarwareId";
        public const string HostName = "127.0.0.1";
        /// <summary>
        /// Static and shared by every client; ConnectionSetup reads CertificatePath through ?. so
        /// this may be null.
        /// </summary>
        public static LaunchArgs LaunchArguments { get; set; }
    }
    /// <summary>
    /// Every field, including durations and dates, is held as a string.
    /// </summary>
    class NotificationParameters
    {
        public string NotificationQueueID { get; set; }
        public string TitleId { get; set; }
        public string DescriptionId { get; set; }
        public string SnoozingDuration { get; set; }
        public string PersistanceDuration { get; set; }
        public string IsShownToUser { get; set; }
        public string Name { get; set; }
        public String SessionId { get; set; }
        public String ModifiedDate { get; set; }
        public string TypeId { get; set; }
    }
    public class UIClientMessageDispatcher : IWebSocketClientMessageDispatcher
    {
        public event System.EventHandler<MessageEventArguments> OnMessageReceived;

        /// <summary>
        /// Raises OnMessageReceived with the raw JSON; does nothing when no handler is subscribed.
        /// </summary>
        public void SetResponse(string responseData)
        {
            if (OnMessageReceived != null)
            {
                OnMessageReceived(this, new MessageEventArguments(responseData));
            }
        }
    }

    public sealed class WebSocketServerClient
    {
        private static ILogger logger = LogManager.GetLogger(typeof(WebSocketServerClient), "");
        public string WebSocketGUID { get; set; }

        /// <summary>
        /// Guards only the static dispatcher reference below, not calls made on the dispatcher.
        /// </summary>
        private static object _syncObject = new object();
        private static IWebSocketClientMessageDispatcher _uIClientMessageDispatcher;
        /// <summary>
        /// Static, so all instances share one dispatcher, and each successful connection replaces
        /// it.
        /// </summary>
        public static IWebSocketClientMessageDispatcher UIClientMessageDispatcher
        {
            get
            {
                lock (_syncObject)
                {
                    return _uIClientMessageDispatcher;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    _uIClientMessageDispatcher = value;
                }
            }
        }
        /// <summary>
        /// Settable, so another IWebSocketClient can be assigned before ConnectionSetup runs.
        /// </summary>
        public IWebSocketClient WSClientConnection { get; set; } = new Torritix.SupportAssist.WebSocketClient.WebSocketClient();
        
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public string GetNotificationData(string Command)
        {
            string resp = null;
            try
            {
                // For example, Command "42" gives "GetNotificationData&42", which SendMessgeToCore
                // splits into request type "GetNotificationData" with argument "42".
                string clientCommand = "GetNotificationData&" + string.Format("{0}", Command);
                // Call to get the notification data
                ClientRequest message = SendMessgeToCore(clientCommand);

                // Get the response of a command GetNotificationData
                if (message.Response.Any())
                {
                  // Only the first response entry's value is returned; any other entries are
                  // ignored.
                  return message.Response.FirstOrDefault().Value;  
                }
                    
            }
            catch (Exception e)
            {
                logger.Error("Error occurred in GetNotificationData " + e.Message); 
                // Any exception, including a null reply from SendMessgeToCore, gives an empty
                // string rather than null.
                return string.Empty;
            }
            // Reached only when the reply holds no Response entries, so the result is null in that
            // case.
            return resp;
        }
        public bool ConnectionSetup(string url)
        {
            try
            {
                // Handlers are detached first, so calling ConnectionSetup again on the same client
                // (a reconnect) leaves each handler subscribed once.
                WSClientConnection.OnDisConnected -= WSClientConnection_OnDisConnected;
                WSClientConnection.OnError -= WebSocketClient_Error;
                WSClientConnection.OnServerMessageReceived -= WebSocketClient_MessageReceived;
                WSClientConnection.OnConnected -= WebSocketClient_OnConnected;
                WSClientConnection.OnDisConnected += WSClientConnection_OnDisConnected;
                WSClientConnection.OnError += WebSocketClient_Error;
                WSClientConnection.OnServerMessageReceived += WebSocketClient_MessageReceived;
                WSClientConnection.OnConnected += WebSocketClient_OnConnected;
                
                // The result reflects the state right after Connect returns; any other state gives
                // false, as does any exception.
                WSClientConnection.Connect(url, "Basic", AppServiceConstants.LaunchArguments?.CertificatePath,30);
                return WSClientConnection.ConnectionState == WsClientConnectionState.Opened;
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Error occurred while opening websocket client {0}", e.Message));
                return false;
            }
        }

        private void WSClientConnection_OnDisConnected(object sender, EventArgs e)
        {
            logger.Debug("WebSocket Client disconnected");
        }
       
        private void WebSocketClient_MessageReceived(object sender, string message)
        {
            try
            {
                // Invalid JSON throws here, is logged, and the raw message still goes to the UI
                // below.
                var serverResponse = JsonConvert.DeserializeObject<BaseModel>(message);
                if (serverResponse != null && serverResponse.MessageHeader != null)
                {
                    // All four conditions must hold; anything else falls through to the UI
                    // forwarding.
                    if (serverResponse.MessageHeader.MessageID == "ClientRequest" && serverResponse.MessageHeader.Command == "GetApiResponse" &&
                    serverResponse.MessageHeader.Message != null && serverResponse.MessageHeader.Message.ContainsKey("ClientRequest"))
                    {
                        // The nested ClientRequest is re-serialized so the dispatcher receives a
                        // standalone JSON string. If the static dispatcher is null or not a
                        // UIClientMessageDispatcher, the cast yields null and the call throws; the
                        // catch then logs it and the message goes to the UI.
                        var response = JsonConvert.SerializeObject(serverResponse.MessageHeader.Message["ClientRequest"]);
                        (UIClientMessageDispatcher as UIClientMessageDispatcher).SetResponse(response);
                        // Returning here keeps a matched API response from also reaching the UI.
                        return;
                    }
                }
                
            }
            catch (Exception e)
            {
                logger.Error("Exception occurred while getting ClientRequest from the message: " + e.Message);
            }
            // Tagged "FromSocket" so the UI can tell server traffic apart from other messages.
            Program.SendMessageToUI("FromSocket", message);
        }
        
        private void WebSocketClient_OnConnected(object sender, WsClientConnectionState e)
        {
            logger.Debug("WebSocket Client Opened");
            // A new dispatcher is made on every open, so handlers attached to an earlier one no
            // longer receive responses.
            UIClientMessageDispatcher = new UIClientMessageDispatcher();
            // Must run before SendMessgeToCore, since SendRequest goes through this singleton.
            WebSocketClientMessageWrapper.Instance.Initialize(WSClientConnection, UIClientMessageDispatcher,ClientSource.UI,WebSocketGUID);
            Timer aTimer = new Timer();
            // 25000 ms gives a heartbeat every 25 seconds, repeating because AutoReset defaults to
            // true.
            aTimer.Interval = 25000;
            aTimer.Elapsed += SendIsAlive;
            aTimer.Start();
        }

        private void SendIsAlive(object o, ElapsedEventArgs e)
        {
            logger.Debug("WebSocket Client : SendIsAlive");
            // Sent to the UI, not to the WebSocket server.
            Program.SendMessageToUI("IsAlive", "IsAlive");
        }

        private void WebSocketClient_Error(object sender, Exception e)
        {
            logger.Error(string.Format("WebSocket Client terminated with error: {0}", e.Message.ToString()));
        }
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public string GetResponseFromLocalhost(string requestMessage)
        {
            try
            {
                string result = string.Empty;
                // Takes the HTTP request line, for example "POST /notify HTTP/1.1", giving
                // parts[0] "POST" and parts[1] "/notify".
                string[] parts = requestMessage.ToString().Split('\n')[0].Split(' ');
                // The port is fetched from the core on every call; a missing reply throws and ends
                // in the catch below.
                string notificationPortNumber = SendMessgeToCore("GetPcdrNotificationPortNumber").Response.FirstOrDefault().Value;
                if (!string.IsNullOrEmpty(notificationPortNumber))
                {
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create("http://" + AppServiceConstants.HostName + ":" + notificationPortNumber + parts[1]);
                    request.Method = parts[0];
                    // A GET sends no body and returns the response text directly.
                    if (request.Method.Equals("GET"))
                    {
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            using (var dataStream = response.GetResponseStream())
                            using (var reader = new StreamReader(dataStream))
                            {
                                result = reader.ReadToEnd();
                            }
                        }
                        return result;
                    }                        
                    // For other methods the entire requestMessage, request line included, is
                    // posted as the UTF-8 body.
                    byte[] data = Encoding.UTF8.GetBytes(requestMessage);
                    request.ContentLength = data.Length;
                    Stream newStream = request.GetRequestStream();
                    newStream.Write(data, 0, data.Length);
                    newStream.Close();

                    WebResponse webresponse = request.GetResponse();
                    Stream stream = webresponse.GetResponseStream();
                    StreamReader StreamReader = new StreamReader(stream);
                    result = StreamReader.ReadToEnd();
                    StreamReader.Close();
                    stream.Close();
                    webresponse.Close();
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.Error("exception in GetResponseFromLocalhost method: " + ex.Message);
            }
            // An empty result means the port was empty or some step threw.
            return string.Empty;
        }

        public void SendMessageToWebSocket(string message)
        {
            // The reply is discarded here, but SendMessgeToCore has already forwarded it to the
            // UI.
            SendMessgeToCore(message);
        }

        public void SendMessageToWebSocketServer(string message)
        {
            // Sends the raw string without ClientRequest wrapping and without waiting for a reply.
            if (WSClientConnection != null)
            {
                WSClientConnection.SendMessage(message);
            }
        }
        private ClientRequest SendMessgeToCore(string message)
        {
            ClientRequest clientRequest = CreateClientRequest();
            string format = string.Empty;
            string arguments = string.Empty;
            // Only the first two '&' segments are used: "a&b&c" gives type "a" and arguments "b".
            if (message.Contains("&"))
            {
                format = message.Split('&')[0];
                arguments = message.Split('&')[1];
            }
            else
            {
                format = message;
            }
            clientRequest.RequestType = format;

            // The argument is keyed by the request type and is added only when non-empty.
            if (!string.IsNullOrEmpty(arguments))
            {
                clientRequest.RequestArguments.Add(new Arguments { Key = format, Value = arguments });
            }

            // SendRequest blocks for the reply (empty when the socket is down or no reply came); only a
            // reply holding a Response entry goes on to the UI.
            var response = JsonConvert.DeserializeObject<ClientRequest>(WebSocketClientMessageWrapper.Instance.SendRequest(clientRequest));
            // Sending response to UI
            if (response?.Response?.Count > 0)
                Program.SendMessageToUI("InvokeWebSocket_" + response.Response[0].Key, response.Response[0].Value);          
            // May be null when the wrapper returned an empty or null string; callers must expect
            // this.
            return response;
        }

        /// <summary>
        /// RequestArguments starts as an empty list so the Add in SendMessgeToCore never hits null.
        /// </summary>
        private ClientRequest CreateClientRequest() => new ClientRequest() { RequestArguments = new List<Arguments>() };
    }
}

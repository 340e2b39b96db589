/*
 * Routes traffic between the page hosted in the main window and the agent: page calls arrive
 * through the COM-visible methods, agent messages through OnServerMessageReceived, and each ends
 * in an event for the window, a websocket send or a file append. No state is kept here beyond
 * UserName. What it reports and where it sends come from the shared ApplicationInfo statics, so
 * WebSocketClient, UIClientMessageDispatcher and SessionId must be set before the page starts
 * calling. Handlers run on the thread of the caller.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using MessageEventArguments = Torritix.Services.SupportAssist.CommunicationPipe.MessageEventArguments;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.WebsocketConnection;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// The bridge between the agent's page hosted in the main window (which sees it as window.external) and
    /// this process.
    /// The page calls:
    /// - SendMessageToCore(text): a notice for this host, or a message for the agent:
    ///   "&lt;UICommandMessage name&gt;[|text]" (e.g. "MinimizeUI", "OpenUrlInBrowser|https://...") raises OnMessageCallFromUI;
    ///   "IsSRERunning|true/false" raises IsSREStateChanged; "IsUIBackdropOpened|true/false" raises IsUIBackdropOpened;
    ///   "NotifySACGetSupport|&lt;referrer&gt;" raises OnNotifySACGetSupport; anything else (a JSON BaseModel) goes to the
    ///   agent over the websocket;
    /// - InitResponseReceived(message) raises OnInitAck; UpdateRegisteredUserName(name) sets UserName and raises
    ///   RegisterPropertyChanged("UserName"); StartLoginProcess(flag) raises OnSignIn with the flag as
    ///   MessageEventArguments; WriteUIActionLog(json, close) appends the record to the session's click-stream file;
    ///   GetInitialInformation() and GetWindowDetails() answer JSON; EnableHotKey() tells the hotkey setting.
    /// The main window hands it the agent's websocket messages (OnServerMessageReceived): replies to client
    /// requests go to the request dispatcher; Terminate acknowledgements raise OnTerminateAck; UIInstance Redirect
    /// raises OnUIRedirect with the page; UIInstance Close raises OnMessageCallFromUI(CloseUI); every other message
    /// raises OnClientMessageReceived. Every message both ways is mirrored to the user-journey test map.
    /// </summary>
    [ComVisible(true)]
    public class MessageCallWrapper : IMessageCallWrapper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MessageCallWrapper));
        /// <summary>
        /// Queried on every WriteUIActionLog call rather than once, so the folder it returns is
        /// always the current one.
        /// </summary>
        private readonly IClickFeedPath _clickFeedPath;

        public MessageCallWrapper(IClickFeedPath clickFeedPath)
        {
            _clickFeedPath = clickFeedPath;
        }

        public event EventHandler<UIMessageCallEventArtuments> OnMessageCallFromUI;
        public event PropertyChangedEventHandler RegisterPropertyChanged;
        public event EventHandler<MessageEventArguments> OnClientMessageReceived;
        public event EventHandler OnSignIn;
        public event EventHandler<MessageEventArguments> OnUIRedirect;
        public event EventHandler OnTerminateAck;
        public event EventHandler<MessageEventArguments> OnInitAck;
        public event EventHandler<MessageEventArguments> IsSREStateChanged;
        public event EventHandler<MessageEventArguments> IsUIBackdropOpened;
        public event EventHandler<MessageEventArguments> OnNotifySACGetSupport;

        /// <summary>
        /// Name of the signed-in user the page last reported.
        /// </summary>
        public string UserName { get; private set; }

        public void UpdateRegisteredUserName(string userName)
        {
            UserName = userName;
            // UserName is set before the event fires, so a handler that reads it sees the new
            // name.
            RegisterPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));
        }

        public void InitResponseReceived(string message)
        {
            OnInitAck?.Invoke(this, new MessageEventArguments(message));
        }

        public void SendMessageToCore(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            string[] notice = message.Split(new[] { '|' }, 2);
            string text = notice.Length > 1 ? notice[1] : string.Empty;
            // IsDefined with a string matches enum names exactly and case-sensitively, so
            // "minimizeui" or a number such as "1" is not a command and falls through to the
            // switch and then to the agent.
            if (Enum.IsDefined(typeof(UICommandMessage), notice[0]))
            {
                OnMessageCallFromUI?.Invoke(this, new UIMessageCallEventArtuments((UICommandMessage)Enum.Parse(typeof(UICommandMessage), notice[0]), text));
                return;
            }
            switch (notice[0])
            {
                case "IsSRERunning":
                    IsSREStateChanged?.Invoke(this, new MessageEventArguments(text));
                    return;
                case "IsUIBackdropOpened":
                    IsUIBackdropOpened?.Invoke(this, new MessageEventArguments(text));
                    return;
                case "NotifySACGetSupport":
                    OnNotifySACGetSupport?.Invoke(this, new MessageEventArguments(text));
                    return;
            }
            // Only messages bound for the agent reach this line; the host notices above return
            // before it.
            UserJourneyTest.OnMessageReceived(message);
            // A missing client and a failed send are both just logged; the message is dropped, and
            // the page is not told.
            if (ApplicationInfo.WebSocketClient == null || !ApplicationInfo.WebSocketClient.SendMessage(message))
            {
                Logger.Error("Message of the page not sent: the websocket to the agent is not open");
            }
        }

        public void StartLoginProcess(string isOldMyAccountUsed)
        {
            OnSignIn?.Invoke(this, new MessageEventArguments(isOldMyAccountUsed));
        }

        public void WriteUIActionLog(string jsonData, bool isApplicationClose)
        {
            try
            {
                string folder = _clickFeedPath.GetClickFeedPath();
                // File.AppendAllText does not create folders, so the folder is made first; nothing
                // happens when it already exists.
                Directory.CreateDirectory(folder);
                // One file per session, one JSON record per line; a null SessionId gives
                // "ClickStream_.json".
                File.AppendAllText(Path.Combine(folder, "ClickStream_" + ApplicationInfo.SessionId + ".json"), jsonData + Environment.NewLine);
            }
            catch (Exception e)
            {
                // Errors are swallowed so a failed write never surfaces in the page's call.
                Logger.Error("Click-stream record not written: " + e.Message);
            }
        }

        public string GetInitialInformation()
        {
            // The anonymous type takes its property names from the members, so the JSON keys are
            // "Language", "Culture", "WSPort" and so on; null values are written as null.
            return JsonConvert.SerializeObject(new
            {
                ApplicationInfo.Language,
                ApplicationInfo.Culture,
                ApplicationInfo.LaunchAction,
                ApplicationInfo.LaunchSource,
                ApplicationInfo.WindowState,
                ApplicationInfo.Referrer,
                ApplicationInfo.SessionId,
                ApplicationInfo.GuidID,
                ApplicationInfo.Platform,
                ApplicationInfo.Version,
                ApplicationInfo.IsAutoupgradeRequired,
                ApplicationInfo.IsAutoupgradeEnabled,
                ApplicationInfo.Is10S,
                ApplicationInfo.IsConsumer,
                ApplicationInfo.OSLocale,
                ApplicationInfo.WSPort,
                ApplicationInfo.NotificationQueueId,
                ApplicationInfo.IsFromNotification
            });
        }

        public bool EnableHotKey()
        {
            string setting = ApplicationConfiguration.AppSettings.EnableHotKey;
            // A missing or empty setting means enabled; otherwise Convert.ToBoolean accepts "true"
            // or "false" in any case and throws FormatException on other text.
            return string.IsNullOrEmpty(setting) || Convert.ToBoolean(setting);
        }

        public string GetWindowDetails()
        {
            return JsonConvert.SerializeObject(new { ApplicationInfo.WindowState, ApplicationInfo.LaunchAction });
        }

        /// <summary>
        /// Handler of the agent's websocket messages.
        /// </summary>
        public void OnServerMessageReceived(object sender, string message)
        {
            // Mirrored before parsing, so messages that fail to parse are recorded too.
            UserJourneyTest.OnMessageReceived(message);
            try
            {
                // Invalid JSON throws and is caught below; the text "null" gives a null header.
                // Either way the message ends up in OnClientMessageReceived.
                MessageHeader header = JsonConvert.DeserializeObject<BaseModel>(message)?.MessageHeader;
                // A reply to a client request needs both the reserved message id and command to
                // match.
                if (header != null && header.MessageID == WebSocketClientMessageWrapper.ClientRequestMessageId && header.Command == WebSocketClientMessageWrapper.ClientRequestCommand)
                {
                    // The reply sits under a key equal to the request message id; its value is
                    // serialised again and passed on. The dispatcher must be a
                    // UIClientMessageDispatcher, since another type throws InvalidCastException
                    // into the catch, and null skips the call.
                    if (header.Message != null && header.Message.ContainsKey(WebSocketClientMessageWrapper.ClientRequestMessageId))
                    {
                        ((UIClientMessageDispatcher)ApplicationInfo.UIClientMessageDispatcher)?.SetResponse(JsonConvert.SerializeObject(header.Message[WebSocketClientMessageWrapper.ClientRequestMessageId]));
                    }
                    // Returns even when the key is missing, so a malformed reply is dropped, not
                    // forwarded.
                    return;
                }
                // Terminate is matched on the message id alone, whatever the command.
                if (header != null && header.MessageID == CommandTable.TerminateHandler.MessageID)
                {
                    OnTerminateAck?.Invoke(this, EventArgs.Empty);
                    return;
                }
                if (header != null && header.MessageID == CommandTable.InstanceRedirect.MessageID && header.Command == CommandTable.InstanceRedirect.Command)
                {
                    object page = null;
                    // A missing "Page" entry or a null Message raises the redirect with null text.
                    header.Message?.TryGetValue("Page", out page);
                    OnUIRedirect?.Invoke(this, new MessageEventArguments(page?.ToString()));
                    return;
                }
                if (header != null && header.MessageID == CommandTable.InstanceClose.MessageID && header.Command == CommandTable.InstanceClose.Command)
                {
                    OnMessageCallFromUI?.Invoke(this, new UIMessageCallEventArtuments(UICommandMessage.CloseUI));
                    return;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Message of the agent not understood: " + e.Message);
            }
            // Reached by every message that matched no case above, including those that failed to
            // parse.
            OnClientMessageReceived?.Invoke(this, new MessageEventArguments(message));
        }
    }
}

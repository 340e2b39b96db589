using System;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.WebsocketConnection;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// What the UI process knows of its launch and its connection to the agent, shared by its windows,
    /// view models and helpers.
    /// </summary>
    public static class ApplicationInfo
    {
        /// <summary>This process's command line (Action=, Mode=, Language=, ...).</summary>
        public static CommandLineArgs CommandLineArgs { get; set; }

        /// <summary>The launch arguments of the agent.</summary>
        public static LaunchArgs LaunchArguments { get; set; }

        /// <summary>Language part of the UI culture, e.g. "en".</summary>
        public static string Language { get; set; }

        /// <summary>Country part of the UI culture, e.g. "US".</summary>
        public static string Culture { get; set; }

        public static string LaunchAction { get; set; }

        /// <summary>Window mode, lower case ("normal", "maximized", "modaldialog", ...).</summary>
        public static string WindowState { get; set; }

        public static string Referrer { get; set; }

        public static string SessionId { get; set; }

        /// <summary>A LaunchSource name.</summary>
        public static string LaunchSource { get; set; }

        /// <summary>The agent's session signature.</summary>
        public static string GuidID { get; set; }

        public static string Platform { get; set; }

        public static string Version { get; set; }

        public static bool IsAutoupgradeRequired { get; set; }

        public static bool IsAutoupgradeEnabled { get; set; }

        public static bool Is10S { get; set; }

        public static bool IsConsumer { get; set; }

        public static string OSLocale { get; set; }

        public static string InstallationDir { get; set; }

        public static string CommonAppDataPath { get; set; }

        /// <summary>Port of the agent's websocket given at launch; 0 when none was.</summary>
        public static int WSPort { get; set; }

        public static bool ConnectionEstablished { get; set; }

        public static IWebSocketClient WebSocketClient { get; set; }

        public static IWebSocketClientMessageDispatcher UIClientMessageDispatcher { get; set; }

        /// <summary>Retry state of the websocket connection: Init until the first error, then Restart, then Completed.</summary>
        public static EWSSSRetryStatus WebSocketServerMode { get; set; } = EWSSSRetryStatus.Init;

        public static bool ApplicationClosed { get; set; }

        /// <summary>Queue id of the notification the user clicked.</summary>
        public static string NotificationQueueId { get; set; }

        public static bool IsFromNotification { get; set; }

        /// <summary>Raised with the queue id when the user clicks a tray notification.</summary>
        public static event EventHandler<string> BalloonNotificationClicked;

        public static void OnBalloonNotificationClickEvent(string queueId)
        {
            BalloonNotificationClicked?.Invoke(null, queueId);
        }
    }
}

using System.Net;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.Utility
{
    /// <summary>
    /// State of the installer run shared by the window, the installer and the pipe helpers (Proxy, the
    /// agent's proxy shape, stands in ApplicationInfo.cs).
    /// </summary>
    public static class ApplicationInfo
    {
        /// <summary>
        /// Whether the window is shown; false for the silent and auto-update runs.
        /// </summary>
        public static bool IsUIVisible { get; set; }

        /// <summary>
        /// Language and region of the window's culture, as in "en" and "US".
        /// </summary>
        public static string Language { get; set; }

        public static string Culture { get; set; }

        public static bool IsFrameWorkInstalled { get; set; }

        /// <summary>
        /// The agent's privacy consent, read over the pipe.
        /// </summary>
        public static bool PrivacySettings { get; set; }

        /// <summary>
        /// The agent's proxy as JSON, read over the pipe.
        /// </summary>
        public static string UserProxy { get; set; }

        /// <summary>
        /// The proxy read from the agent or entered in the window, handed back to the agent after the install.
        /// </summary>
        public static Proxy ManualProxy { get; set; }

        public static EProxyType ProxyType { get; set; }

        /// <summary>
        /// The proxy the downloads go through; null for a direct connection.
        /// </summary>
        public static WebProxy Proxy { get; set; }

        /// <summary>
        /// Set when the framework installer asked for a restart.
        /// </summary>
        public static bool IsRestartRequired { get; set; }

        /// <summary>
        /// True when an agent is already installed (its key holds a version).
        /// </summary>
        public static bool IsUpgrade { get; set; }
    }
}

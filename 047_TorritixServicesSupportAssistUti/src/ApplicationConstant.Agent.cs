using System;
using System.Collections.Generic;
using System.IO;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// The agent service's run-time values and launch names (used by the agent core 033, its handlers 039
    /// and the UI/detect programs beside it).
    /// </summary>
    public static partial class ApplicationConstant
    {
        /// <summary>
        /// The actions the UI is launched with (text of the "Action" launch argument).
        /// </summary>
        public enum LaunchAction
        {
            None,
            Default,
            ACTION,
            ANALYZE,
            AboutOrPrivacyStatement,
            BIOSUpdateAgent,
            BackupAndRestore,
            Drivers,
            Hardware,
            LaunchPreScanUI,
            LaunchTSR,
            MySettings,
            SilentScan,
            TakeOverNotification,
            TorritixPromo,
            Warranty,
            promo
        }

        /// <summary>
        /// The window modes the UI is launched with (text of the "Mode" launch argument).
        /// </summary>
        public enum LaunchMode
        {
            Auto,
            CustomNotification,
            Maximized,
            ModalDialog,
            Prod,
            RECOMMENDATION,
            Silent,
            Test,
            silent
        }

        /// <summary>
        /// The agent key under HKLM (same as FactoryConstant.RegistrySAAKey).
        /// </summary>
        public const string RegistrySAAKey = @"SOFTWARE\Torritix\SupportAssistAgent";

        public const string TRUE = "TRUE";

        /// <summary>
        /// User agent of the agent's own web requests.
        /// </summary>
        public const string UserAgentValue = "SupportAssistAgent";

        /// <summary>
        /// Version of the store app this agent ships with, and the oldest store app version it still serves.
        /// </summary>
        public const string AppxVersion = "1.0.0.0";

        public const string AppxVersionBackwardCompt = "1.0.0.0";

        /// <summary>
        /// The UI languages (two-letter codes); others fall back to "en".
        /// </summary>
        public static readonly string[] SupportedLanguages =
        {
            "en", "de", "es", "fr", "it", "ja", "ko", "nl", "pl", "pt", "ru", "sv", "tr", "zh"
        };

        /// <summary>
        /// The cultures each language may be shown in; the first one of a language is its default.
        /// </summary>
        public static readonly LanguageDetails[] DefaultCultureLookup =
        {
            new LanguageDetails { Language = "en", Culture = "US" },
            new LanguageDetails { Language = "en", Culture = "GB" },
            new LanguageDetails { Language = "de", Culture = "DE" },
            new LanguageDetails { Language = "es", Culture = "ES" },
            new LanguageDetails { Language = "es", Culture = "MX" },
            new LanguageDetails { Language = "fr", Culture = "FR" },
            new LanguageDetails { Language = "fr", Culture = "CA" },
            new LanguageDetails { Language = "it", Culture = "IT" },
            new LanguageDetails { Language = "ja", Culture = "JP" },
            new LanguageDetails { Language = "ko", Culture = "KR" },
            new LanguageDetails { Language = "nl", Culture = "NL" },
            new LanguageDetails { Language = "pl", Culture = "PL" },
            new LanguageDetails { Language = "pt", Culture = "BR" },
            new LanguageDetails { Language = "pt", Culture = "PT" },
            new LanguageDetails { Language = "ru", Culture = "RU" },
            new LanguageDetails { Language = "sv", Culture = "SE" },
            new LanguageDetails { Language = "tr", Culture = "TR" },
            new LanguageDetails { Language = "zh", Culture = "CN" },
            new LanguageDetails { Language = "zh", Culture = "TW" }
        };

        /// <summary>
        /// Years of support from the first warranty start (or ship date) per model family and OS locale.
        /// </summary>
        public static readonly ModelEndOfSupport[] EModelEoslList =
        {
            new ModelEndOfSupport { Brand = EModels.Inspiron.ToString(), OSLocale = "en-US", TermYears = 4 },
            new ModelEndOfSupport { Brand = EModels.G3.ToString(), OSLocale = "en-US", TermYears = 4 },
            new ModelEndOfSupport { Brand = EModels.G5.ToString(), OSLocale = "en-US", TermYears = 4 },
            new ModelEndOfSupport { Brand = EModels.G7.ToString(), OSLocale = "en-US", TermYears = 4 },
            new ModelEndOfSupport { Brand = EModels.XPS.ToString(), OSLocale = "en-US", TermYears = 5 },
            new ModelEndOfSupport { Brand = EModels.Alienware.ToString(), OSLocale = "en-US", TermYears = 5 }
        };

        /// <summary>
        /// The agent's data folder (common application data); the log folders below lie under it.
        /// </summary>
        public static string AgentDataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client");

        public static string ClickFeedLogFilePath => Path.Combine(AgentDataFolder, "logs", "ClickStream");

        public static string DriverLogFilePath => Path.Combine(AgentDataFolder, "logs", "Driver");

        public static string HardwareActivityLogs => Path.Combine(AgentDataFolder, "logs", "HardwareActivityLogs");

        public static string SoftwareActivityLogs => Path.Combine(AgentDataFolder, "logs", "SoftwareActivityLogs");

        public static string CDMLogFilePath => Path.Combine(AgentDataFolder, "logs", "CDM");

        public static string ToolKitFolderPath => Path.Combine(AgentDataFolder, "TechnicianToolkit");

        /// <summary>
        /// Port of the agent's WebSocket server that the UI and SRE connect to.
        /// </summary>
        public static int WebSocketPort { get; set; } = 9013;

        public static bool IsFullPackageInstalled { get; set; }

        public static bool IsDirectInternetConnectionSuccessful { get; set; }

        public static bool IsFirstWorkFlowJobAfterReboot { get; set; }

        public static bool LogFileUpload { get; set; }

        public static bool LogFileUploadForEsupport { get; set; }

        public static bool IsWebScan { get; set; }

        public static bool IsESupportFlow { get; set; }

        public static bool IsWPFUI { get; set; }

        public static bool IsScheduleConfirmOpen { get; set; }

        public static bool IsScheduleScanTriggered { get; set; }

        public static bool HardwareScheduleScanStatus { get; set; }

        public static bool DriverDownloadScheduleScanStatus { get; set; }

        public static bool SoftwareOptScheduleScanStatus { get; set; }

        public static bool IsSpaceNotificationToBeShown { get; set; }

        public static bool UninstallTriggered { get; set; }

        public static bool isExcaliburHandshakeDone { get; set; }

        public static bool isExcaliburRepairSuccess { get; set; }

        public static bool isExcaliburFirstBackupCreated { get; set; }

        public static bool isTakeOverNotificationExpected { get; set; }

        public static string SessionId { get; set; } = string.Empty;

        public static string NotificationQueueId { get; set; } = string.Empty;

        /// <summary>
        /// The fix actions a blue-screen analysis asked for.
        /// </summary>
        public static List<string> BSODFixAction { get; } = new List<string>();
    }

    /// <summary>
    /// A UI language and culture (e.g. "en" and "US").
    /// </summary>
    public class LanguageDetails
    {
        public string Language { get; set; }

        public string Culture { get; set; }

        /// <summary>
        /// The name the UI's language list shows: the culture's own name, e.g. "Deutsch (Deutschland)".
        /// </summary>
        public string DisplayText => new System.Globalization.CultureInfo(Language + "-" + Culture).NativeName;
    }

    /// <summary>
    /// Years of support of a model family in an OS locale.
    /// </summary>
    public class ModelEndOfSupport
    {
        public string Brand { get; set; }

        public string OSLocale { get; set; }

        public int TermYears { get; set; }
    }
}

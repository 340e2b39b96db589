namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// The launch arguments the agent hands a starting UI (041 SupportAssistUI, 034 AppWire) as JSON: its answer
    /// to the pipe request "GetLaunchArguments". Every value travels as text; flags are "true"/"false".
    /// </summary>
    public class LaunchArgs
    {
        /// <summary>"true" when a SupportAssistUI window is already running.</summary>
        public string IsUIRunning { get; set; }

        public string Platform { get; set; }

        /// <summary>Session signature of the UI's messages to the agent.</summary>
        public string SessionSignature { get; set; }

        /// <summary>Language and culture, e.g. "en-US".</summary>
        public string Language { get; set; }

        public string Version { get; set; }

        public string VersionMismatch { get; set; }

        public string PrivacySetting { get; set; }

        public string Is10S { get; set; }

        public string IsConsumer { get; set; }

        public string OSLocale { get; set; }

        public string InstallDir { get; set; }

        public string CommonAppDataPath { get; set; }

        /// <summary>Port of the agent's websocket.</summary>
        public string WSPort { get; set; }

        /// <summary>File of the agent's self-signed certificate, which its websocket presents.</summary>
        public string CertificatePath { get; set; }
    }
}

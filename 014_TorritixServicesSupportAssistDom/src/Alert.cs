namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// A hardware or software alert raised on this system (DDV, diagnostics, event log), as the
    /// alert processor stores it, sends it to the server and remediates it.
    /// </summary>
    [Serializable]
    public class Alert
    {
        public Alert(string serviceTag)
        {
            this.ServiceTag = serviceTag;
            this.Properties = new Dictionary<string, string>();
        }

        public string ServiceTag { get; set; }
        public string EventId { get; set; }
        public string EventSource { get; set; }
        public string TrapId { get; set; }
        public ESeverity Severity { get; set; }
        public ECaseSeverity CaseSeverity { get; set; }
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string Commodity { get; set; }
        public string EPpid { get; set; }
        public string EpsaValidationCode { get; set; }
        public RecommendationDetails RecommendationDetails { get; set; }
        public BSoDAlert BsoDAlert { get; set; }
        public string CaseId { get; set; }
        public string fusId { get; set; }
        public string batchId { get; set; }
        public string AlertType { get; set; }
        public string AutoCaseType { get; set; }
        public string LastAlertSentTimestamp { get; set; }
        public bool IsDisabledOrOoEntitlement { get; set; }
        public bool? RequestTechnician { get; set; }
        public bool IsScheduledOrMonitoredAlert { get; set; }
        public EAlertResolutionType ResolutionType { get; set; }
        public string Entitlments { get; set; }
        public string DiagnosticExecutionCommand { get; set; }

        /// <summary>
        /// Extra name/value pairs sent with the alert (e.g. LOGGED_USER, MAC_ADDRESS).
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }
    }

    /// <summary>
    /// Blue-screen details of an alert; as a history entry it is a scan result (BSOD, ERROR).
    /// </summary>
    [Serializable]
    public class BSoDAlert : ScanResultBase
    {
        public string BugCheckCode { get; set; }
        public string Parameter1 { get; set; }
        public string Parameter2 { get; set; }
        public string Parameter3 { get; set; }
        public string Parameter4 { get; set; }
        public string DeviceName { get; set; }
        public string DriverVersion { get; set; }
        public string DriverPath { get; set; }
        public string ReportId { get; set; }
    }

    /// <summary>
    /// What the alert flow ended with: the page and title the UI shows.
    /// </summary>
    public class AlertFlowStatus
    {
        public EAlertFlowSource Source { get; set; }
        public int TitleCode { get; set; }
        public string SubTitleCode { get; set; }
        public bool IsTitleBringsToNormal { get; set; }
        public EPage Page { get; set; }
        public bool IsSuccess { get; set; }
    }
}

using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Class to expose alerts
    /// </summary>
    [DataContract]
    public class AlertDto
    {
        /// <summary>
        ///  Trap ID
        /// </summary>
        [DataMemberAttribute(Name = "trapId")]
        public string TrapId { get; set; }

        /// <summary>
        ///  Event ID
        /// </summary>
        [DataMemberAttribute(Name = "eventId")]
        public string EventId { get; set; }

        /// <summary>
        ///  Source of the event
        /// </summary>
        [DataMemberAttribute(Name = "eventSource")]
        public string EventSource { get; set; }

        /// <summary>
        /// Does device opt-in for diagnostics
        /// </summary>
        [DataMemberAttribute(Name = "diagnosticsOptIn")]
        public bool DiagnosticsOptIn { get; set; }

        /// <summary>
        /// Entity service tag number
        /// </summary>
        [DataMemberAttribute(Name = "serviceTag")]
        public string ServiceTag { get; set; }

        /// <summary>
        /// Entity serial number
        /// </summary>
        [DataMemberAttribute(Name = "serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// device Serial Number
        /// </summary>
        [DataMemberAttribute(Name = "partSerialNo")]
        public string PartSerialNo { get; set; }

        /// <summary>
        ///  Event code ID
        /// </summary>
        [DataMemberAttribute(Name = "code")]
        public string Code { get; set; }

        /// <summary>
        ///  Event timestamp (in UTC format) in ISO - 8601
        /// </summary>
        [DataMemberAttribute(Name = "timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        ///  Alert type (hardware, software, or log)
        /// </summary>
        [DataMemberAttribute(Name = "alertType")]
        public string AlertType { get; set; }

        /// <summary>
        ///  Notes to identify the trigger
        /// </summary>
        [DataMemberAttribute(Name = "notes")]
        public string Notes { get; set; }

        /// <summary>
        ///  Severity of the service case to be created (Critical, Error, Warning, Informational or Unknown)
        /// </summary>
        [DataMemberAttribute(Name = "caseSeverity")]
        public string CaseSeverity { get; set; }

        /// <summary>
        ///  Severity of the alert (critical,error, warning, informational, or unknown)
        /// </summary>
        [DataMemberAttribute(Name = "severity")]
        public string Severity { get; set; }

        /// <summary>
        ///  Human-readable description of the alert
        /// </summary>
        [DataMemberAttribute(Name = "message")]
        public string Message { get; set; }

        /// <summary>
        ///  Enterprise recommendation ID
        /// </summary>
        [DataMemberAttribute(Name = "recommendationId")]
        public string RecommendationId { get; set; }

        /// <summary>
        ///  Enterprise recommendation status (critical,error, warning, informational, or unknown)
        /// </summary>
        [DataMemberAttribute(Name = "recommendationStatus")]
        public string RecommendationStatus { get; set; }

        /// <summary>
        ///  Enterprise recommendation sub status (processed or pending_client_action)
        /// </summary>
        [DataMemberAttribute(Name = "recommendationSubStatus")]
        public string RecommendationSubStatus { get; set; }

        /// <summary>
        ///  File Token received form uploadDiagnostics
        /// </summary>
        [DataMemberAttribute(Name = "fileToken")]
        public string FileToken { get; set; }

        /// <summary>
        ///  To represent if alert type was present in payload
        /// </summary>
        [DataMemberAttribute(Name = "alertTypeSpecified")]
        public bool AlertTypeSpecified { get; set; }

        /// <summary>
        /// The name of agent/source sending the alert
        /// </summary>
        [DataMemberAttribute(Name = "agentSource")]
        public string AgentSource { get; set; }

        /// <summary>
        /// Does client opt-in for dispatch technician
        /// </summary>
        [DataMemberAttribute(Name = "requestTechnician")]
        public bool RequestTechnician
        {
            // A bool member defaults to false when it is missing from the payload, so false here
            // cannot by itself tell "technician declined" from "not sent".
            get;
            // Keep the data member name "requestTechnician" unchanged; serializers on both sides
            // match the member by that name.
            set;
        }

        /// <summary>
        /// To represent if dispatch technician was present in payload
        /// </summary>
        [DataMemberAttribute(Name = "requestTechnicianSpecified")]
        public bool RequestTechnicianSpecified
        {
            // Set this to true only when requestTechnician was actually present, so a false
            // RequestTechnician can be read as an explicit choice. It follows the same pattern as
            // AlertTypeSpecified.
            get;
            // This flag is serialized as its own member, so both flags must be set consistently
            // before the object is sent.
            set;
        }

        /// <summary>
        /// Client details
        /// </summary>
        [DataMemberAttribute(Name = "client")]
        public ClientDto Client { get; set; }

        /// <summary>
        /// Device details
        /// </summary>
        [DataMemberAttribute(Name = "device")]
        public DeviceDto Device { get; set; }
    }
}

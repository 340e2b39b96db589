using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Case creation response
    /// </summary>
    [DataContract]
    public class CaseCreationResponseDto
    {
        /// <summary>
        /// Warranty status
        /// </summary>
        [DataMemberAttribute(Name = "warrantyStatus")]
        public string WarrantyStatus { get; set; }

        /// <summary>
        /// Service case status
        /// </summary>
        [DataMemberAttribute(Name = "caseStatus")]
        public string CaseStatus { get; set; }

        /// <summary>
        /// Serial number of the device
        /// </summary>
        [DataMemberAttribute(Name = "serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Service tag of the device
        /// </summary>
        [DataMemberAttribute(Name = "serviceTag")]
        public string ServiceTag { get; set; }

        /// <summary>
        /// Warranty manufacturer
        /// </summary>
        [DataMemberAttribute(Name = "manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Service request details
        /// </summary>
        [DataMemberAttribute(Name = "serviceRequest")]
        public ServiceRequestDto ServiceRequest { get; set; }
    }
}

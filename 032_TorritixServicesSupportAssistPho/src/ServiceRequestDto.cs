using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Service request details of a case
    /// </summary>
    [DataContract]
    public class ServiceRequestDto
    {
        /// <summary>
        /// ID of the service request
        /// </summary>
        [DataMemberAttribute(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Title of the service case
        /// </summary>
        [DataMemberAttribute(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// service request status
        /// </summary>
        [DataMemberAttribute(Name = "status")]
        public string Status { get; set; }

        /// <summary>
        /// service request severity
        /// </summary>
        [DataMemberAttribute(Name = "severity")]
        public string Severity { get; set; }

        /// <summary>
        /// Service request (case) created on time
        /// </summary>
        [DataMemberAttribute(Name = "createdOn")]
        public string CreatedOn { get; set; }

        /// <summary>
        /// Last updated time (in UTC format) in ISO-8601
        /// </summary>
        [DataMemberAttribute(Name = "lastUpdatedOn")]
        public string LastUpdatedOn { get; set; }

        /// <summary>
        /// Service request type
        /// </summary>
        [DataMemberAttribute(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Service request source
        /// </summary>
        [DataMemberAttribute(Name = "source")]
        public string Source { get; set; }
    }
}

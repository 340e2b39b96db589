using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Class to expose client details
    /// </summary>
    [DataContract]
    public class ClientDto
    {
        /// <summary>
        /// Client unique identifier
        /// </summary>
        [DataMemberAttribute(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Client registration type code
        /// </summary>
        [DataMemberAttribute(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Client sub type
        /// </summary>
        [DataMemberAttribute(Name = "subClientType")]
        public string SubClientType { get; set; }

        /// <summary>
        /// Host name of the client
        /// </summary>
        [DataMemberAttribute(Name = "hostName")]
        public string HostName { get; set; }

        /// <summary>
        /// IP address of the client
        /// </summary>
        [DataMemberAttribute(Name = "ipaddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Client version
        /// </summary>
        [DataMemberAttribute(Name = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Client company name
        /// </summary>
        [DataMemberAttribute(Name = "companyName")]
        public string CompanyName { get; set; }

        /// <summary>
        /// Client Country code in ISO format
        /// </summary>
        [DataMemberAttribute(Name = "countryCodeISO")]
        public string CountryCodeIso { get; set; }

        /// <summary>
        /// EmailOptIn
        /// </summary>
        [DataMemberAttribute(Name = "emailOptIn")]
        public bool EmailOptIn { get; set; }

        /// <summary>
        /// ReportingOptIn
        /// </summary>
        [DataMemberAttribute(Name = "reportingOptIn")]
        public bool ReportingOptIn { get; set; }

        /// <summary>
        /// Client registration status
        /// </summary>
        [DataMemberAttribute(Name = "registrationStatus")]
        public string RegistrationStatus { get; set; }

        /// <summary>
        /// Registration status comments
        /// </summary>
        [DataMemberAttribute(Name = "registrationComments")]
        public string RegistrationComments { get; set; }

        /// <summary>
        /// Registration status modified date time in UTC format
        /// </summary>
        [DataMemberAttribute(Name = "regstatusModifiedDate")]
        public string RegStatusModifiedDate { get; set; }

        /// <summary>
        /// Accepted Application/Policy version
        /// </summary>
        [DataMemberAttribute(Name = "policyVersion")]
        public string PolicyVersion { get; set; }

        /// <summary>
        /// IDM access token
        /// </summary>
        [DataMemberAttribute(Name = "idmAccessToken")]
        public string IdmAccessToken { get; set; }

        /// <summary>
        /// Primary contact
        /// </summary>
        [DataMemberAttribute(Name = "primaryContact")]
        public ContactDto PrimaryContact { get; set; }

        /// <summary>
        /// Secondary contact
        /// </summary>
        [DataMemberAttribute(Name = "secondaryContact")]
        public ContactDto SecondaryContact { get; set; }

        /// <summary>
        /// Device in which the client resides
        /// </summary>
        [DataMemberAttribute(Name = "device")]
        public DeviceDto Device { get; set; }
    }
}

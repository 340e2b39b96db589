using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Class to expose Contact details
    /// </summary>
    [DataContract]
    public class ContactDto
    {
        /// <summary>
        /// Contact first name
        /// </summary>
        [DataMemberAttribute(Name = "firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// Contact last name
        /// </summary>
        [DataMemberAttribute(Name = "lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// Country name
        /// </summary>
        [DataMemberAttribute(Name = "country")]
        public string Country { get; set; }

        /// <summary>
        /// Preferred time zone
        /// </summary>
        [DataMemberAttribute(Name = "timeZone")]
        public string TimeZone { get; set; }

        /// <summary>
        /// Contact phone number
        /// </summary>
        [DataMemberAttribute(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Contact alternate phone number
        /// </summary>
        [DataMemberAttribute(Name = "alternatePhoneNumber")]
        public string AlternatePhoneNumber { get; set; }

        /// <summary>
        /// Contact fax number
        /// </summary>
        [DataMemberAttribute(Name = "faxNumber")]
        public string FaxNumber { get; set; }

        /// <summary>
        /// Contact email address
        /// </summary>
        [DataMemberAttribute(Name = "emailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Contact alternate email address
        /// </summary>
        [DataMemberAttribute(Name = "alternateEmailAddress")]
        public string AlternateEmailAddress { get; set; }

        /// <summary>
        /// Contact preferred contact method
        /// </summary>
        [DataMemberAttribute(Name = "preferredContactMethod")]
        public string PreferredContactMethod { get; set; }

        /// <summary>
        /// Contact preferred contact timeframe
        /// </summary>
        [DataMemberAttribute(Name = "preferredContactTimeframe")]
        public string PreferredContactTimeFrame { get; set; }

        /// <summary>
        /// Contact preferred language
        /// </summary>
        [DataMemberAttribute(Name = "preferredLanguage")]
        public string PreferredLanguage { get; set; }
    }
}

namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Request Criteria
    /// </summary>
    [DataContract]
    public class RemoteCommandRequestCriteria
    {
        /// <summary>
        /// Gets or sets the Service Tag of the device
        /// </summary>
        public string ServiceTag
        {
            // These members carry no DataMember, so under data contract serialization they are not
            // written or read even by the derived status contract.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Access Token for authentication
        /// </summary>
        public string AccessToken
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the mode of authentication.i.e: SSO/PartnerKey
        /// </summary>
        public string Mode
        {
            // Holds the authentication mode as free text.
            get;
            set;
        }
    }
}

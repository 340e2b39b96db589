namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Status Details
    /// </summary>
    [DataContract]
    public class RemoteCommandStatus : RemoteCommandRequestCriteria
    {
        /// <summary>
        /// Gets or sets commandUniqueId
        /// </summary>
        [DataMember(Name = "uniqueId")]
        public int UniqueId
        {
            // Inherits ServiceTag, AccessToken and Mode, but those have no DataMember and so stay
            // out of this contract.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets command name
        /// </summary>
        [DataMember(Name = "commandName")]
        public string CommandName
        {
            // Status and error code are free text rather than enums.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets command status
        /// </summary>
        [DataMember(Name = "status")]
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets error code
        /// </summary>
        [DataMember(Name = "errorCode")]
        public string ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets in progress scan details
        /// </summary>
        [DataMember(Name = "scanDetails")]
        public RemoteCommandScanDetails ScanDetails
        {
            // May be null when no scan details accompany the status.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the case details
        /// </summary>
        [DataMember(Name = "caseNumbers")]
        public List<string> CaseNumbers
        {
            // Declared as a concrete List, unlike the IList members of other contracts.
            get;
            set;
        }
    }
}

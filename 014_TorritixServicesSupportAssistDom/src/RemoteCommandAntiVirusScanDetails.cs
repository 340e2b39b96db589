namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command AntiVirus Scan Details
    /// </summary>
    [DataContract]
    public class RemoteCommandAntiVirusScanDetails
    {
        /// <summary>
        /// Gets or sets the Virus Detected in system
        /// </summary>
        [DataMember(Name = "VirusDetected")]
        public long VirusDetected
        {
            // Contract names are PascalCase and must match the back end exactly, including
            // "UploadedtoSGS" with lower-case "to".
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Virus deleted from the system
        /// </summary>
        [DataMember(Name = "VirusDeleted")]
        public long VirusDeleted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of files uploaded to SGS for analysis
        /// </summary>
        [DataMember(Name = "UploadedtoSGS")]
        public long UploadedtoSGS
        {
            // The wire name keeps the lower-case "to"; changing it breaks the exchange.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Spyware Detected in device
        /// </summary>
        [DataMember(Name = "SpywareDetected")]
        public long SpywareDetected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Spyware deleted from the device
        /// </summary>
        [DataMember(Name = "SpywareDeleted")]
        public long SpywareDeleted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of files Scanned
        /// </summary>
        [DataMember(Name = "FilesScanned")]
        public long FilesScanned
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Spyware removal details
        /// </summary>
        [DataMember(Name = "Spyware")]
        public IList<RemoteCommandSpywareDetails> Spywares
        {
            // Serialized as the singular "Spyware" though the property is plural.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TotalUnknown
        /// </summary>
        [DataMember(Name = "TotalUnknowns")]
        public long TotalUnknowns
        {
            // Serialized as "TotalUnknowns", matching the property name.
            get;
            set;
        }
    }
}

namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command CleanFiles Details
    /// </summary>
    [DataContract]
    public class RemoteCommandCleanFilesDetails
    {
        /// <summary>
        /// Gets or sets the number of Deleted Files
        /// </summary>
        [DataMember(Name = "deletedFilesCount")]
        public long DeletedFiles
        {
            // Serialized as "deletedFilesCount", so the wire name differs from the property name;
            // renaming the property keeps the contract, changing Name breaks it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Recovered Storage in MB
        /// </summary>
        [DataMember(Name = "recoveredStorageInMB")]
        public long RecoveredStorageInMb
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Deleted Files Details
        /// </summary>
        [DataMember(Name = "deletedFileDetails")]
        public IList<DeletedFilesInfo> DeletedFilesDetails
        {
            // May be null when no per-item details were sent.
            get;
            set;
        }
    }
}

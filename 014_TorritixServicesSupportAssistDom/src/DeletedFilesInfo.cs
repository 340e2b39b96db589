namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Deleted Files Info
    /// </summary>
    [DataContract]
    public class DeletedFilesInfo
    {
        /// <summary>
        /// Gets or sets the ID of the Deleted Files
        /// </summary>
        [DataMember(Name = "id")]
        public string Id
        {
            // Each entry pairs an id with its count and size; the contract names are lower case.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Count of the Deleted Files
        /// </summary>
        [DataMember(Name = "count")]
        public long Count
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Size of the Deleted Files
        /// </summary>
        [DataMember(Name = "size")]
        public long Size
        {
            get;
            set;
        }
    }
}

namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Details
    /// </summary>
    [DataContract]
    public class RemoteCommand
    {
        /// <summary>
        /// Gets or sets the Name Of the Command
        /// </summary>
        [DataMember(Name = "name", Order = 2)]
        public string Name
        {
            // Orders give data, name, uniqueId, timestamp; changing an Order changes the
            // serialized member sequence.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ID of the Command
        /// </summary>
        [DataMember(Name = "uniqueId", Order = 3)]
        public int UniqueId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TimeStamp of the Command
        /// </summary>
        [DataMember(Name = "timestamp", Order = 4)]
        public long Timestamp
        {
            // Timestamp is a long number, not a DateTime, so no date conversion applies.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DataAttributes
        /// </summary>
        [DataMember(Name = "data", Order = 1)]
        public CommandData Data
        {
            // Order 1 writes the data block ahead of name.
            get;
            set;
        }
    }
}

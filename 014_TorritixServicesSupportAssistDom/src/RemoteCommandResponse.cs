namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Response Details
    /// </summary>
    [DataContract]
    public class RemoteCommandResponse
    {
        /// <summary>
        /// Gets or sets the Command Details
        /// </summary>
        [DataMember(Name = "command", Order = 2)]
        public RemoteCommand Command
        {
            // Order places checksum before command in the serialized output, so the command
            // follows the value checked against it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Checksum for the Command
        /// </summary>
        [DataMember(Name = "checksum", Order = 1)]
        public string Checksum
        {
            // Order 1 writes this first.
            get;
            set;
        }
    }
}

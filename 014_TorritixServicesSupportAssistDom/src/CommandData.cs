namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Command Data Details
    /// </summary>
    [DataContract]
    public class CommandData
    {
        /// <summary>
        /// Gets or sets the Spyware Categories Details
        /// </summary>
        [DataMember(Name = "spyware")]
        public IList<CommandSpywareGroupData> Spyware
        {
            // Either list may be null when the command carries no items of that kind.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the List of Drivers
        /// </summary>
        [DataMember(Name = "driver")]
        public IList<CommandDriverData> Drivers
        {
            get;
            set;
        }
    }
}

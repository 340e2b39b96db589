namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Command Spyware Group Details
    /// </summary>
    [DataContract]
    public class CommandSpywareGroupData
    {
        /// <summary>
        /// Gets or sets the Spyware Group
        /// </summary>
        [DataMember(Name = "Group")]
        public string Group
        {
            // Serialized as "Group" with an upper-case G.
            get;
            set;
        }
    }
}

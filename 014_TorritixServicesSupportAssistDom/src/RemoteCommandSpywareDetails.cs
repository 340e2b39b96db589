namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote command Spyware Details
    /// </summary>
    [DataContract]
    public class RemoteCommandSpywareDetails
    {
        /// <summary>
        /// Gets or sets the Spyware Group
        /// </summary>
        [DataMember(Name = "Group")]
        public string Group
        {
            // Names are PascalCase, unlike most camel-case contracts around it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Spyware Description
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Spyware ID
        /// </summary>
        [DataMember(Name = "ID")]
        public string Id
        {
            // Serialized as upper-case "ID" while the property is Id.
            get;
            set;
        }
    }
}

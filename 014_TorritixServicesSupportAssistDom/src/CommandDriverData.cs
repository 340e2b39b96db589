namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Command Driver data
    /// </summary>
    [DataContract]
    public class CommandDriverData
    {
        /// <summary>
        /// Gets or sets the Driver DUP ID
        /// </summary>
        [DataMember(Name = "id")]
        public string Id
        {
            // Serialized as lower-case "id".
            get;
            set;
        }
    }
}

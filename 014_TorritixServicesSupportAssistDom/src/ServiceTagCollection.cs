using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Tags, TotalTagCount and CheckSum are set separately, so nothing here keeps the count equal
    /// to Tags.Count or the checksum in step with the list. Tags is null until it is assigned.
    /// </summary>
    public class ServiceTagCollection
    {
        /// <summary>
        /// Service Tagis from torritix systems.
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// Total Count of tags in system.
        /// </summary>
        public int TotalTagCount { get; set; }

        /// <summary>
        /// Checksum value of all service tags.
        /// </summary>
        public string CheckSum { get; set; }
    }
}

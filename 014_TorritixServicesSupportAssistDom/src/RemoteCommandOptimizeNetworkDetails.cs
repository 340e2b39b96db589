namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command OptimizeNetwork Details
    /// </summary>
    [DataContract]
    public class RemoteCommandOptimizeNetworkDetails
    {
        /// <summary>
        /// Gets or sets the Number of network optimizations performed
        /// </summary>
        [DataMember(Name = "numberOfOptimizationsDone")]
        public long NetworkOptimizationDone
        {
            // Shares "numberOfOptimizationsDone" and "optimizationDetails" with the tune
            // performance contract, so both payloads have the same shape.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Optimize Network Details
        /// </summary>
        [DataMember(Name = "optimizationDetails")]
        public IList<ScanIdAndCount> OptimizeNetworkDetails
        {
            get;
            set;
        }
    }
}

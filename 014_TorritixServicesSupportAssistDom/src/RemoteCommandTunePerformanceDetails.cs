namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command TunePerformance Details
    /// </summary>
    [DataContract]
    public class RemoteCommandTunePerformanceDetails
    {
        /// <summary>
        /// Gets or sets the Number of performance optimizations performed
        /// </summary>
        [DataMember(Name = "numberOfOptimizationsDone")]
        public long TunePerformanceOptimizationDone
        {
            // Uses the same wire names as the network optimization contract.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TunePerformance Details
        /// </summary>
        [DataMember(Name = "optimizationDetails")]
        public IList<ScanIdAndCount> TunePerformanceDetails
        {
            // Each entry pairs an optimization id with a count.
            get;
            set;
        }
    }
}
